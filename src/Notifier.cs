using System;
using System.Collections.Generic;

namespace ResourceCore
{
    using CSCommon;

    /// <summary>
    /// Provides all the necessary interface for the Notifier Module
    /// defined in the Resource File
    /// </summary>
    public class Notifier
    {
        #region private_Fields

        LuaTable _notifierTable;
        bool _isDirty;

        //string constants to hold the notifier table.
        string _notifierTableString = "Notifier {\r\n    clstype = Template_TYPE,\r\n    clsnotify = Template_Notify,\r\n    mask = Template_Mask,\r\n}\r\n";
        string _clstype = "Template_TYPE";

        string _clsnotify = "Template_Notify";
        /// <summary>
        /// The default mask is the "Template_Notify" placeholder, not "Template_Mask".
        /// </summary>
        string _mask = "Template_Notify";

        //for display in the UI
        string _clsTypeValue = string.Empty;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes the Notifier Data. Called when first time read from file
        /// either du or mif.
        /// </summary>
        /// <param name="table">table holding the notifier code</param>
        public Notifier(LuaTable table)
        {
            _notifierTable = table;
            FromCodeToNotifier(table.TableCode);
        }

        /// <summary>
        /// Initializes the Notifier data
        /// </summary>
        public Notifier(string clsNotify, string clsType, string mask)
        {
            _clsnotify = clsNotify;
            _mask = mask;
            _clstype = clsType;

            //validate if the entered notify type is valid.
            _clsTypeValue = GetNotifyTypeValue(clsType);

            GetTableString();
        }
        #endregion

        #region properties
        static string[] _mandatoryFields = { "clstype", "clsnotify", "mask" };
        /// <summary>
        /// Get the Mandatory fields for Notifier.
        /// </summary>
        public static string[] MandatoryFields
        {
            get { return _mandatoryFields; }
        }

        /// <summary>
        /// Get the Optional fields for Notifier.
        /// </summary>
        public static string[] OptionalFields
        {
            // Returns null, not an empty array, so callers must check for null before looping.
            get { return null; }
        }

        /// <summary>
        /// Sets the Notifier as dirty
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Gets the Notifier Table to write to file
        /// </summary>
        public LuaTable NotifierTable
        {
            //this happens when the Notifer is added by a plugin.
            get
            {
                // Builds a table from the current fields when none exists yet.
                if (_notifierTable == null)
                    GetTableString();
                return _notifierTable;
            }
            set
            {
                _notifierTable = value;

                // Setting a new table reparses it and overwrites the class type, notify and mask
                // fields; it does not mark the notifier dirty.
                FromCodeToNotifier(_notifierTable.TableCode);

            }
        }

        /// <summary>
        /// Notifier Class Type.
        /// </summary>
        public string CLSType
        {
            get
            {
                return _clstype;
            }
            set
            {
                // Only a real change sets the dirty flag; assigning the same value never clears
                // it.
                if (!string.Equals(_clstype, value))
                    _isDirty = true;

                _clstype = value;

                //modifying for UI update. 
                _clsTypeValue = GetNotifyTypeValue(_clstype);

                // The table text gets the hex value when the name resolves, otherwise the raw text
                // that was entered.
                if (!string.IsNullOrEmpty(_clsTypeValue))
                {
                    ModifyNotifer("clstype", _clsTypeValue);
                }
                else
                    ModifyNotifer("clstype", _clstype);
            }
        }

        /// <summary>
        /// Notifier Notify.
        /// </summary>
        public string CLSNotify
        {
            get
            {
                return _clsnotify;
            }
            set
            {
                if (!string.Equals(_clsnotify, value))
                    _isDirty = true;

                _clsnotify = value;

                ModifyNotifer("clsnotify", _clsnotify);
            }
        }

        /// <summary>
        /// Notifier  Mask.
        /// </summary>
        public string Mask
        {
            get
            {
                return _mask;
            }
            set
            {
                if (!string.Equals(_mask, value))
                    _isDirty = true;

                _mask = value;
                ModifyNotifer("mask", _mask);
            }
        }
        #endregion

