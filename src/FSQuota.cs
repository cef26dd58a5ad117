using System;
using System.Collections.Generic;
using CSCommon;

namespace ResourceCore
{
    /// <summary>
    /// The LuaTable for the FileQuota
    /// </summary>
    public class FSQuota
    {
        #region Private variables

        /// <summary>
        /// Quota values are unsigned; the Has flags tell whether each field is in the code, since
        /// zero is a valid quota.
        /// </summary>
        uint _maxFiles;
        uint _maxSpace;
        bool _hasMaxFiles = false;
        bool _hasMaxSpace = false;
        LuaTable _fsQuotaTable;
        string _fsQuotaString = "FS_Quota { \r\n" +
                                "}\r\n";
        static string[] _optionalFields =   new string[] { "max_files","max_space" };
        #endregion Private variables

        #region Public Methods

        /// <summary>
        /// Creats an empty FSQuota Table
        /// </summary>
        public FSQuota()
        {
            CreateLuaTable();
        }

        /// <summary>
        /// Creats the FSquota Table from the LuaTable passed.
        /// </summary>
        public FSQuota(LuaTable luaTable)
        {
            _fsQuotaTable = luaTable;
            FromCodeToObject(luaTable.TableCode);
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Gets the mandatory fields for FSQuota
        /// </summary>
        public static string[] MandatoryFields
        {
            // There are no mandatory fields, so callers get null rather than an empty array.
            get { return null; }
        }

        /// <summary>
        /// Gets the optional fields for FSQuota
        /// </summary>
        public static string[] OptionalFields
        {
            get { return _optionalFields; }
        }

        /// <summary>
        /// Gets or sets the max files in a File System
        /// </summary>
        public uint MaxFiles
        {
            get { return _maxFiles;}
            set 
            { 
                _maxFiles = value;
                // Setting a value always marks it present and writes it, even when it equals the
                // old value.
                _hasMaxFiles = true;
                ModifyField("max_files",false);
            }
        }

        /// <summary>
        /// Gets or sets the maximum size used by a File System
        /// </summary>
        public uint MaxSpace
        {
            get { return _maxSpace; }
            set 
            { 
                _maxSpace = value;
                _hasMaxSpace = true;
                ModifyField("max_space", false);
            }
        }
        
        /// <summary>
        /// Gets or sets the LuaTable
        /// </summary>
        public LuaTable FSQuotaTable
        {
            get { return _fsQuotaTable; }
            set 
            { 
                _fsQuotaTable = value;
                FromCodeToObject(value.TableCode);
            }
        }
        
        public bool HasMaxFiles
        {
            get { return _hasMaxFiles; }
            set {_hasMaxFiles = value;}
        }

        public bool HasMaxSpace
        {
            get { return _hasMaxSpace; }
            set { _hasMaxSpace = value; }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// The Main function where the line for specific field in the LuaTable gets updated or removed.
        /// </summary>
        public void ModifyField(string field, bool remove)
        {
            if (_fsQuotaTable == null)
            {
                return;
            }

            String[] fields2BM = _fsQuotaTable.TableCode.Split('\n');
            _fsQuotaTable.TableCode = string.Empty;

            bool fieldFound = false;

            // Simply load the possible field in the luatable 1 by 1 in each iteration
            foreach (string var in fields2BM)
            {
                // Empty pieces from the split are dropped, so every kept line gets exactly one
                // '\n' appended below.
                if (string.IsNullOrEmpty(var))
                {
                    continue;
                }
                // No Change
                string finalString = var;
                // If Empty or a comment, just move on.
                if (var.Trim().Length > 1 && !var.Trim().StartsWith("--"))
                {
                    string[] temp = var.Split('=');

                    // Check if the current string includes the required field.
                    if (temp[0].Trim().Equals(field))
                    {
                        // Once a field is successfully found, it will need modification as per the user input
                        int beginIndex = 0;
                        int endIndex = 0;
                        int length = 0;
                        beginIndex = var.IndexOf('=') + 1;
                        endIndex = var.IndexOf(',', beginIndex);
                        if (-1 == endIndex)
                        {
                            endIndex = var.IndexOf('\r', beginIndex);
                            if (-1 == endIndex)
                            {
                                endIndex = var.Length;
                            }
                        }
                        length = endIndex - beginIndex;

                        string currentValue = var.Substring(beginIndex, length).Trim();
                        string stringToSet = string.Empty;

                        if (field.Equals("max_files"))
                        {
                            stringToSet = _maxFiles.ToString();
                        }
                        else if (field.Equals("max_space"))
                        {
                            stringToSet = _maxSpace.ToString();
                        }

                        if (remove || string.IsNullOrEmpty(stringToSet))
                        {
                            // Simply remove the field String
                            finalString = string.Empty;
                            fieldFound = true;
                        }
                        else if (!string.IsNullOrEmpty(currentValue))
                        {
                            finalString = StringUtilities.ReplaceStringByIndex(var, stringToSet, beginIndex, length);
                            fieldFound = true;
                        }
                        else
                        {
                            // Insert the new values
                            finalString = var.Insert(beginIndex, stringToSet);
                            fieldFound = true;
                        }
                    }
                }

                _fsQuotaTable.TableCode += finalString;
                _fsQuotaTable.TableCode += "\n";
            }

            if(!fieldFound)
            {
                // A missing field goes in before the last '}'; a comma is first added after the
                // previous entry when it has none.
                int beginIndex = _fsQuotaTable.TableCode.LastIndexOf('}');
                string toInsert = null;

                if (field.Equals("max_files"))
                {
                    toInsert = "    max_files = " + _maxFiles.ToString() + ", \r\n";
                }
                else if (field.Equals("max_space"))
                {
                    toInsert = "    max_space = " + _maxSpace.ToString() + ", \r\n";
                }

                if (toInsert != null)
                {
                    string previous = _fsQuotaTable.TableCode.Substring(0, beginIndex).TrimEnd();
                    if (!previous.EndsWith(",") && !previous.EndsWith("{"))
                    {
                        _fsQuotaTable.TableCode = _fsQuotaTable.TableCode.Insert(previous.Length, ",");
                        beginIndex++;
                    }
                    _fsQuotaTable.TableCode = _fsQuotaTable.TableCode.Insert(beginIndex, toInsert);
                }
            }
        }

        /// <summary>
        /// Creates an empty FSQuota LuaTable
        /// </summary>
        private void CreateLuaTable()
        {
            _fsQuotaTable = new LuaTable();
            _fsQuotaTable.Type = "FS_Quota";
            _fsQuotaTable.TableCode = _fsQuotaString;
        }

        /// <summary>
        /// Decode the string to retrieve the values of Fields ( max_files, max_space)
        /// </summary>
        private void FromCodeToObject(string code)
        {
            string[] lines = code.Split('\n');
            // The presence flags are reset first, so a table without a quota line reports the
            // field as absent.
            _hasMaxFiles = false;
            _hasMaxSpace = false;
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
                    int lastCommaIndex = nameValue[1].LastIndexOf(',');

                    if (nameValue[0].Contains("max_files"))
                    {
                        string textToSet = nameValue[1].Trim();
                        if (lastCommaIndex > -1)
                        {
                            textToSet = nameValue[1].Remove(lastCommaIndex).Trim();
                        }

                        // The parsed value is cast to uint, so a value outside the uint range does
                        // not keep its number.
                        _maxFiles = (uint)StringUtilities.GetValueFromString(textToSet);
                        _hasMaxFiles = true;
                    }
                    if (nameValue[0].Contains("max_space"))
                    {
                        string textToSet = nameValue[1].Trim();
                        if (lastCommaIndex > -1)
                        {
                            textToSet = nameValue[1].Remove(lastCommaIndex).Trim();
                        }

                        _maxSpace = (uint)StringUtilities.GetValueFromString(textToSet);
                        _hasMaxSpace = true;
                    }
                }
            }
        }
        #endregion Private Methods 
    }
}
