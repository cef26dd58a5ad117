using System;
using System.ComponentModel;
using CSCommon;

namespace ResourceCore
{
    /// <summary>
    /// The LuaTable and ResourceFileObject implementation for the Class
    /// </summary>
    public class ExportedClass : INotifyPropertyChanged
    {
        #region Private variables
        private bool _isPrivileged;
        private LuaTable _luaTable;
        private bool _isDirty;
        /// <summary>
        /// Template for a new class entry; CreateLuaTable swaps the clsid_Template placeholder for
        /// the clsid name, so "Foo" gives "classid = Foo,".
        /// </summary>
        string _exportedClassString = "Class { \r\n" +
                                      "    classid = clsid_Template,\r\n"+
                                      "}\r\n";
        static string[] _mandatoryFields = new string[] { "classid" };
        static string[] _optionalFields = new string[] { "privileged", "newfunc" };
        string _clsid = string.Empty;
        private string _clsidName = string.Empty;
        string _newFunc = string.Empty;
        string _newFuncFile = string.Empty;
        #endregion Private variables

        #region Public Methods

        public ExportedClass(string clsidName)
        {
            _clsidName = clsidName;
            CreateLuaTable();
        }

        /// <summary>
        /// Fields are read from the table's code, so a table without a classid line leaves the
        /// clsid and name empty.
        /// </summary>
        public ExportedClass(LuaTable luaTable)
        {
            _luaTable = luaTable;
            FromCodeToObject(luaTable.TableCode);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Notify the change of property
        /// Implements the INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion // Public Methods

        #region Public Properties

        /// <summary>
        /// Get the mandatory fields
        /// </summary>
        public static string[] MandatoryFields
        {
            get { return _mandatoryFields; }
        }

        /// <summary>
        /// Get the Optional fields
        /// </summary>
        public static string[] OptionalFields
        {
            get { return _optionalFields; }
        }

        /// <summary>
        /// Get or set whether the ExportedClass object has been saved in its lua code
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// The Clsid name for the Exported class
        /// </summary>
        public string ClsidName
        {
            get { return _clsidName; }
            set
            {
                _clsidName = value;
            }
        }

        /// <summary>
        /// Get or set the LuaTable object
        /// </summary>
        public LuaTable ExportedClassLuaTable
        {
            get { return _luaTable; }
            // Assigning a table always re-parses its code, which overwrites the clsid, name,
            // privileged flag and newfunc without setting IsDirty.
            set { _luaTable = value; FromCodeToObject(value.TableCode); }
        }

        /// <summary>
        /// The privileged bool value of the ExportedClass
        /// </summary>
        public bool IsPrivileged
        {
            get { return _isPrivileged; }
            set
            {
                // Only a real change marks the object dirty, but the table code is rewritten
                // either way.
                if (_isPrivileged != value)
                {
                    IsDirty = true;
                }
                _isPrivileged = value;
                // The field is removed when the class is not privileged, so the code only ever
                // holds "privileged = true" or no privileged line.
                ModifyField("privileged", !_isPrivileged);
            }
        }

        /// <summary>
        /// The CLSID for the ExportedClass
        /// </summary>
        public string CLSID
        {
            get { return _clsid; }
            set
            { 
                _clsid = value;
            }
        }

        /// <summary>
        /// New Func name
        /// </summary>
        public string NewFunc
        {
            get { return _newFunc; }
            set 
            {
                if (!string.Equals(_newFunc, value))
                {
                    _isDirty = true;
                }
                _newFunc = value;
                OnPropertyChanged(this, "NewFunc");
                // An empty or null newfunc removes the line from the code instead of writing an
                // empty value.
                ModifyField("newfunc", string.IsNullOrEmpty(_newFunc));
            }
        }

        /// <summary>
        /// New Func File
        /// </summary>
        public string NewFuncFile
        {
            get { return _newFuncFile; }
            set { _newFuncFile = value; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Property changed event invoker
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Based upon the clsidName creates the LuaTable
        /// </summary>
        private void CreateLuaTable()
        {
            _luaTable = new LuaTable();
            _luaTable.Type = "Class";
            _luaTable.TableCode = _exportedClassString.Replace("clsid_Template", _clsidName);
        }

        /// <summary>
        /// Takes the Lua code and updates this object with the information contained within it.
        /// </summary>
        private bool FromCodeToObject(string code)
        {
            // Parsing is line by line and expects one "name = value" pair per line; a line with
            // zero or several '=' signs is skipped.
            string[] lines = code.Split('\n');
            bool isStructurallyAcceptable = false;
            // The optional fields are cleared first, so a table without them reads as unset.
            _isPrivileged = false;
            _newFunc = string.Empty;
            for (int i = 0; i < lines.Length; i++)
            {
                // If Empty or a comment, just move on.
                if (lines[i].Trim().Length <= 1 || lines[i].Trim().StartsWith("--"))
                {
                    continue;
                }

                string[] nameValue = lines[i].Split('=');
                if (nameValue.Length == 2)
                {
                    // Everything from the last comma on is dropped, so "classid = 0x0102, " gives
                    // "0x0102".
                    int lastCommaIndex = nameValue[1].LastIndexOf(',');

                    if (nameValue[0].Contains("classid"))
                    {
                        // A value holding "0x" counts as a numeric clsid and keeps the stored
                        // name; any other value is taken as the clsid name and clears the numeric
                        // clsid.
                        if (nameValue[1].ToUpper().Contains("0X"))
                        {
                            string textToSet = nameValue[1].Trim();
                            if (lastCommaIndex > -1)
                            {
                                textToSet = nameValue[1].Remove(lastCommaIndex).Trim();
                            }
                            _clsid = textToSet;
                        }
                        else
                        {
                            if (lastCommaIndex > -1)
                            {
                                _clsidName = nameValue[1].Remove(lastCommaIndex).Trim();
                            }
                            else
                            {
                                _clsidName = nameValue[1].Trim();
                            }

                            _clsid = string.Empty;
                        }

                        // Only a classid line makes the code acceptable; privileged and newfunc
                        // are optional.
                        isStructurallyAcceptable = true;
                    }

                    if (nameValue[0].Contains("privileged"))
                    {
                        // Any value containing "true" counts as privileged; everything else,
                        // including a missing value, counts as false.
                        if (nameValue[1].Contains("true"))
                        {
                            _isPrivileged = true;
                        }
                        else
                        {
                            _isPrivileged = false;
                        }
                    }

                    if (nameValue[0].Contains("newfunc"))
                    {
                        _newFunc = nameValue[1];
                        if (lastCommaIndex > -1)
                        {
                            _newFunc = nameValue[1].Remove(lastCommaIndex);
                        }
                        _newFunc = _newFunc.Trim();
                    }
                }
            }

            return isStructurallyAcceptable;
        }

        /// <summary>
        /// The Main function where the line for specific field in the LuaTable gets updated or removed.
        /// </summary>
        private void ModifyField(string field, bool remove)
        {
            // A class with no table has nothing to rewrite, so property changes only update the
            // fields.
            if (_luaTable == null)
            {
                return;
            }

            // The code is rebuilt line by line from the old text; lines are split on '\n' only, so
            // each keeps its trailing '\r'.
            string[] fieldsToConcentrateOn = _luaTable.TableCode.Split('\n');
            _luaTable.TableCode = string.Empty;

            bool fieldFound = false;

            // Simply load the possible field in the luatable 1 by 1 in each iteration
            foreach (string str in fieldsToConcentrateOn)
            {
                string finalString = str;

                // If Empty or a comment, just move on.
                if (str.Trim().Length <= 1 || str.Trim().StartsWith("--"))
                {
                    // Just to ignore the empty spaces at the start and end of lines.
                    _luaTable.TableCode += finalString;
                    // A removed line becomes empty and gets no '\n', so it drops out of the code
                    // without leaving a blank line.
                    if (!string.IsNullOrEmpty(finalString))
                    {
                        _luaTable.TableCode += "\n";
                    }

                    continue;
                }

                string[] temp = str.Split('=');

                // Check if the current string includes the required field.
                if (!temp[0].Trim().Equals(field))
                {
                    // No Change.
                    // The current line is not the one we are interested in
                    _luaTable.TableCode += finalString;

                    // Just to ignore the empty spaces at the start and end of lines.
                    if (!string.IsNullOrEmpty(finalString))
                    {
                        _luaTable.TableCode += "\n";
                    }
                    continue;
                }

                // Once a field is successfully found, it will need modification as per the user input
                int beginIndex = 0;
                int endIndex = 0;
                int length = 0;
                // The value runs from after the first '=' to the next comma, else to the '\r',
                // else to the line end.
                beginIndex = str.IndexOf('=') + 1;
                endIndex = str.IndexOf(',', beginIndex);
                if (-1 == endIndex)
                {
                    endIndex = str.IndexOf('\r', beginIndex);
                    if (-1 == endIndex)
                    {
                        endIndex = str.IndexOf('}', beginIndex);
                    }
                    if (-1 == endIndex)
                    {
                        endIndex = str.Length;
                    }
                }
                length = endIndex - beginIndex;

                string currentValue = str.Substring(beginIndex, length).Trim();
                string stringToSet = string.Empty;

                if (field == "classid") 
                {
                    stringToSet = _clsid;
                }
                else if (field == "privileged")
                {
                    if (_isPrivileged)
                    {
                        stringToSet = "true";
                    }
                }
                else if (string.Equals(field, "newfunc"))
                {
                    stringToSet = _newFunc;
                }

                // A field whose value is empty is removed even when remove is false; for
                // privileged this happens whenever the flag is false.
                if (remove || string.IsNullOrEmpty(stringToSet))
                {
                    // Simply remove the field String
                    finalString = string.Empty;
                    fieldFound = true;
                }
                else if(!string.IsNullOrEmpty(currentValue))
                {
                    finalString = StringUtilities.ReplaceStringByIndex(str, stringToSet, beginIndex, length);
                    fieldFound = true;
                }
                else
                {
                    // Insert the new values
                    finalString = str.Insert(beginIndex, stringToSet);
                    fieldFound = true;
                }

                _luaTable.TableCode += finalString;
                if (!string.IsNullOrEmpty(finalString))
                {
                    _luaTable.TableCode += "\n";
                }
            }

            // When the field has no line yet, it is inserted just before the last '}' so it stays
            // inside the table.
            if(!fieldFound)
            {
                int beginIndex = _luaTable.TableCode.LastIndexOf('}');

                string toInsert = null;
                string toRemoveSpaces = _luaTable.TableCode.Substring(0, beginIndex).TrimEnd();
                // The entry before the new field gets a comma first so the table stays valid Lua,
                // for example "classid = Foo" becomes "classid = Foo,".
                if (!toRemoveSpaces.EndsWith(","))
                {
                    // Replace changes every copy of that text, which here is the whole code up to
                    // the closing brace.
                    _luaTable.TableCode = _luaTable.TableCode.Replace(toRemoveSpaces, toRemoveSpaces + ",");
                    // The brace moves after adding the comma, so its position is read again before
                    // inserting.
                    beginIndex = _luaTable.TableCode.LastIndexOf('}');
                }

                if (field.Equals("privileged") && _isPrivileged)
                {
                    toInsert = "    privileged = true, \r\n";
                    _luaTable.TableCode = _luaTable.TableCode.Insert(beginIndex, toInsert);
                }

                if (field.Equals("newfunc") && !string.IsNullOrEmpty(_newFunc))
                {
                    toInsert = "    newfunc = " + _newFunc + ", \r\n";
                    _luaTable.TableCode = _luaTable.TableCode.Insert(beginIndex, toInsert);
                }
            }
        }

        #endregion Private Methods
    }
}