        #region public methods
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_clstype))
                return _clstype;

            return base.ToString();
        }
        #endregion

        #region private_methods

        /// <summary>
        /// Modifies the Notifier when its fields are 
        /// modified.
        /// </summary>
        /// <param name="field">field being modified.</param>
        /// <param name="value">value of the modified field in string form</param>
        bool ModifyNotifer(string field, string value)
        {
            // Builds the table from the current fields when none exists yet, which already
            // includes the new value.
            if (_notifierTable == null)
                GetTableString();

            int startIndex = 0;
            int strLen = 0;
            string val = string.Empty;
            int index = _notifierTable.TableCode.IndexOf(field);

            //Modification happens when UI is modified from User
            if (index > 0)
            {
                if ((field.Equals("clstype")) ||
                    (field.Equals("clsnotify")) ||
                    (field.Equals("mask")))
                {
                    startIndex = _notifierTable.TableCode.IndexOf('=', index) + 1;
                    // The value must end with a comma on its line. If the comma comes before "=",
                    // strLen is not positive and nothing changes.
                    int endIndex = _notifierTable.TableCode.IndexOf(',', index);
                    strLen = endIndex - startIndex;

                    //the case when an empty value is there.
                    if (strLen > 0)
                    {
                        val = _notifierTable.TableCode.Substring(startIndex, strLen).Trim();

                        //at this point the resource string should have one of the values. 
                        if (!string.IsNullOrEmpty(val))
                            _notifierTable.TableCode = StringUtilities.ReplaceStringByIndex(_notifierTable.TableCode, value, startIndex, strLen);

                        //this condition is true when the field is empty and the user updates it with some value.
                        else if (startIndex < _notifierTable.TableCode.Length && value != null)
                            _notifierTable.TableCode = _notifierTable.TableCode.Insert(startIndex, value);
                    }
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the comma seperated notifier string 
        /// and splits it into Notifier Type, Notify, and Mask
        /// </summary>
        bool FromCodeToNotifier(string code)
        {
            bool notifyCheck = false;
            bool maskCheck = false;
            // Parses line by line, and each line needs exactly one "=" to be read. Returns true
            // only when both mask and clsnotify were found; clstype is not required.
            string[] _rows = code.Split('\n');
            int classTypeIndex = 0;

            foreach (string _singleRow in _rows)
            {
                // Ignore empty lines (length check) and comments (starting with '--')
                if (_singleRow.Trim().Length > 1 && !_singleRow.Trim().StartsWith("--"))
                {
                    string[] fields = _singleRow.Split('=');

                    if (fields.Length == 2)
                    {
                        int comma = fields[1].LastIndexOf(',');

                        if (fields[0].Trim().Equals("clstype"))
                        {
                            _clstype = fields[1].Trim();

                            // The text is cut at the last comma, which drops any trailing
                            // separator.
                            if (comma > -1)
                                _clstype = fields[1].Remove(comma).Trim();

                            classTypeIndex = _clstype.ToUpper().IndexOf("0X");

                            // Only the part after the first two characters is checked, so
                            // "0x0100102E" is checked as "0100102E".
                            if (classTypeIndex >= 0 && StringUtilities.IsAllHexDigits(_clstype.Substring(2)))
                            {
                                // A hex ID is turned into a built-in name if one matches,
                                // otherwise the "0x" prefix is stripped.
                                _clstype = GetNotifyType(_clstype);
                            }

                            //updated to get the value of the Notifier Type 
                            _clsTypeValue = GetNotifyTypeValue(_clstype);
                        }
                        if (fields[0].Trim().Equals("clsnotify"))
                        {
                            _clsnotify = fields[1].Trim();

                            if (comma > -1)
                                _clsnotify = fields[1].Remove(comma).Trim();

                            notifyCheck = true;
                        }

                        if (fields[0].Trim().Equals("mask"))
                        {
                            if (comma > -1)
                                _mask = fields[1].Remove(comma).Trim();
                            else
                                _mask = fields[1].Trim();
                            classTypeIndex = _mask.ToUpper().IndexOf("0X");

                            // The check runs on the whole mask, "0x" included.
                            if (classTypeIndex >= 0 && StringUtilities.IsAllHexDigits(_mask))
                            {
                                _mask = _mask.Substring(classTypeIndex);
                            }

                            maskCheck = true;
                        }
                    }
                }
            }

            // Only both checks together count as a complete notifier.
            if (maskCheck)
                return notifyCheck;
            return false;
        }

        //These methods are reqd as the editor needs to display the values in Code Viewer text.
        /// <summary>
        /// Gets the notifier type that is displayed in the UI.
        /// </summary>
        string GetNotifyType(string typeValue)
        {
            // Known IDs come back as their built-in names, so the UI shows names rather than
            // numbers.
            int val = StringUtilities.GetValueFromString(typeValue);

            switch (val)
            {
                case XmlConstants.AEECLSID_SHELL_VALUE: return "AEECLSID_SHELL";
                case XmlConstants.AEECLSID_TAPI_VALUE: return "AEECLSID_TAPI";
                case XmlConstants.AEECLSID_NET_VALUE: return "AEECLSID_NET";
            }

            if (typeValue.ToUpper().IndexOf("0X") == 0)
                return typeValue.Substring(2);

            return typeValue;
        }

        string GetNotifyTypeValue(string clsType)
        {
            // Any text containing "0x" anywhere is taken as already being a value.
            if (clsType.ToUpper().Contains("0X"))
                return clsType;

            //the length will be less when the value is just 0000096 instead of 0x0000096. 
            if (StringUtilities.IsAllHexDigits(clsType))
                return "0x" + clsType;

            // Unknown names give an empty string, and callers then fall back to the raw type text.
            string hexval = string.Empty;
            switch (clsType)
            {
                case "AEECLSID_NET":
                    // Convert.ToString gives lower-case hex, for example "0x0100102e", while
                    // ModuleBuitInItems gives upper case.
                    hexval = "0x" + Convert.ToString(XmlConstants.AEECLSID_NET_VALUE, 16).PadLeft(8, '0');
                    break;

                case "AEECLSID_SHELL":
                    hexval = "0x" + Convert.ToString(XmlConstants.AEECLSID_SHELL_VALUE, 16).PadLeft(8, '0');
                    break;

                case "AEECLSID_TAPI":
                    hexval = "0x" + Convert.ToString(XmlConstants.AEECLSID_TAPI_VALUE, 16).PadLeft(8, '0');
                    break;
            }
            return hexval;
        }

        /// <summary>
        /// Gets the notifier table string
        /// </summary>
        void GetTableString()
        {
            // This always replaces the table with a fresh one, throwing away any earlier table
            // text.
            _notifierTable = new LuaTable();
            _notifierTable.Type = "Notifier";

            string tableString = _notifierTableString.Replace("Template_Notify", _clsnotify);
            tableString = tableString.Replace("Template_Mask", _mask);

            if (!string.IsNullOrEmpty(_clsTypeValue))
                tableString = tableString.Replace("Template_TYPE", _clsTypeValue);
            else
                tableString = tableString.Replace("Template_TYPE", _clstype);

            _notifierTable.TableCode = tableString;
        }
        #endregion
    }
}
