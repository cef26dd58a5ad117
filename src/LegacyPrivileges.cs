using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CSCommon;

namespace ResourceCore
{
    /// <summary>
    /// The LuaTable and ResourceFileObject implementation for Legacy Privileges
    /// </summary>
    public class LegacyPrivileges
    {
        #region Private variables

        LuaTable _luaTable;
        List<Privilege> _privileges = new List<Privilege>();

        #endregion Private variables

        #region Public Methods

        /// <summary>
        /// Constructor creates a new lua table for the Privileges
        /// </summary>
        public LegacyPrivileges()
        {
            CreateLuaTable();
        }

        /// <summary>
        /// Provide a new luaTable and the constructor will parse the lua table for the new legacy privileges
        /// </summary>
        public LegacyPrivileges(LuaTable luaTable)
        {
            _luaTable = luaTable;
            FromCodeToObject(luaTable.TableCode);
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Get the list of LegacyPrivileges
        /// </summary>
        public List<Privilege> LegacyPrivilegeList
        {
            get { return _privileges; }
        }

        /// <summary>
        /// The LuaTable for the LegacyPrivileges as a whole.
        /// </summary>
        public LuaTable LegacyPrivilegeLuaTable
        {
            get { return _luaTable; }
            set { _luaTable = value; _privileges.Clear(); FromCodeToObject(value.TableCode); }
        }

        #endregion Public Properties

        #region Public Methods
        
        /// <summary>
        /// Adds a new Legacy Privilege to the list and retrieves the lua code text for the list.
        /// </summary>
        public bool AddPrivilege(Privilege privilege)
        {
            foreach (Privilege item in _privileges)
            {
                if (IsSamePrivilege(item, privilege))
                {
                    return false;
                }
            }

            _privileges.Add(privilege);

            GetLuaTableCode();
            return true;
        }

        /// <summary>
        /// Removes a Privilege from the list of Legacy Privileges and retrieves the lua code text for the list.
        /// </summary>
        public bool RemovePrivilege(Privilege privilege)
        {
            foreach (Privilege item in _privileges)
            {
                if (IsSamePrivilege(item, privilege))
                {
                    // Removing inside the foreach is allowed only because the method returns right
                    // after, before the enumerator moves on.
                    _privileges.Remove(item);

                    GetLuaTableCode();
                    return true;
                }
            }

            return false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A privilege is the same when its name or its CLSID matches, ignoring case; an empty
        /// name or CLSID matches nothing.
        /// </summary>
        private static bool IsSamePrivilege(Privilege item, Privilege privilege)
        {
            return (!String.IsNullOrEmpty(item.PrivilegeName) && item.PrivilegeName.Equals(privilege.PrivilegeName, StringComparison.OrdinalIgnoreCase)) ||
                (!String.IsNullOrEmpty(item.PrivilegeCLSID) && item.PrivilegeCLSID.Equals(privilege.PrivilegeCLSID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates the LuaTable for the Legacy Privileges
        /// </summary>
        private void CreateLuaTable()
        {
            _luaTable = new LuaTable();
            _luaTable.Type = "PrivLevel";
            GetLuaTableCode();
        }

        /// <summary>
        /// Get the Lua code from the objects, retrieves lua code for legacy privileges
        /// </summary>
        private void GetLuaTableCode()
        {
            // The table code is always rebuilt from the list, so hand-edited comments or layout in
            // the old code are lost; names are written, or the CLSID of a privilege with no name.
            string luaCode = "PrivLevel{\r\n";
            for (int i = 0; i < _privileges.Count; i++)
            {
                // For example, names A and B give "PrivLevel{\r\n    A,     B\r\n}\r\n".
                luaCode += "    " + (String.IsNullOrEmpty(_privileges[i].PrivilegeName) ? _privileges[i].PrivilegeCLSID : _privileges[i].PrivilegeName);
                if (i != _privileges.Count-1)
                {
                    luaCode += ", ";
                }
            }

            luaCode += "\r\n";
            luaCode += "}\r\n";

            _luaTable.TableCode = luaCode;
        }

        /// <summary>
        /// Get the object string from its lua code
        /// </summary>
        /// <param name="code">The string containing privilege information in lua code</param>
        /// <returns>Returns true if the list of privileges was successfully created</returns>
        private bool FromCodeToObject(string code)
        {
            // Every character other than letters, digits and underscores becomes a space, so
            // separators and punctuation drop out of each entry.
            Regex regex = new Regex("[^a-zA-Z0-9_]");
            // Eliminate comments
            int commentIndex = 0;

            int index = code.IndexOf('{');
            int end = code.IndexOf('}');
            // A '{' at index 0 is rejected as well, so the code must have text such as "PrivLevel"
            // before the brace.
            if (end > index && index > 0)
            {
                string listCode = code.Substring(index + 1, (end - index - 1));

                string[] items = listCode.Split(',');
                foreach (string priv in items)
                {
                    string[] lines = priv.Split('\n');
                    foreach (string s in lines)
                    {
                        commentIndex = s.IndexOf("--");
                        string item = s;
                        if (commentIndex > -1)
                        {
                            item = s.Remove(commentIndex);
                        }

                        item = regex.Replace(item, " ");
                        if (item.Trim().Length > 1)
                        {
                            item = item.Trim();
                            string hexDigits = item;
                            bool has0XPrefix = false;
                            // Get rid of 0x
                            if (item.Length > 2 && item.ToUpper().Contains("0X"))
                            {
                                has0XPrefix = true;
                                hexDigits = item.Substring(2);
                            }

                            if (has0XPrefix && StringUtilities.IsAllHexDigits(hexDigits))
                            {
                                // Parsing appends to the list without a duplicate check; the
                                // setter clears it before a new table is read.
                                _privileges.Add(new Privilege(string.Empty, item));
                            }
                            else
                            {
                                _privileges.Add(new Privilege(item, string.Empty));
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion Private Methods
    }
}
