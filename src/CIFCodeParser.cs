/*
 * Splits module CIF text into a list of LuaTable chunks, plus lists of include files and include
 * directories and two maps of declared names and values. ParseCode can first run FormatCode, which
 * re-splits the text at commas, semicolons, braces and line breaks so that braces and fields
 * mostly sit on lines of their own; AppendSeparator decides which line breaks are added. ParseCode
 * then reads the result one line at a time and counts braces to find where each resource table
 * starts and ends. It turns local declarations, comments and other loose lines into chunks of
 * their own. All state is local to each call: the pending table text, its type, an open-table flag
 * and a running brace depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ResourceCore
{
    /// <summary>
    /// static helper class having methods for parsing the CIF code into individuals units viz. resources,
    /// declarations, include files, etc.
    /// </summary>
    public class CIFCodeParser
    {
        /// <summary>
        /// Method to parse the CIF code, to extract the various resources(like Applet, Interface, etc.) out of it.
        /// </summary>
        /// <param name="code">The complete CIF code for the module</param>
        /// <param name="luaTables">List of LuaTables(which represent the parsed resources) from the code</param>
        /// <param name="includeFiles">List of Include file names defined in the CIF code</param>
        /// <param name="includeDirectories">List of Include directory names defined in the CIF code</param>
        /// <param name="declarations">Dictionary of declared resource fields in the code</param>
        /// <param name="localDeclarations">Dictionary of declared local resource fields in the code</param>
        /// <param name="isContentModified">Is the code modified before parsing</param>
        /// <param name="formatCodeBeforeParsing">Flag to denote whether to format the CIF code
        /// before parsing</param>
        public static void ParseCode(string code, out List<LuaTable> luaTables, out List<string> includeFiles,
            out List<string> includeDirectories, out Dictionary<string, string> declarations,
            out Dictionary<string, string> localDeclarations, out bool isContentModified, bool formatCodeBeforeParsing = true)
        {
            // Every call starts from fresh, empty outputs, so nothing carries over from an earlier
            // parse.
            luaTables = new List<LuaTable>();
            includeFiles = new List<string>();
            includeDirectories = new List<string>();
            declarations = new Dictionary<string, string>();
            localDeclarations = new Dictionary<string, string>();
            isContentModified = false;
            
            if (formatCodeBeforeParsing)
            {
                // The brace counting below looks only at the first opening and first closing brace
                // on each line. Splitting the text first gives each brace a chance to be counted.
                code = FormatCode(code);                
            }

            StringReader stringReader = new StringReader(code);
            String line = null;
            // sTable collects the text of the table being read. sTableType holds its type, or the
            // multi-line comment marker between a comment and the next loose line. startNewTable
            // is true while a table is open. numberOfOpenBrace is the running depth, and the table
            // closes when it returns to zero.
            String sTable = "";
            bool startNewTable = false;
            String sTableType = ResourceConst.ResourceTypeUndefined;
            int numberOfOpenBrace = 0;

            // Some branches read further lines themselves: multi-line comments and headers whose
            // brace comes on a later line. After those reads, line and trimedLine may no longer
            // hold the same text.
            while ((line = stringReader.ReadLine()) != null)
            {
                string trimedLine = line.Trim();

                if (!string.IsNullOrEmpty(trimedLine))
                {
                    //commented text might contains {'s so we need to detect them before
                    //checking "{"
                    if (trimedLine.StartsWith(ResourceConst.MultiLineCommentStart))
                    {
                        // A comment inside an open table keeps the table's type.
                        if (trimedLine.EndsWith(ResourceConst.MultiLineCommentEnd))
                        {
                            sTableType = startNewTable ? sTableType : ParserConst.MultiLineComment;
                        }
                        else
                        {
                            // The comment spans several lines. They are joined with line breaks
                            // into line, while trimedLine ends up as the last line read. The
                            // checks below therefore test the closing line, but a chunk keeps the
                            // whole comment.
                            var sb = line;
                            while ((line = stringReader.ReadLine()) != null)
                            {
                                sb = sb + Environment.NewLine + line;
                                trimedLine = line.Trim();
                                if (trimedLine.EndsWith(ResourceConst.MultiLineCommentEnd))
                                {
                                    sTableType = startNewTable ? sTableType : ParserConst.MultiLineComment;
                                    break;
                                }
                            }

                            line = sb;
                        }
                    }

                    // Each line moves the depth by at most one in each direction. A brace counts
                    // only when it comes before any "--" and is not between the first and last
                    // double quote. For example, x = "{" leaves the depth unchanged, because its
                    // brace lies after the first quote and before the last.
                    if (trimedLine.Contains(ResourceConst.OpenBrace))
                    {
                        if (!trimedLine.Contains("--") ||
                            trimedLine.IndexOf(ResourceConst.OpenBrace) < trimedLine.IndexOf("--"))
                        {
                            if (!trimedLine.Contains(ResourceConst.DoubleQuotes) ||
                                trimedLine.IndexOf(ResourceConst.OpenBrace) > trimedLine.LastIndexOf(ResourceConst.DoubleQuotes) ||
                                trimedLine.IndexOf(ResourceConst.OpenBrace) < trimedLine.IndexOf(ResourceConst.DoubleQuotes))
                            {
                                numberOfOpenBrace++;
                            }
                        }
                    }
                    // Closing braces follow the same rules and bring the depth back down. When it
                    // reaches zero inside a table, the table is finished further down.
                    if (trimedLine.Contains(ResourceConst.CloseBrace))
                    {
                        if (!trimedLine.Contains("--") ||
                            trimedLine.IndexOf(ResourceConst.CloseBrace) < trimedLine.IndexOf("--"))
                        {
                            if (!trimedLine.Contains(ResourceConst.DoubleQuotes) ||
                                trimedLine.IndexOf(ResourceConst.CloseBrace) > trimedLine.LastIndexOf(ResourceConst.DoubleQuotes) ||
                                trimedLine.IndexOf(ResourceConst.CloseBrace) < trimedLine.IndexOf(ResourceConst.DoubleQuotes))
                            {
                                numberOfOpenBrace--;
                            }
                        }
                    }

                    // A header is recognised only while no table is open, and only when a resource
                    // type name begins the trimmed line. A type name met inside an open table is
                    // treated as an ordinary line of that table.
                    if (!startNewTable &&
                        (0 == trimedLine.IndexOf(ResourceConst.ResourceTypeModRsc) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeApplet) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeNotifier) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeClass) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeFSQuota) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeExtDeps) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeSysRsc) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeDependencies) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeSingleton) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeProgram) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeServer) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeService) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeInterface) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypePrivLevel) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeAppletHost) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeFSACLGrant) ||
                         0 == trimedLine.IndexOf(ResourceConst.ResourceTypeFIFOACLGrant)
                        ))
                    {
                        // The type is the header text before its first brace, or the whole trimmed
                        // line when no brace follows on it. For example, ModRsc { gives ModRsc.
                        sTableType = trimedLine.Trim();

                        if (trimedLine.Contains(ResourceConst.OpenBrace))
                        {
                            sTableType = trimedLine.Substring(0, trimedLine.IndexOf(ResourceConst.OpenBrace)).Trim();
                        }
                        else
                        {
                            // Without a brace on the header line, the header and any lines up to
                            // the one starting with a brace are added to the table here. That
                            // brace line is counted once and left in line, so it is appended to
                            // the table further down.
                            sTable = sTable + line + Environment.NewLine;
                            while ((line = stringReader.ReadLine()) != null)
                            {
                                line = line.Trim();
                                if (line.StartsWith(ResourceConst.OpenBrace))
                                {
                                    numberOfOpenBrace++;
                                    break;
                                }
                                else
                                {
                                    sTable = sTable + line + Environment.NewLine;
                                }
                            }
                        }

                        startNewTable = true;
                    }

                    if (startNewTable)
                    {
                        // ModRsc data fields written with EncStringRscData get their first
                        // argument replaced by a function name. For data = EncStringRscData(E,
                        // "x"), the text between ( and the first comma is E. EncodingUtil maps E
                        // to a name F, and the right side becomes F("x"). isContentModified then
                        // tells the caller that the text now differs from the input.
                        if (string.Equals(sTableType, ResourceConst.ResourceTypeModRsc))
                        {
                            string[] nameValue = line.Split(new char[] { '=' });
                            // Only a line that splits into exactly two pieces at "=" is rewritten.
                            // The EncStringRscData name is dropped along with everything up to the
                            // first comma.
                            if (nameValue.Length == 2 &&
                                nameValue[0].Contains(ResourceConst.FieldModRscData) && nameValue[1].Contains("EncStringRscData"))
                            {
                                int indexOfOpenBrace = nameValue[1].IndexOf('(') + 1;
                                if (indexOfOpenBrace > 0)
                                {
                                    int indexOfComma = nameValue[1].IndexOf(',', indexOfOpenBrace);
                                    if (-1 != indexOfComma && indexOfComma > indexOfOpenBrace)
                                    {
                                        string encodingVal = nameValue[1].Substring(indexOfOpenBrace, indexOfComma - indexOfOpenBrace);
                                        if (!string.IsNullOrEmpty(encodingVal))
                                        {
                                            encodingVal = EncodingUtil.GetEncodingFunctionFromValue(encodingVal.Trim()) + "(";
                                            nameValue[1] = encodingVal + nameValue[1].Remove(0, indexOfComma + 1).Trim();
                                            line = nameValue[0] + " = " + nameValue[1];
                                            isContentModified = true;
                                        }
                                    }
                                }
                            }
                        }

                        sTable = sTable + line + Environment.NewLine;

                        // Depth zero means the closing brace has been read, and the collected text
                        // becomes one LuaTable before the state is reset for the next header. This
                        // can happen on the header line itself: PrivLevel { A } counts up and back
                        // down on one line.
                        if (0 == numberOfOpenBrace)
                        {
                            LuaTable table = new LuaTable();
                            table.TableCode = sTable;
                            table.Type = sTableType;
                            luaTables.Add(table); // last line in the table

                            sTable = "";
                            startNewTable = false;
                            sTableType = ResourceConst.ResourceTypeUndefined;
                        }
                    }
                    else if (trimedLine.Trim().Length > 8 && trimedLine.Trim().Substring(0, 7) == "include")
                    {
                        // Only lines longer than eight characters that start with include reach
                        // here. The file name is the text between the first and last double quote,
                        // so include "a.h" gives a.h. No quote, a single quote or empty quotes
                        // give a length of zero or less and add nothing.
                        int nIndexOfBeginQuot = trimedLine.IndexOf(ResourceConst.DoubleQuotes) + 1;
                        int nIndexOfEndQuot = trimedLine.LastIndexOf(ResourceConst.DoubleQuotes);
                        int nIndexOfQuot = nIndexOfEndQuot - nIndexOfBeginQuot;

                        if (0 < nIndexOfQuot) // missing quote condition not considered.
                        {
                            string tmpInclude = trimedLine.Substring(nIndexOfBeginQuot, nIndexOfQuot);
                            includeFiles.Add(tmpInclude);
                        }

                    }
                    else if (trimedLine.Length > 6 && "local ".Equals(trimedLine.Substring(0, 6)))
                    {
                        /*
                            ex :
                            local 224 = 0x00000000 
                         */
                        string dec = trimedLine.Substring(6, trimedLine.Length - 6).Trim();

                        // The text after local is split at every "=", and only the first two
                        // pieces are used. A trailing "--" comment is cut from the value, then
                        // trailing semicolons, commas and spaces are trimmed. A name already
                        // present keeps its first value. For local X = 0x10, -- note the entry
                        // becomes X -> 0x10.
                        string[] nameValue = dec.Split(new char[] { '=' });
                        if (nameValue.Length >= 2)
                        {
                            int startCommentIndex = nameValue[1].IndexOf("--");
                            if (-1 != startCommentIndex)
                            {
                                nameValue[1] = nameValue[1].Remove(startCommentIndex);
                            }
                            char[] separator = new char[] { ParserConst.SemiColon, ParserConst.Comma, CSCommon.StringConst.CHAR_WHITESPACE };
                            nameValue[1] = nameValue[1].TrimEnd(separator);

                            if (!localDeclarations.ContainsKey(nameValue[0].Trim()))
                            {
                                localDeclarations.Add(nameValue[0].Trim(), nameValue[1].Trim());
                            }
                        }

                        // The raw line is also kept as a LocalDeclaration chunk, even when it had
                        // no "=" and added no map entry.
                        LuaTable table = new LuaTable();
                        table.Type = ParserConst.LocalDeclaration;
                        table.TableCode = line;
                        luaTables.Add(table);
                    }
                    else if (trimedLine.Contains("--Declare"))
                    {
                        /*
                            ex :
                            APP_UID = 0x109C010 --Declare
                         */
                        string[] nameValue = trimedLine.Split(new char[] { '=' });
                        // Unlike local lines, a declaration is recorded in both maps and adds no
                        // chunk to luaTables. The value is the second piece cut before its first
                        // "--", so X = 5; --Declare stores 5 once the semicolon and spaces are
                        // trimmed. A name already present keeps its first value.
                        if (nameValue.Length >= 2)
                        {
                            int n = nameValue[1].IndexOf("--");
                            string tmp = nameValue[1].Substring(0, n);

                            char[] separator = new char[] { ParserConst.SemiColon, ParserConst.Comma, CSCommon.StringConst.CHAR_WHITESPACE };
                            tmp = tmp.TrimEnd(separator);

                            if (!declarations.ContainsKey(nameValue[0].Trim()))
                            {
                                declarations.Add(nameValue[0].Trim(), tmp.Trim());
                            }
                            if (!localDeclarations.ContainsKey(nameValue[0].Trim()))
                            {
                                localDeclarations.Add(nameValue[0].Trim(), tmp.Trim());
                            }
                        }
                    }
                    else if (trimedLine.Contains(ResourceConst.IncludeDirectory))
                    {
                        // Include Directory += "..\\..\\Common\\Applet\\Camera" --a comment      
                        string[] nameValue = trimedLine.Split(new char[] { ParserConst.EqualSign });
                        if (nameValue.Length >= 2)
                        {
                            // The second piece is only trimmed, so quotes and any trailing comment
                            // stay part of the stored directory. Pieces after a further separator
                            // are dropped.
                            includeDirectories.Add(nameValue[1].TrimStart().TrimEnd());
                        }
                    }
                    else // in the middle of a table
                    {
                        // Any other line outside a table becomes a chunk of its own. When the
                        // multi-line comment marker is set, as it is after a comment read outside
                        // a table, this chunk is typed as a comment. The marker is then cleared,
                        // so only one chunk gets that type.
                        LuaTable table = new LuaTable();
                        if (string.Equals(sTableType, ParserConst.MultiLineComment))
                        {
                            table.Type = ParserConst.MultiLineComment;
                            sTableType = ResourceConst.ResourceTypeUndefined;
                        }
                        else
                        {
                            table.Type = ParserConst.UndefinedString;
                        }

                        table.TableCode = line;
                        luaTables.Add(table);

                    }
                }
                else if (string.Equals(trimedLine, ParserConst.EmptyString))
                {
                    // While a brace is open, a blank line keeps its line break in the pending
                    // table text; otherwise it is dropped.
                    if (numberOfOpenBrace > 0)
                    {
                        sTable = sTable + Environment.NewLine;
                    }
                }

            }

            // A table whose braces never balanced before the end of input is still emitted, with
            // whatever text and type it had.
            if (ParserConst.EmptyString != sTable)
            {
                LuaTable table = new LuaTable();
                table.TableCode = sTable;
                table.Type = sTableType;
                luaTables.Add(table);
            }
        }

        /// <summary>
        /// Adds new line chars after , , , {, }, WindowsLineEnding
        /// </summary>
        /// <param name="code">The string to be parsed</param>
        /// <returns>The parsed string</returns>
        public static string FormatCode(string code)
        {
            StringBuilder formattedCode = new StringBuilder();
            char[] separators = new char[] { ParserConst.Comma, ParserConst.SemiColon, '{', '}' };
            // The characters of Environment.NewLine join the separator list. Where that is \r\n,
            // both characters split the text and leave an empty piece between them.
            int separatorLength = Environment.NewLine.ToCharArray().Length;
            Array.Resize<char>(ref separators, separators.Length + separatorLength);
            Array.Copy(Environment.NewLine.ToCharArray(), 0, separators, separators.Length - separatorLength, separatorLength);
            string[] pieces = code.Split(separators, StringSplitOptions.None);
            var commentFound = false;
            var multiLineCommentFound = false;
            var insideQuotes = false;

            // currentIndex tracks the end of each piece plus its separator in the original text,
            // so code[currentIndex - 1] is the character that ended the piece. For a,b the first
            // piece gives index 2 and separator ','. The last piece runs past the end and gets no
            // separator.
            int currentIndex = 0;
            for (int index = 0; index < pieces.Length; index++)
            {
                string item = pieces[index];
                
                // Update the current index
                currentIndex += (item.Length + 1);
                string seperatorFound = null;
                if (code.Length >= currentIndex)
                {
                    // Retrieve the current separator
                    seperatorFound = code[currentIndex - 1].ToString();
                }

                // An empty piece comes from two separators in a row, such as the \r and \n of a
                // line break, and only the separator is appended. AppendSeparator skips it when
                // the output already ends with it, so \r\n becomes a single Environment.NewLine.
                if (string.Equals(item, string.Empty) && null != seperatorFound)
                {
                    AppendSeparator(formattedCode, seperatorFound);
                }
                else if (false == commentFound && item.Trim().StartsWith(ParserConst.LineCommentStart)
                    && !item.Trim().StartsWith(ResourceConst.MultiLineCommentStart))
                {
                    // A line comment is copied piece by piece with ignoreBracketHandling set, so
                    // braces inside it get no extra line breaks. Copying goes on until a newline
                    // separator has been appended.
                    commentFound = true;
                    formattedCode.Append(item);
                    AppendSeparator(formattedCode, seperatorFound, true);
                }
                else
                {
                    if (commentFound == true)
                    {
                        // The comment is over once the output ends in a line break, meaning the
                        // previous piece ended at a newline. The current piece is then formatted
                        // as normal code.
                        if (formattedCode.ToString().EndsWith(System.Environment.NewLine))
                        {
                            commentFound = false;
                        }

                        if (true == commentFound)
                        {
                            formattedCode.Append(item);
                            AppendSeparator(formattedCode, seperatorFound, true);
                            continue;
                        }
                    }

                    // A block comment is copied unchanged up to the piece that holds its end
                    // marker. The text through the marker gets its own line, and the rest of that
                    // piece is formatted as normal code.
                    if (false == multiLineCommentFound && item.Trim().StartsWith(ResourceConst.MultiLineCommentStart))
                    {
                        multiLineCommentFound = true;
                    }

                    if (multiLineCommentFound)
                    {
                        int commentEndIndex = item.IndexOf(ResourceConst.MultiLineCommentEnd);
                        if (-1 < commentEndIndex)
                        {
                            string commentedString = item.Substring(0, commentEndIndex + ResourceConst.MultiLineCommentEnd.Length);
                            formattedCode.AppendLine(commentedString);
                            item = item.Remove(0, commentEndIndex + ResourceConst.MultiLineCommentEnd.Length);

                            multiLineCommentFound = false;
                        }
                        else
                        {
                            formattedCode.Append(item);
                            AppendSeparator(formattedCode, seperatorFound, true);
                            continue;
                        }
                    }

                    formattedCode.Append(item);
                    // An odd number of quotes opens or closes a quoted string, which stays on its
                    // line; a quote left open ends with the source line.
                    insideQuotes = (insideQuotes ^ (item.Split('"').Length % 2 == 0)) && "\r" != seperatorFound && "\n" != seperatorFound;
                    // Passing insideQuotes as ignoreBracketHandling keeps braces inside a string
                    // from getting line breaks. For name = "a{b", the first piece holds one quote,
                    // so the '{' after it is appended plainly and no newline is inserted before
                    // b".
                    AppendSeparator(formattedCode, seperatorFound, insideQuotes);

                    // A newline goes before the next piece when it is an assignment (an "=" before
                    // any quote) or a block comment, so that each field lands on its own line.
                    if (index < pieces.Length - 1 && !insideQuotes)
                    {
                        if (pieces[index + 1].Trim().StartsWith(ResourceConst.MultiLineCommentStart) ||
                            (!pieces[index + 1].Trim().StartsWith(ParserConst.LineCommentStart) &&
                            pieces[index + 1].Split('"')[0].Contains("=")))
                        {
                            formattedCode.Append((formattedCode.ToString().EndsWith(System.Environment.NewLine)) ?
                                ParserConst.EmptyString : System.Environment.NewLine);
                        }
                    }
                }
            }

            return formattedCode.ToString();
        }

        //This function appends the separator to the formatted code
        private static void AppendSeparator(StringBuilder formattedCode, string separator, bool ignoreBracketHandling = false)
        {
            // A null separator belongs to the last piece, which has nothing after it.
            if (null == separator)
            {
                return;
            }

            // Outside comments and strings, a closing brace starts a new line. The check against
            // the whitespace-trimmed output avoids adding a second break when one is already
            // there.
            if (!ignoreBracketHandling && ResourceConst.CloseBrace.Equals(separator))
            {
                // Adding an extra new line for the '}'
                formattedCode.Append((formattedCode.ToString().TrimEnd(new char[] { ParserConst.CharWhiteSpace }).EndsWith(Environment.NewLine)) ?
                    ParserConst.EmptyString : Environment.NewLine);
            }

            string used = separator;
            if ("\r".Equals(separator) || "\n".Equals(separator))
            {
                // Adding Environment.NewLine "\r\n" to the code instead of "\r"
                used = Environment.NewLine;
            }

            // A separator is skipped when the output, ignoring trailing ParserConst.CharWhiteSpace
            // characters, already ends with it. Repeated commas or line breaks therefore collapse
            // to one: a,,b comes out as a,b.
            formattedCode.Append(formattedCode.ToString().TrimEnd(new char[] { ParserConst.CharWhiteSpace }).EndsWith(used) ?
                ParserConst.EmptyString : used);

            // An opening brace handled here is followed by a line break, so the first field of a
            // table starts on its own line.
            if (!ignoreBracketHandling && ResourceConst.OpenBrace.Equals(separator))
            {
                // Adding  Environment.NewLine after each '{'
                formattedCode.Append(System.Environment.NewLine);
            }
        }
    }
}
