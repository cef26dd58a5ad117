/*
 * Keeps the access-control list for one path in two forms: a list of AccessRight objects, and the
 * Lua text of an FS_ACL_Grant or FIFO_ACL_Grant table held in a LuaTable. Built from a path, it
 * starts with no rights and generates the text. Built from a LuaTable, it parses that text into
 * the kind, the path and the rights. An accepted add, a successful removal and a duplicate check
 * that finds none each rebuild the whole text from the objects, so hand edits to TableCode are
 * lost then. Dirty state is kept only in the contained rights.
 */
#region Namespace definitions
using System;
using System.Collections.Generic;
using System.Linq;

using CSCommon;
#endregion

namespace ResourceCore
{
    public class AccessControl
    {
        //Fields
        private bool _isFIFO;
        /// <summary>
        /// Its Type and TableCode are overwritten in full by each FromObjectToCode call.
        /// </summary>
        private LuaTable _luaTable;
        /// <summary>
        /// Parsing keeps the value exactly as written in the source, quotes and all.
        /// FromObjectToCode stores it wrapped in double quotes.
        /// </summary>
        private string _path = String.Empty;
        private List<AccessRight> _accessRights = new List<AccessRight>();
        /// <summary>
        /// Keys read from a right's block or the table's top level. OptionalFields returns null,
        /// not an empty array.
        /// </summary>
        private static string[] _mandatoryFields = new string[] { "groups", "perms", "path" };

        //Constructor
        public AccessControl(string path, bool isFIFO)
        {
             _path = path;
             _isFIFO = isFIFO;
             CreateLuaTable();
        }

        /// <summary>
        /// Parses the table's TableCode at once to fill the kind, the path and the rights.
        /// </summary>
        public AccessControl(LuaTable luaTable)
        {
            _luaTable = luaTable;
            FromCodeToObject(luaTable.TableCode);
        }

        //Properties
        public static string[] MandatoryFields { get { return _mandatoryFields; } }

        public static string[] OptionalFields { get { return null; } }
        
