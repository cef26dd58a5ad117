using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ResourceCore
{
    /// <summary>
    /// Reads the class, privilege and group ids that an include file (.bid, .h) defines.
    /// </summary>
    public static class ClassIDParser
    {
        /// <summary>
        /// Matches "#define NAME VALUE" with an optional trailing // or /* */ comment.
        /// </summary>
        private static readonly Regex _defineLine = new Regex(@"^\s*#\s*define\s+(\w+)\s+(.*?)\s*(?://(.*)|/\*(.*?)\*/\s*)?$");

        /// <summary>
        /// Adds to the Dictionary&lt;string, ClassIDInfo&gt; held in ids each define of the file
        /// whose name starts with one of the keywords; a name already there is kept. Returns false
        /// when the file cannot be read.
        /// </summary>
        public static bool GetClassIDsFromFile(string file, ref object ids, List<string> keywords, ListType listType)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch
            {
                return false;
            }

            Dictionary<string, ClassIDInfo> classIds = ids as Dictionary<string, ClassIDInfo>;
            if (listType != ListType.Module || classIds == null)
            {
                return true;
            }

            foreach (string line in lines)
            {
                Match match = _defineLine.Match(line);
                if (!match.Success || classIds.ContainsKey(match.Groups[1].Value))
                {
                    continue;
                }

                string name = match.Groups[1].Value;
                if (keywords.Exists(delegate(string keyword) { return name.StartsWith(keyword, StringComparison.Ordinal); }))
                {
                    ClassIDInfo info = new ClassIDInfo(name, match.Groups[2].Value.Trim(), file);
                    info.Comment = (match.Groups[3].Value + match.Groups[4].Value).Trim();
                    classIds.Add(name, info);
                }
            }

            return true;
        }
    }
}
