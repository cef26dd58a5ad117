/*
 * Models one resource entry of a CIF document as a set of fields and as the text of a Lua "ModRsc"
 * table, and keeps the two in step. A new resource gets its table text from a per-type template. A
 * resource loaded from an existing LuaTable is filled in by FromCodetoObject, which parses id,
 * name, type, data and a comment out of that text. After that, each property setter checks whether
 * the value changed, sets IsDirty if so, and calls ModifyModResTableString to rebuild the table
 * text line by line with the new value. Data, Source, MimeType and Encoding all end up rewriting
 * the single data line, whose form depends on the resource type and on whether the data is text, a
 * file path or hex bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CSCommon;

namespace ResourceCore
{
    /// <summary>
    /// ToString and ResourceTable expose the table text, so a field assigned without going through
    /// its setter leaves that text unchanged.
    /// </summary>
    public class ModRes : ICifResource
    {
        /// <summary>
        /// Null until set, and GetNameString calls ToString on it, so the Name getter needs it set
        /// whenever _name is still empty.
        /// </summary>
        private string _id = null;
        private string _name = string.Empty;
        /// <summary>
        /// Defaults to BREW_STRING, so FromCodetoObject treats data as a string resource if the
        /// data line is read before any type line.
        /// </summary>
        private int _type = (int)ResourceTypes.BREW_STRING;
        /// <summary>
        /// Holds the data in the form chosen by _source: literal text, a file path, or two hex
        /// digits per byte for the hex source.
        /// </summary>
        private string _data = null;
        /// <summary>
        /// ModifyModResTableString rebuilds its TableCode; while it is null, setters still update
        /// the fields but skip the text edit.
        /// </summary>
        private LuaTable _modResTable = null;
        /// <summary>
        /// Templates for CreateLuaTable. Only ID_Template is substituted there. The Name setter in
        /// the constructor then rewrites the name line, and the other placeholders stay until a
        /// setter regenerates the data line. Each template line ends with a carriage return and
        /// line feed.
        /// </summary>
        private string _outputImageResource = "ModRsc {\r\n    id    = ID_Template,\r\n    name  = Name_Template, \r\n    type  = 6,\r\n    data  = ImageRscData(MIMEType_Template, BytesOfFile(FilePath_Template))\r\n}\r\n";
        private string _outputStringResource = "ModRsc {\r\n    name  = Name_Template, \r\n    id    = ID_Template,\r\n    type  = 1,\r\n    data  = UTF16_EncString(String_Template),\r\n}\r\n";
        private string _outputBinaryResource = "ModRsc {\r\n    id    = ID_Template,\r\n    name  = Name_Template, \r\n    type  = 20480,\r\n    data  = Binary_Template\r\n}\r\n";
        /// <summary>
        /// Stored in the value form that EncodingUtil converts to and from. The Encoding property
        /// converts it for callers, GetCIFByteString reads it as a number, and GetByteStringFromCif
        /// can overwrite it.
        /// </summary>
        private string _encoding = "0xff";
        private string _mimeType = string.Empty;
        /// <summary>
        /// Starts true to match the default _type. The id-and-type constructor clears it for other
        /// types, FromCodetoObject sets it from what it parses, and GetByteStringFromCif reads it.
        /// </summary>
        private bool _isString = true;
        private bool _isDisplay = false;
        /// <summary>
        /// Set by the ID, Data, Encoding, Name, MimeType, Source and Comment setters when the value
        /// changes; nothing in this class clears it.
        /// </summary>
        private bool _isDirty = false;
        /// <summary>
        /// Static, so every resource shares this one array.
        /// </summary>
        private static string[] _mandatoryFields = new string[] { "type", "id", "name", "data" } ;
        private string _comment = string.Empty;
        /// <summary>
        /// Expected to be "file", "text" or "hex". Together with _type it decides how
        /// ModifyModResTableString writes the data line; any other value leaves the data value as
        /// passed in.
        /// </summary>
        private string _source = "file";
        /// <summary>
        /// Supplies the document path used to make file paths relative, and is the first source of
        /// local defines in GetValueFromString.
        /// </summary>
        private CIFDocument _cifDoc = null;
        /// <summary>
        /// Only the LuaTable constructor sets this; GetValueFromString uses its defines only when
        /// the document has none.
        /// </summary>
        private ModuleCIF _module = null;

        /// <summary>
        /// Leaves every field at its initializer and creates no table, so setters change only the
        /// fields until ResourceTable is assigned.
        /// </summary>
        public ModRes()
        {
            
        }

        public ModRes(string id, int type, CIFDocument cifDoc)
        {
            _id = id;
            _type = type;
            _cifDoc = cifDoc;
            // Every type other than BREW_STRING counts as non-string, including types with no
            // template.
            if (type != (int)ResourceTypes.BREW_STRING)
            {
                _isString = false;
            }
            // The table must exist before Name is assigned so the setter can write into the
            // template's name line. Because _name starts empty, the assignment also sets IsDirty.
            CreateLuaTable(id);
            // For id "7" and BREW_IMAGE the name becomes "IDI_OBJECT_7", and the template line
            // turns into name  ="IDI_OBJECT_7",.
            this.Name = this.GetNameString();
        }

        public ModRes(LuaTable luaTable, CIFDocument cifDoc, ModuleCIF module)
        {
            // _cifDoc and _module are set before parsing because FromCodetoObject resolves the id
            // and type through their local defines.
            _cifDoc = cifDoc;
            _modResTable = luaTable;
            _module = module;
            this.FromCodetoObject(luaTable.TableCode);
        }

		/// <summary>
		/// This is the list of mandatory fields of any resource.
		/// </summary>
        public static string[] MandatoryFields
        {
            // Returns the shared static array itself, so a caller that writes into it changes the
            // list for every resource.
            get
            {
                return ModRes._mandatoryFields;
            }
        }

		/// <summary>
		/// There are no optional fields by default.
		/// </summary>
        public static string[] OptionalFields
        {
            get
            {
                // Callers get null, not an empty array, and must check for it.
                return null;
            }
        }

		/// <summary>
		/// Get or set the ID of the resource defined in DEFINES_*.H
		/// </summary>
        public string ID
        {
            get
            {
                return this._id;
            }
            set
            {
                // The stored _id is the raw value, not resolved through local defines. It is
                // written followed by a comma and without quotes, so either a define name or a
                // number fits.
                if (!string.Equals(this._id, value))
                {
                    _isDirty = true;
                }
                _id = value;
                this.ModifyModResTableString("id", value);
            }
        }

        public ushort ResourceType
        {
            get
            {
                // Narrows the int to ushort; a value outside 0 to 65535 wraps.
                return (ushort)this._type;
            }
        }

        /// <summary>
        /// Get or set the data of this resource.
        /// </summary>
        public string Data
        {
            get 
            { 
                return this._data; 
            }
            set
            {
                if (!string.Equals(this._data, value))
                {
                    _isDirty = true;
                }
                _data = value;
                // The data line is regenerated from _data, _source, _type, _encoding and _mimeType
                // rather than written verbatim, so _data must be assigned before this call.
                this.ModifyModResTableString("data", value);
            }
        }

        /// <summary>
        /// Get or set the identifier of the resource. i.e. ENC_UNICODE
        /// </summary>
        public string Encoding
        {
            get
            {
                // Trimmed because an encoding taken from an EncStringRscData argument can carry
                // surrounding spaces.
                return EncodingUtil.GetEncodingStringFromValue(_encoding.Trim());
            }
            set
            {
                string temp = EncodingUtil.GetEncodingValueFromString(value);
                // Compares converted values ignoring case, so values that differ only in letter
                // case do not set IsDirty.
                if (!string.Equals(this._encoding, temp, StringComparison.OrdinalIgnoreCase))
                {
                    _isDirty = true;
                }
                _encoding = temp;
                // ModifyModResTableString maps "Encoding" to the data line and rebuilds it with
                // the encoding function for the new value.
                this.ModifyModResTableString("Encoding", _encoding);
            }
        }

		/// <summary>
		/// Mark as true if this resource object has been changed.
		/// </summary>
        public bool IsDirty
        {
            get { return this._isDirty; }
            set { this._isDirty = value; }
        }

		/// <summary>
		/// This is the suggested name based on its ID, type.
		/// </summary>
        public string Name
        {
            get 
            {
                // Computed lazily from type and id when empty. The result is cached in _name
                // without setting IsDirty or touching the table.
                if (String.IsNullOrEmpty(this._name))
                {
                    this._name = this.GetNameString();
                }
                return this._name; 
            }
            set
            {
                if (!string.Equals(this._name, value))
                {
                    _isDirty = true;
                }

                _name = value;
                // Written in quotes. If the table has no name line, ModifyModResTableString
                // inserts one before the first '}'.
                this.ModifyModResTableString("name", value);
            }
        }

        /// <summary>
        /// Get or set the MIME type for resource types of embedded file and image.
        /// </summary>
        public string MimeType
        {
            get { return this._mimeType; }
            set
            {
                if (!string.Equals(this._mimeType, value))
                {
                    _isDirty = true;
                }

                _mimeType = value;
                // Rewrites the data line, but only BREW_IMAGE data lines include _mimeType, so for
                // other types the rebuilt line does not depend on it.
                this.ModifyModResTableString("MimeType", value);
            }
        }

        /// <summary>
        /// Get or set the table object which represents a mod resource. This is a lua table "ModRsc".
        /// </summary>
        public LuaTable ResourceTable
        {
            get { return this._modResTable; }
            set 
            { 
                _modResTable = value; 
                // Re-reads the fields from the new table text. Fields the text lacks keep their
                // previous values, and IsDirty is left as it was.
                this.FromCodetoObject(value.TableCode); 
            }
        }

		/// <summary>
		/// The source of a resource could be from a text or file path.
		/// </summary>
        public string Source
        {
            get { return this._source; }
            set
            {
                if (!string.Equals(this._source, value))
                {
                    _isDirty = true;
                }
                string oldSource = _source;
                _source = value;
                // Only the change from "hex" to "text" skips the table edit: _source changes, but
                // the data line keeps its hex bytes until another setter regenerates it.
                if ("hex".Equals(oldSource) && "text".Equals(value))
                {
                    return;
                }
                this.ModifyModResTableString("Source", value);
            }
        }

        /// <summary>
        /// Get or set the comment of this resource.
        /// </summary>
        public string Comment
        {
            get { return this._comment; }
            set
            {
                if (!string.Equals(this._comment, value))
                {
                    _isDirty = true;
                }

                _comment = value;
                // Replaces the last existing comment line, or adds one after the first '{' if
                // there is none.
                this.ModifyModResTableString("Comment", value);
            }
        }

		/// <summary>
		/// To determine whether this resource is a string type or not.
		/// </summary>
        public bool IsString
        {
            get { return this._isString; }
            // Changes neither _type nor the table; it only decides whether GetByteStringFromCif
            // reads a leading encoding token.
            set { this._isString = value; }
        }

		/// <summary>
		/// TRUE=this ModRes item is displayed in list box, FALSE=not displayed.
		/// </summary>
        public bool IsDisplay
        {
            get { return this._isDisplay; }
            set { this._isDisplay = value; }
        }

		/// <summary>
		/// It will output the lua table in string format.
		/// </summary>
		/// <returns></returns>
        public override string ToString()
        {
            // Without a table, falls back to object.ToString, which gives the type name.
            if (_modResTable != null)
            {
                return _modResTable.TableCode;
            }
            return base.ToString();
        }

		/// <summary>
		/// Modify the lua table string.
		/// </summary>
		/// <param name="field">This is the field that needs to be modified.</param>
		/// <param name="value">The value of the field need to be moidfied.</param>
		/// <returns>True if succeeds, false if fails.</returns>
        private bool ModifyModResTableString(string field, string value)
        {
            // This is the only path that returns false; after it the method returns true even when
            // no line matched the field.
            if (_modResTable == null)
            {
                return false;
            }
            // These three have no line of their own but change how the data value is written, so
            // the data line is regenerated instead.
            if (field.Equals("Source") || field.Equals("MimeType") || field.Equals("Encoding"))
            {
                field = "data";
            }

            // Split on '\n' only, so each piece keeps its '\r'. TableCode is cleared and rebuilt
            // from the pieces, with '\n' added after each kept line.
            string[] code = _modResTable.TableCode.Split('\n');
            _modResTable.TableCode = string.Empty;

            bool modified = false;
            // For the Comment field, there is a special checking below.
            int commentIndex = -1;
            if (field.Equals("Comment"))
            {
                // The loop keeps the last matching index, so only the last comment line in the
                // table is replaced.
                for (int i = 0; i < code.Length; i++)
                {
                    if (code[i].Trim().Length >= 2 && code[i].Trim().StartsWith("--"))
                    {  // There is a comment already, just replace it
                        commentIndex = i;
                    }
                }

                if (commentIndex >= 0)
                {
                    // The '\r' restores the CRLF ending once the copy loop appends '\n'.
                    code[commentIndex] = "--" + value+"\r";
                    modified = true;
                }
            }

            // Search for the fields
            int length = code.Length;
            for (int i = 0; i < length; i++)
            {
                string CIFCodeString = code[i];
                string CIFCodeStringModified = CIFCodeString;
                // Comment lines in the middle of a lua table are kept as they are
                if (CIFCodeString.Trim().Length >= 2 && CIFCodeString.Trim().StartsWith("--"))
                {
                    // Comment lines are copied before the field test, so a line starting with "--"
                    // is never edited as a field.
                    _modResTable.TableCode += CIFCodeString + "\n";
                    continue;
                }

                // Split the line with field and value, do the coresponding modification
                string[] tokens = CIFCodeString.Split('=');
                // The text before the first '=' must equal the field exactly after trimming. Every
                // line that matches is edited, not just the first.
                if (tokens.Length >= 2 && tokens[0].Trim().Equals(field))
                {
                    int valueStart = 0;
                    valueStart = CIFCodeString.IndexOf("=") + 1;

                    // valueOld runs from just after the first '=' to the end of the line. It
                    // includes leading spaces but not trailing spaces or '\r'. Example: "    id
                    // = ID_Template,\r" with value "12" becomes "    id    =12,\r".
                    string valueOld = CIFCodeString.Substring(valueStart).TrimEnd();
                    // Every written value ends with a comma, matching the template lines.
                    string valueNew = value + ",";


                    // For the "name field", it is different from other fields because it must be enclosed by two "\""
                    if (field.Equals("name"))
                    {
                        valueNew = "\"" + value + "\"" + ",";
                    }
                    // For the data field, it needs a special checking. Because the data could be a function call.
                    // It is different for different resource type.
                    if (field.Equals("data"))
                    {
                        switch (this._type)
                        {
                            case (int)ResourceTypes.BREW_STRING:
                                switch (_source)
                                {
                                    case "text":
                                        string prefix = EncodingUtil.GetEncodingFunctionFromValue(_encoding);

                                        // If the last data is not complete, keep reading...
                                        if ((valueOld.Contains("_EncString") || valueOld.Contains("EncStringRscData")) && !(valueOld.Trim().EndsWith("),") || valueOld.Trim().EndsWith(")")))
                                        {
                                            // Following lines are appended with no separator, and
                                            // the loop index moves past them so they are not
                                            // copied again. valueOld then covers the joined text,
                                            // and the whole span is replaced by one line.
                                            while (!CIFCodeString.Trim().EndsWith("),") && i < length - 1)
                                            {
                                                CIFCodeString += code[++i];
                                            }
                                            valueOld = CIFCodeString.Substring(valueStart).TrimEnd();
                                        }
                                        // The text goes between quotes, unescaped, inside the
                                        // function chosen by _encoding, giving for data Hi a line
                                        // value of the form function("Hi"),.
                                        valueNew = prefix + "(\"" + this._data + "\")" + ",";
                                        break;
                                    case "file":
                                        string tempFile = string.Empty;
                                        if (this._cifDoc != null)
                                        {
                                            char[] invalidPathChars = Path.GetInvalidPathChars();
                                            // Path.IsPathRooted is only given strings without
                                            // invalid path characters. A rooted path becomes
                                            // relative to the document path when the document has
                                            // one; anything else is written unchanged.
                                            if (this._data != null && this._data.IndexOfAny(invalidPathChars) == -1)
                                            {
                                                if (Path.IsPathRooted(_data) && _cifDoc.DocumentPath().Length > 0)
                                                {
                                                    tempFile = SystemUtilities.GetRelativePath(_cifDoc.DocumentPath(), _data);
                                                }
                                                else
                                                {
                                                    tempFile = _data;
                                                }
                                            }
                                            else
                                            {
                                                tempFile = _data;
                                            }
                                        }
                                        else
                                        {
                                            tempFile = this._data;
                                        }
                                        // String file data wraps BytesOfFile in the encoding
                                        // function, e.g. data "res/a.txt" gives function(
                                        // BytesOfFile("res/a.txt")),.
                                        valueNew = EncodingUtil.GetEncodingFunctionFromValue(_encoding) + "( BytesOfFile(\"" + tempFile + "\")),";
                                        break;
                                    case "hex":
                                        // Hex digits become CIF decimal escapes preceded by the
                                        // encoding escapes, as built by GetCIFByteString.
                                        valueNew = "\"" + this.GetCIFByteString(this._data) + "\",";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case (int)ResourceTypes.BREW_IMAGE:
                                switch (_source)
                                {
                                    case "text":
                                        // Image text data nests the encoding function inside
                                        // ImageRscData, after the quoted MIME type.
                                        valueNew = "ImageRscData(\"" + _mimeType + "\", " + EncodingUtil.GetEncodingFunctionFromValue(_encoding) + "(\"" + this._data + "\")),";
                                        break;
                                    case "file":
                                        string tempFile = string.Empty;
                                        if (this._cifDoc != null)
                                        {
                                            char[] invalidPathChars = Path.GetInvalidPathChars();
                                            if (this._data != null && this._data.IndexOfAny(invalidPathChars) == -1)
                                            {
                                                if (Path.IsPathRooted(_data) && _cifDoc.DocumentPath().Length > 0)
                                                {
                                                    tempFile = SystemUtilities.GetRelativePath(_cifDoc.DocumentPath(), _data);
                                                }
                                                else
                                                {
                                                    tempFile = _data;
                                                }
                                            }
                                            else
                                            {
                                                tempFile = _data;
                                            }
                                        }
                                        else
                                        {
                                            tempFile = this._data;
                                        }
                                        // Example: MIME type "image/png" and data "a.png" give
                                        // ImageRscData("image/png", BytesOfFile("a.png")),.
                                        valueNew = "ImageRscData(\"" + _mimeType + "\", BytesOfFile(\"" + tempFile + "\")),";
                                        break;
                                    case "hex":
                                        // Image hex data carries no encoding prefix, because
                                        // GetCIFByteString adds one only for BREW_STRING.
                                        valueNew = "ImageRscData(\"" + _mimeType + "\", \"" + this.GetCIFByteString(this._data) + "\")" + ",";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case (int)ResourceTypes.BREW_BINARY:
                                switch (_source)
                                {
                                    case "text":
                                        valueNew = EncodingUtil.GetEncodingFunctionFromValue(_encoding) + "(\"" + this._data + "\"" + ")" + ",";
                                        break;
                                    case "file":
                                        string tempFile = this._data;
                                        char[] invalidPathChars = Path.GetInvalidPathChars();
                                        // Unlike the string and image branches, a null document
                                        // here only skips making the path relative.
                                        if (null != this._data && this._data.IndexOfAny(invalidPathChars) == -1)
                                        {
                                            if (null != this._data && this._data.IndexOfAny(invalidPathChars) == -1)
                                            {
                                                if (Path.IsPathRooted(_data) && _cifDoc != null && _cifDoc.DocumentPath().Length > 0)
                                                {
                                                    tempFile = SystemUtilities.GetRelativePath(_cifDoc.DocumentPath(), _data);
                                                }
                                                else
                                                {
                                                    tempFile = _data;
                                                }
                                            }
                                            else
                                            {
                                                tempFile = _data;
                                            }
                                        }
                                        else
                                        {
                                            tempFile = _data;
                                        }
                                        // Binary file data uses BytesOfFile alone, with no
                                        // encoding function.
                                        valueNew = "BytesOfFile(\"" + tempFile + "\")" + ",";
                                        break;
                                    case "hex":
                                        valueNew = "\"" + this.GetCIFByteString(this._data) + "\"" + ",";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // For other types, and for any source other than the three above,
                            // valueNew stays as the passed value plus a comma.
                            default:
                                break;
                        }
                    }


                    // replate the new value to the CIF code
                    if (!string.IsNullOrEmpty(valueOld))
                    {
                        // Replaces valueOld's span starting at valueStart, so the text before '='
                        // and the line's trailing '\r' are kept.
                        CIFCodeStringModified = StringUtilities.ReplaceStringByIndex(CIFCodeString, valueNew, valueStart, valueOld.Length);
                    }
                    else 
                    {
                        // When nothing follows the '=', the new value is inserted right after it.
                        CIFCodeStringModified = CIFCodeString.Insert(valueStart,valueNew);
                    }
                    modified = true;
                }

                // Empty or whitespace-only pieces are dropped, including the piece after the final
                // '\n' and lines holding only '\r'.
                if (CIFCodeStringModified.Trim().Length > 0)
                {
                    _modResTable.TableCode += CIFCodeStringModified;
                    _modResTable.TableCode += "\n";
                }
            }

            // Add the comment manually 
            if (field.Equals("Comment") && !modified)
            {
                // Uses _comment, which the Comment setter has already assigned. If there is no
                // '{', IndexOf gives -1 and the comment goes at the very start.
                _modResTable.TableCode = _modResTable.TableCode.Insert(_modResTable.TableCode.IndexOf('{') + 1, "\r\n--" + this._comment);
            }

            // Add the name manually
            if (field.Equals("name") && !modified)
            {
                string nameCode = "    name = \"" + value + "\",\r\n";
                // The new name line goes just before the first '}'.
                _modResTable.TableCode = _modResTable.TableCode.Insert(_modResTable.TableCode.IndexOf('}'), nameCode);
            }

            return true;
        }

        /// <summary>
        /// Get the string of the suggested name
        /// </summary>
        /// <returns>Return the suggested name </returns>
        private string GetNameString()
        {
            string stringID = string.Empty;

            // Prefix chosen by type, followed by the id. Example: BREW_BINARY with id "3" gives
            // "IDB_BINARY_3"; a type with no prefix gives the id alone.
            switch (this._type)
            {
                case (int)(ResourceTypes.BREW_STRING):
                    stringID = "IDS_STRING_";
                    break;
                case (int)(ResourceTypes.BREW_IMAGE):
                    stringID = "IDI_OBJECT_";
                    break;
                case (int)(ResourceTypes.BREW_BINARY):
                    stringID = "IDB_BINARY_";
                    break;
                default:
                    break;
            }

            return stringID + this._id.ToString();
        }

        /// <summary>
        /// Creat a lua table for the resource
        /// </summary>
        /// <param name="id">The identifier of the this resource</param>
        private void CreateLuaTable(string id)
        {
            _modResTable = new LuaTable();
            _modResTable.Type = "ModRsc";
            // For a type with no template, TableCode stays as the new LuaTable has it.
            switch (this._type)
            {
                case (int)ResourceTypes.BREW_IMAGE:
                    _modResTable.TableCode = _outputImageResource.Replace("ID_Template", id);
                    break;
                case (int)ResourceTypes.BREW_STRING:
                    _modResTable.TableCode = _outputStringResource.Replace("ID_Template", id);
                    break;
                case (int)ResourceTypes.BREW_BINARY:
                    _modResTable.TableCode = _outputBinaryResource.Replace("ID_Template", id);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Get the CIF byte string from hex string 
        /// </summary>
        /// <param name="hexString">the hex string</param>
        /// <returns>the CIF byte string </returns>
        private string GetCIFByteString(string hexString)
        {
            // Null input gives an empty string, with no encoding prefix even for a string
            // resource.
            if (null == hexString)
            {
                return string.Empty;
            }

            int i = 0;
            string tempVal = string.Empty;
            // String resources begin with the encoding as a decimal escape. Encoding 2 gives "\2",
            // while encoding 4 gives "\4\254".
            if (this._type == (int)ResourceTypes.BREW_STRING)
            {
                tempVal += "\\";
                int temp = StringUtilities.GetValueFromString(this._encoding);
                if (2 == temp || 3 == temp)
                {
                    tempVal += temp.ToString();
                }
                else
                {
                    tempVal += temp.ToString();
                    tempVal += @"\"; 
                    tempVal += "254";
                }
            }

            // A hex string with an odd length is invalid.
            if ((hexString.Length % 2) != 0)
            {
                return tempVal; 
            }

            try
            {
                StringBuilder sb = new StringBuilder();
                // Each pair of hex digits becomes a backslash and the byte's decimal value. "4142"
                // becomes "\65\66", or "\2\65\66" for a string resource with encoding 2.
                for (; i < hexString.Length; i = i + 2)
                {
                    sb.Append("\\");
                    sb.Append(Convert.ToByte(hexString.Substring(i, 2), 16).ToString());
                }


                tempVal += sb.ToString();
            }
            catch (Exception)
            {
                // A bad hex digit, like an odd length, leaves only the prefix.
                return tempVal;
            }

            return tempVal;
        }

        /// <summary>
        /// Get the byte string from the cif byte string
        /// </summary>
        /// <param name="cifByteString">The byte string in CIF</param>
        /// <returns>the string with hex format</returns>
        private string GetByteStringFromCif(string cifByteString)
        {
            // tokens[0] is the text before the first backslash and is always skipped; "\2\65\66"
            // splits into "", "2", "65", "66".
            string[] tokens = cifByteString.Split('\\');
            string result = string.Empty;
            int index = 1;
            try
            {
                if (this._isString && tokens.Length > 1)
                {
                    // For a string resource, tokens[1] is read as the encoding and stored as "0x"
                    // plus two hex digits, so "2" becomes "0x02". Byte tokens then start at index
                    // 2, or at 3 to skip the "254" token that GetCIFByteString adds for other
                    // encodings.
                    this._encoding = "0x" + Convert.ToString(Int32.Parse(tokens[1]), 16).PadLeft(2, '0');
                    int temp = StringUtilities.GetValueFromString(tokens[1]);
                    if (2 == temp || 3 == temp)
                    {
						index = 2; //[2:2]
                    }
                    else
                    {
                        index = 3; //[2:3:254]
                    }
                }
                StringBuilder sb = new StringBuilder();
                bool isAllDigits = false;
                for (int i = index; i < tokens.Length; i++)
                {
                    if (StringUtilities.IsAllDigits(tokens[i]))
                    {
                        // Each token becomes two lowercase hex digits, e.g. "65" becomes "41".
                        sb.Append(Convert.ToString(byte.Parse(tokens[i]), 16).PadLeft(2, '0'));
                    }
                    else
                    {
                        // A token that fails IsAllDigits sets isAllDigits and ends the loop, which
                        // leaves the result empty.
                        isAllDigits = true;
                        break;
                    }
                }

                if (!isAllDigits)
                {
                    result = sb.ToString();
                }
               
            }
            catch (Exception)
            {
                // A non-integer tokens[1], or a byte token over 255, throws and ends here with an
                // empty result; _encoding may already have been changed.
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// This function is used to convert the CIF code to the current object.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private bool FromCodetoObject(string code)
        {
            // Reads the text line by line; fields the text lacks keep their current values.
            // Returns true only when id, type and data were all found, and both callers in this
            // class ignore the result.
            string[] tokens = code.Split('\n');
            bool findID = false;
            bool findType = false;
            bool findData = false;
            for (int i = 0; i < tokens.Length; i++)
            {
                string CIFCodeString = tokens[i];
                if (CIFCodeString.Trim().Length > 1 && CIFCodeString.Trim().StartsWith("--"))
                {
                    // Each comment line overwrites _comment, so the last one wins; the text after
                    // "--" is kept untrimmed at its start.
                    this._comment = CIFCodeString.Trim().Substring(2);
                    continue;
                }
                // Get the tokens in CIF file
                string[] stringSections = CIFCodeString.Split(new char[] { '=' }, 2);
                if (stringSections.Length >= 2)
                {
                    // Find the ID
                    int index = stringSections[1].IndexOf(',');
                    // Keys are matched with Contains on the text before '=', not equality, so one
                    // line can satisfy more than one of these checks.
                    if (stringSections[0].Contains("id"))
                    {
                        _id = stringSections[1];
                        if (index > -1)
                        {
                            _id = stringSections[1].Remove(index);
                        }
                        // Resolved through local defines; for example, with BASE defined as 100,
                        // "BASE + 2" becomes "102".
                        _id = this.GetValueFromString(_id);
                        findID = true;
                    }

                    // Find the Resource Name
                    if (stringSections[0].Contains("name"))
                    {
                        int nameStringStart = stringSections[1].IndexOf('"') + 1;
                        int nameStringEnd = stringSections[1].LastIndexOf('"');
                        if (nameStringEnd > nameStringStart && nameStringStart > -1)
                        {
                            // The name is the text between the first and last quote; with fewer
                            // than two quotes _name is left unchanged.
                            _name = stringSections[1].Substring(nameStringStart, nameStringEnd - nameStringStart);
                        }
                    }

                    // Find the resource type.
                    if (stringSections[0].Contains("type"))
                    {
                        string typeStr = stringSections[1].Trim();
                        if (index > -1)
                        {
                            typeStr = stringSections[1].Remove(index).Trim();
                        }

                        try
                        {
                            // Resolved through local defines, then converted to a number. If
                            // either step throws, parsing stops and returns false, keeping the
                            // fields set so far.
                            _type = StringUtilities.GetValueFromString(this.GetValueFromString(typeStr));
                            findType = true;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    // Find data object.
                    if (stringSections[0].Contains("data"))
                    {
                        int argumentStart = -1;
                        int argumentEnd = -1;
                        string functionName = string.Empty;

                        // Data parsing depends on _type, so the type line must come before the
                        // data line; otherwise the default or previously parsed type decides.
                        if (this._type == (int)ResourceTypes.BREW_STRING)
                        {
                            if (stringSections[1].Contains("EncStringRscData") || stringSections[1].Contains("_EncString"))
                            {
                                _outputImageResource = stringSections[1];
                                _outputStringResource = string.Empty;
                                argumentStart = stringSections[1].IndexOf('(') + 1;
                                if (argumentStart > 0)
                                {
                                    functionName = stringSections[1].Substring(0, argumentStart - 1).Trim();
                                }

                                // EncStringRscData takes the encoding as its first argument, up to
                                // the first comma; any other function name is mapped to an
                                // encoding by EncodingUtil.
                                if (string.Equals(functionName, "EncStringRscData"))
                                {
                                    argumentEnd = stringSections[1].IndexOf(',');
                                    if (argumentEnd > argumentStart)
                                    {
                                        _encoding = stringSections[1].Substring(argumentStart, argumentEnd - argumentStart);
                                    }
                                }
                                else
                                {
                                    _encoding = EncodingUtil.GetEncodingValueFromFunction(functionName);
                                }

                                // Quotes are searched in the whole line, not only after '='.
                                argumentStart = CIFCodeString.IndexOf('\"') + 1;
                                argumentEnd = CIFCodeString.LastIndexOf('\"');
                                if (argumentStart >= 0)
                                {
                                    if (argumentEnd > argumentStart)
                                    {
                                        _data = CIFCodeString.Substring(argumentStart, argumentEnd - argumentStart);
                                    }
                                    else
                                    {
                                        // Only one quote on this line, so following lines are
                                        // appended with their '\n' until one ends in "\"," or
                                        // "\"),". _data then keeps those line breaks, and the
                                        // outer loop skips the consumed lines.
                                        string newString = CIFCodeString + "\n" ;
                                        while (!newString.Trim().EndsWith("\",") && !newString.Trim().EndsWith("\"),") && i < tokens.Length - 1)
                                        {
                                            newString += tokens[++i] + "\n";
                                        }
                                        argumentStart = newString.IndexOf('\"') + 1;
                                        argumentEnd = newString.LastIndexOf('\"');
                                        if (argumentStart >= 0 && argumentEnd > argumentStart)
                                        {
                                            _data = newString.Substring(argumentStart, argumentEnd - argumentStart);
                                        }
                                    }
                                }

                                _isString = true;
                                if (stringSections[1].Contains("BytesOfFile"))
                                {
                                    _source = "file";
                                }
                                else
                                {
                                    _source = "text";
                                }
                                findData = true;
                                continue; // Find it, get out of here
                            }
                        }

                        if (stringSections[1].Contains("ImageRscData"))
                        {
                            _outputStringResource = stringSections[1];
                            _outputImageResource = string.Empty;
                            // For ImageRscData("image/png", BytesOfFile("a.png")), splitting on
                            // quotes puts "image/png" at index 1 and "a.png" at index 3.
                            string[] dataStringSections = stringSections[1].Split('\"');
                            if (dataStringSections.Length >= 4)
                            {
                                _mimeType = dataStringSections[1];
                                _data = dataStringSections[3];
                            }
                            _isString = false;
                            if (stringSections[1].Contains("BytesOfFile"))
                            {
                                _source = "file";
                            }
                            else if (stringSections[1].Contains("_EncString") || stringSections[1].Contains("EncStringRscData"))
                            {
                                _source = "text";
                                // The encoding function name lies between the first comma and the
                                // next '('; for EncStringRscData the encoding is its first
                                // argument.
                                argumentStart = stringSections[1].IndexOf(',') + 1;
                                if (argumentStart >= 0)
                                {
                                    argumentEnd = stringSections[1].IndexOf('(', argumentStart);
                                }
                                if (argumentEnd > argumentStart)
                                {
                                    functionName = stringSections[1].Substring(argumentStart, argumentEnd - argumentStart).Trim();
                                    if (string.Equals(functionName, "EncStringRscData"))
                                    {
                                        argumentStart = argumentEnd + 1;
                                        argumentEnd = stringSections[1].IndexOf(',', argumentStart);
                                        if (argumentEnd > argumentStart)
                                        {
                                            _encoding = stringSections[1].Substring(argumentStart, argumentEnd - argumentStart);
                                        }
                                    }
                                    else
                                    {
                                        _encoding = EncodingUtil.GetEncodingValueFromFunction(functionName);
                                    }
                                }
                            }
                            else
                            {
                                // Anything else inside ImageRscData is read as a CIF byte string.
                                // _isString was cleared above, so no encoding token is read from
                                // it.
                                _source = "hex";
                                _data = this.GetByteStringFromCif(_data);
                            }
                        }
                        else
                        {
                            //Set the data for all other Resource Types
                            if (_type == (int)ResourceTypes.BREW_STRING)
                            {
                                // _isString must be set before GetByteStringFromCif below, which
                                // reads it to decide whether the first token is an encoding.
                                _isString = true;
                            }
                            else
                            {
                                _isString = false;
                            }

                            argumentStart = stringSections[1].IndexOf('\"') + 1;
                            argumentEnd = stringSections[1].LastIndexOf('\"');
                            // With fewer than two quotes the else branch keeps the raw text after
                            // '=', comma included; two adjacent quotes give empty data.
                            if (argumentStart != -1 && argumentEnd >= argumentStart)
                            {
                                _data = stringSections[1].Substring(argumentStart, argumentEnd - argumentStart);
                                if (stringSections[1].Contains("BytesOfFile"))
                                {
                                    _source = "file";
                                }
                                else if (stringSections[1].Contains("_EncString") || stringSections[1].Contains("EncStringRscData"))
                                {
                                    _source = "text";
                                    argumentStart = stringSections[1].IndexOf('(') + 1;
                                    if (argumentStart > 0)
                                    {
                                        functionName = stringSections[1].Substring(0, argumentStart - 1).Trim();
                                    }
                                    if (string.Equals(functionName, "EncStringRscData"))
                                    {
                                        argumentEnd = stringSections[1].IndexOf(',', argumentStart);
                                        if (argumentEnd > argumentStart)
                                        {
                                            _encoding = stringSections[1].Substring(argumentStart, argumentEnd - argumentStart);
                                        }
                                    }
                                    else
                                    {
                                        _encoding = EncodingUtil.GetEncodingValueFromFunction(functionName);
                                    }                                    
                                }
                                else
                                {
                                    _source = "hex";
                                    _data = this.GetByteStringFromCif(_data);
                                }
                            }
                            // it is the special case: ModRsc {name="IDS_STRING_",type=BREW_STRING,id=IDS_STRING_}
                            else
                            {
                                _data = stringSections[1];
                            }
                        }

                        findData = true;
                        continue;
                    }
                }
            }
            if (findID && findType && findData )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a decimal string when the value contains a local define name, and otherwise the
        /// trimmed input unchanged.
        /// </summary>
        private string GetValueFromString(string value)
        {
            value = value.Trim();
            Dictionary<string, string> defines = null;
            // some files do not have local defines.
            if (_cifDoc != null && _cifDoc.LocalDeclarations != null)
            {
                // The document's defines take precedence; the module's are used only when the
                // document is null or has none.
                defines = _cifDoc.LocalDeclarations;
            }
            else if (_module != null && _module.LocalDeclarations != null)
            {
                defines = _module.LocalDeclarations;
            }

            if (defines != null)
            {
                foreach (string str in defines.Keys.OrderByDescending(key => key.Length))
                {
                    // The longest key found anywhere in the value is used, so a key that is part
                    // of a longer name does not match first.
                    if (value.Contains(str))
                    {
                        int tempValue = StringUtilities.GetValueFromString(defines[str]);
                        // Only the first '+' is considered. The define may sit on either side, and
                        // the other side is added, so with BASE as 100 both "BASE + 5" and "5 +
                        // BASE" give "105". Without a '+', or when neither side equals the key
                        // exactly, the define's value alone is returned.
                        string[] tempStr = value.Split('+');
                        if (tempStr.Length >= 2)
                        {
                            if (tempStr[0].Trim().Equals(str))
                            {
                                tempValue += StringUtilities.GetValueFromString(tempStr[1]);
                            }
                            else if (tempStr[1].Trim().Equals(str))
                            {
                                tempValue = StringUtilities.GetValueFromString(tempStr[0]) + tempValue;
                            }
                        }
                        return tempValue.ToString();
                    }
                }
            }
            return value;
        }
    }
}