        /// <summary>
        /// Reads true as soon as any right is dirty, and false when the list is empty. Setting it
        /// pushes the value to every right. The control keeps no flag of its own, so removing a
        /// right is not recorded here.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool isDirty=false;
                foreach (AccessRight right in _accessRights)
                {
                    if (right.IsDirty)
                    {
                        isDirty = true;
                        break;
                    }
                }
                return isDirty;
            }
            set
            {
                foreach (AccessRight right in _accessRights)
                {
                    right.IsDirty = value;
                }
            }
        }
        public List<AccessRight> AccessRights
        {
            get { return _accessRights; }
        }
        public string Path
        {
            get { return _path; }
        }
        public bool IsFIFO
        {
            get { return _isFIFO; }
        }
        public LuaTable LuaTableInstance
        {
            get { return _luaTable; }
        }

        //Make sure that you set IsDirty property to true,
        //when AccessRight / Group is modified, removed or added

        public bool AddAccessRight(AccessRight right)
        {
            // At most 16 rights are kept; a 17th is refused with false and the text is left as it
            // was.
            if (_accessRights.Count >= 16)
            {
                return false;
            }
            _accessRights.Add(right);
            FromObjectToCode();
            return true;
        }

        /// <summary>
        /// Matches only on the four permission flags, not on groups, so it removes the first right
        /// with the same combination, which may be a different object. Returning right after the
        /// removal stops the foreach from going on over the changed list.
        /// </summary>
        public bool RemoveAccessRight(AccessRight right)
        {

            foreach (AccessRight item in _accessRights)
            {
                if ((right.ExactReadable == item.ExactReadable)
                && (right.ExactWritable == item.ExactWritable)
                && (right.SubTreeReadable == item.SubTreeReadable)
                && (right.SubTreeWritable == item.SubTreeWritable))
                {
                    _accessRights.Remove(item);
                    FromObjectToCode();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives each right a key by ORing the AccessControlFlags value of each permission it
        /// holds, so rights with equal flag sets get equal keys. For two rights both parsed from
        /// "r/", the later one is returned through duplicate. The text is rebuilt only when no pair
        /// is found.
        /// </summary>
        public bool HaveDuplicateAccessRight(ref AccessRight duplicate)
        {
            Dictionary<int, AccessRight> tables = new Dictionary<int, AccessRight>();
            int key;
            foreach (AccessRight item in _accessRights)
            {
                key = 0;
                if (item.ExactReadable)
                {
                    key |= (int)AccessControlFlags.ExactReadables;
                }
                if (item.ExactWritable)
                {
                    key |= (int)AccessControlFlags.ExactWritables;
                }
                if (item.SubTreeReadable)
                {
                    key |= (int)AccessControlFlags.SubtreeReadables;
                }
                if (item.SubTreeWritable)
                {
                    key |= (int)AccessControlFlags.SubtreeWritables;
                }
                // if key already exists, then report the duplicate
                if (tables.ContainsKey(key))
                {
                    duplicate = item;
                    return true;
                }
                else // key doesnt exists so add it :)
                {
                    tables.Add(key, item);
                }

            }
            FromObjectToCode();
            return false;
        }

        /// <summary>
        /// Group names are unique across the whole list, compared without case: if any right
        /// already has group, false is returned and nothing is added. The target right is not
        /// checked for membership in the list. The text is not rebuilt here; AccessRight.AddGroup
        /// marks that right dirty.
        /// </summary>
        public bool AddGroup(AccessRight right, string group)
        {
            foreach (AccessRight item in _accessRights)
            {
                foreach (string gp in item.Group)
                {
                    if (String.Equals(gp,group,StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            } 
            right.AddGroup(group);
            return true;
        }

        /// <summary>
        /// Removes group, compared without case, from the first right holding it and returns that
        /// right's result. The text is not rebuilt here.
        /// </summary>
        public bool RemoveGroup(string group)
        {
            foreach (AccessRight item in _accessRights)
            {
                foreach (string gp in item.Group)
                {
                    if (String.Equals(gp, group, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.RemoveGroup(group);
                    }
                }
            } 
            return false;
        }

        /// <summary>
        /// cycle counts open braces: the outer table brings it to 1, a right's block to 2, and an
        /// inline groups list to 3 for one line. When it is back at 2 with both groups and perms
        /// read, a right is created and both strings are cleared, so either key may come first. For
        /// "groups = {g1 ,g2}," the braces are cut to leave "g1 ,g2". perms keeps its quotes, as
        /// AccessRight looks only for 'r', 'w' and '/'.
        /// </summary>
        private bool FromCodeToObject(string code)
        {
            string[] lines = code.Split('\n');
            int cycle = 0;
            string groupString = String.Empty;
            string permsString = String.Empty;
            for (int i = 0, count = lines.Length; i < count; i++)
            {
                string line = lines[i];
                int indexR = line.IndexOf('\r');
                string lineText = line;
                if (indexR > -1)
                {
                    lineText = lineText.Remove(indexR, 1);
                }
                if (lineText.Trim().Length > 1 && !lineText.Trim().StartsWith("--") || lineText.Trim().Length == 1)
                {
                    if (lineText.Contains("FS_ACL_Grant"))
                    {
                        _isFIFO = false;
                    }
                    else if (lineText.Contains("FIFO_ACL_Grant"))
                    {
                        _isFIFO = true;
                    }
                    if (lineText.Contains("{"))
                    {
                        cycle++;
                    }

                    // Only lines with exactly one '=' are read as key = value pairs.
                    string[] attributes = lineText.Split('=');
                    if (2 == attributes.Length)
                    {
                        if (String.Equals(attributes[0].Trim(), "groups"))
                        {
                            groupString = attributes[1];
                            int index = groupString.IndexOf('}');
                            if (-1 == index)
                            {
                                string stringChar = String.Empty;
                                // A groups list spanning several lines is joined up to and
                                // including the line holding "}", whose brace is not counted in
                                // cycle. Input with no closing brace runs past the end of the
                                // array.
                                while (!(stringChar = lines[++i]).Contains("}"))
                                {
                                    groupString += stringChar.Trim();
                                }
                                groupString += stringChar.Trim();
                            }
                            int indexOn = groupString.IndexOf('{');
                            if (indexOn > -1)
                            {
                                groupString = groupString.Remove(indexOn, 1);
                            }
                            index = groupString.IndexOf('}');
                            if (index > -1)
                            {
                                groupString = groupString.Remove(index);
                            }
                            groupString = groupString.Trim();
                        }
                        if (String.Equals(attributes[0].Trim(), "perms"))
                        {
                            permsString = attributes[1];
                        }
                        if (String.Equals(attributes[0].Trim(), "path"))
                        {
                            _path = attributes[1].TrimStart().TrimEnd();
                        }    
                    }
                    if (lineText.Contains("}"))
                    {
                        cycle--;
                    }
                    if ((2 == cycle) && (!String.IsNullOrEmpty(permsString)) && (!String.IsNullOrEmpty(groupString)))
                    {
                        AccessRight acl = new AccessRight(permsString, groupString);
                        _accessRights.Add(acl);
                        groupString = String.Empty;
                        permsString = String.Empty;
                    }
                }
            }
            return true;
        }

        private void CreateLuaTable()
        {
            _luaTable = new LuaTable();
            FromObjectToCode();
        }

        /// <summary>
        /// Rebuilds TableCode as the grant name followed by "{". Each right follows as an indented
        /// "{" line, its ToString text and "},". The path line and a closing brace come last, and
        /// every line ends in CRLF.
        /// </summary>
        private void FromObjectToCode()
        {
            if (_isFIFO)
            {
                _luaTable.Type = "FIFO_ACL_Grant";
            }
            else
            {
                _luaTable.Type = "FS_ACL_Grant";
            }

            _luaTable.TableCode = _luaTable.Type + "{\r\n";
            foreach (AccessRight ar in _accessRights)
            {
                _luaTable.TableCode += "   {\r\n";
                _luaTable.TableCode += ar.ToString();
                _luaTable.TableCode += "   },\r\n";
            }
            // A path with no double quote is wrapped in quotes and stored that way, so repeated
            // calls add no more quotes. A path containing any quote is used unchanged.
            if (!_path.Contains("\""))
            {
                _path = "\"" + _path + "\"";
            }
            string path = "path = " + _path + "\r\n";
            _luaTable.TableCode += path;
            _luaTable.TableCode += "}\r\n";
        }
    }
}
