/*
 * Models one Applet table of a resource module, keeping its Lua text in a LuaTable next to fields
 * mirrored from it. FromCodeToObject reads the text into the fields. Most setters change a field
 * and then call ModifyAppletTable, which rewrites, removes or appends the matching line so the
 * text follows the object. The default constructor builds the text from a template instead. Dirty
 * state combines a local flag with the notifiers, and some setters raise PropertyChanged.
 */
#region Namespace definitions
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using CSCommon;
#endregion

namespace ResourceCore
{
    public class Applet : INotifyPropertyChanged
    {
        //fields
        private string _appletTableString = "Applet { \r\n    appletid       =  AEECLSID_Template,\r\n    resbaseid      =  Template_BaseID,\r\n    applethostid   =  0,\r\n    type           =  Template_Type,\r\n}\r\n"; 
        private static string[] _mandatoryFields = new string[]{"appletid", "resbaseid"};
        /// <summary>
        /// type appears here, but FromCodeToObject never reads a type line; it takes the type from
        /// flags.
        /// </summary>
        private static string[] _optionalFields = new string[] { "applethostid", "type", "flags", "privs", "newfunc" };
        private string _appletName = String.Empty;
        private string _classIdName = String.Empty;
        private string _classIdValue = String.Empty;
        private string _appletType = "Unknown";
        private string _hostId ="0";
        private string _newFunc = String.Empty;
        private string _newFuncFile = String.Empty;
        private string _bidPath = String.Empty;
        /// <summary>
        /// A new table gets this base id, so resbaseid starts at 20.
        /// </summary>
        private int _baseId = 20;
        /// <summary>
        /// The numeric type as text. GetAppletTypeString replaces it with the value of the one flag
        /// it matched, or with "0".
        /// </summary>
        private string _type = "0";
        private string _flags = String.Empty;
        private string _menuString = String.Empty;        
        private string _privileges = String.Empty;
        private string _appletIcon;
        private string _appletImage;
        private string _appletThumb;
        private string _appletXLargeImage;
        private bool _isIconHex;
        private bool _isImageHex;
        private bool _isThumbHex;
        private bool _isXLargeImageHex;
        private LuaTable _appletTable;
        private bool _isDirty;
        private List<Notifier> _notifier = new List<Notifier>();
        private List<Display> _displays = new List<Display>();
        /// <summary>
        /// Supplies LocalDeclarations for resolving a symbolic resbaseid. It is null when the
        /// default constructor is used.
        /// </summary>
        private ModuleCIF _module;

        //constructors
        public Applet()
        {
            // With every field at its default, the new text has appletid = AEECLSID_Template,
            // resbaseid = 20, applethostid = 0 and type = 0.
            CreateApplet();
        }

        /// <summary>
        /// The table is parsed at once; fields whose keys are absent from its text keep their
        /// defaults.
        /// </summary>
        public Applet(LuaTable table, ModuleCIF module)
        {
            _appletTable = table;
            _module = module;
            FromCodeToObject(table.TableCode);
        }

        //events
        public event PropertyChangedEventHandler PropertyChanged;

        public static string[] MandatoryFields { get { return _mandatoryFields; } }

        public static string[] OptionalFields { get { return _optionalFields; } }

        public List<Notifier> Notifiers { get { return _notifier; } }

        public List<Display> Displays { get { return _displays; } }

        //IsDirty is not translated to lua code, it's set to false when created fresh 
        // get will do recursive search in other class objects
        public bool IsDirty
        {
            // True if any notifier is dirty, otherwise the local flag. Displays are not consulted.
            get
            {
                foreach (Notifier not in _notifier)
                {
                    if (not.IsDirty)
                    {
                        return true;
                    }
                }

                return _isDirty;
            }
            // Setting false also clears every notifier; setting true marks only this applet.
            set
            {
                _isDirty = value;
                if (!_isDirty)
                {
                    foreach (Notifier not in _notifier)
                    {
                        not.IsDirty = value;
                    }
                }
            }
        }

        public string Name
        {
                get { return _appletName; }
                set 
                { 
                    _appletName = value;
                    OnPropertyChanged(this, "Name");
                }
        }
        public UInt16 ResourceType
        {
            get { return (UInt16)ResType.Applet; }
        }

        // name in Lua code after 'appletid = '
        public string ClassIdName
        {
            get { return _classIdName; }
            // Rewrites the appletid value in the text but neither marks the applet dirty nor
            // raises PropertyChanged.
            set 
            {
                _classIdName = value;
                ModifyAppletTable("appletid", value);
            }
        }

        public string ClassIdValue
        {
            get { return _classIdValue; }
            // Only raises PropertyChanged; the text is not changed.
            set 
            {
                _classIdValue = value;
                OnPropertyChanged(this, "ClassIdValue");
            }
        }

        public string AppletType
            {
                get { return _appletType; }
                set 
                { 
                    _appletType = value;
                    OnPropertyChanged(this, "AppletType");
                }
            }
        
        public string MenuString
        {
            get { return _menuString; }
            set 
            {
                _menuString = value;
            }
        }

        public string Type
        {
            get { return _type; }
            // Moves the type bits within the flags. The old type's value is XORed out of the
            // current flags, unless the old type is empty or "Unknown". The new type's value is
            // then ORed in, and the result goes through the Flags setter, which rewrites the flags
            // line. For example, flags of 5 and an old type of 4 leave 1 after the XOR, and a new
            // type of 2 gives 3, stored as "3". No type line is written.
            set 
            {
                int includedFlags = 0;
                int oldFlags = StringUtilities.GetValueFromString(_flags);
                if (!String.IsNullOrEmpty(_type) && (!_type.Equals("Unknown", StringComparison.OrdinalIgnoreCase)))
                {
                    includedFlags = StringUtilities.GetValueFromString(_type);
                    oldFlags = oldFlags ^ includedFlags;
                }
                _type = value;
                includedFlags = StringUtilities.GetValueFromString(_type);
                oldFlags = oldFlags | includedFlags;
                Flags = oldFlags.ToString();
            }
        }

        public string HostId
        {
            get { return _hostId; }
            // The applet is marked dirty only on a real change, but the applethostid line is
            // rewritten every time. An empty value removes the line.
            set 
            {
                if (!String.Equals(_hostId, value))
                {
                    _isDirty = true;
                }
                _hostId = value;
                ModifyAppletTable("applethostid", value);
            }
        }
        
        public string NewFunc
        {
            get { return _newFunc; }
            set 
            {
                if (!String.Equals(_newFunc, value))
                {
                    _isDirty = true;
                }
                _newFunc = value;
                OnPropertyChanged(this, "NewFunc");
                ModifyAppletTable("newfunc", value);
            }
        }

        public string NewFuncFile
        {
            get { return _newFuncFile; }
            set 
            {
                _newFuncFile = value;
            }
        }

        public string BidPath
        {
            get { return _bidPath; }
            set 
            {
                _bidPath = value;
            }
        }

        public string Flags
        {
            get { return _flags; }
            set 
            {
                // The field, the dirty flag and the text change only if the new text differs and
                // its numeric value differs too. A different spelling of the same number is
                // ignored.
                if (!String.Equals(_flags, value))
                {
                    int oldFlags = StringUtilities.GetValueFromString(_flags);
                    int newFlags = StringUtilities.GetValueFromString(value);
                    if (oldFlags != newFlags)
                    {
                        _isDirty = true;
                        _flags = value;
                        ModifyAppletTable("flags", value);
                    }
                }
            }
        }

        public string Privileges
        {
            get { return _privileges; }
            set 
            {
                if (!String.Equals(_privileges, value))
                {
                    _isDirty = true;
                }
                // The field is assigned before ModifyAppletTable runs, because a privs entry
                // missing from the text is appended from this field rather than from the value
                // argument.
                _privileges = value;
                ModifyAppletTable("privs", value);
            }
        }

        public int BaseId
        {
            get { return _baseId; }
            set 
            {
                // The base id is written back in decimal, so a symbolic resbaseid in the text
                // gives way to a number.
                _baseId = value;
                ModifyAppletTable("resbaseid", value.ToString());
            }
        }

        public LuaTable ResourceTable
        {
            get { return _appletTable; }
            // Parses the new text without clearing the fields first, so a key missing from it
            // leaves the earlier value in place.
            set 
            {
                _appletTable = value;
                FromCodeToObject(_appletTable.TableCode);
            }
        }

        public string AppletIcon
        {
            get { return _appletIcon; }
            set { _appletIcon = value; }
        }

        public bool IsIconHex
        {
            get { return _isIconHex; }
            set { _isIconHex = value; }
        }

        public string AppletImage
        {
            get { return _appletImage; }
            set { _appletImage = value; }
        }

        public bool IsImageHex
        {
            get { return _isImageHex; }
            set { _isImageHex = value; }
        }

        public string AppletThumb
        {
            get { return _appletThumb; }
            set { _appletThumb = value; }
        }

        public bool IsThumbHex
        {
            get { return _isThumbHex; }
            set { _isThumbHex = value; }
        }

        public string AppletXLargeImage
        {
            get { return _appletXLargeImage; }
            set { _appletXLargeImage = value; }
        }

        public bool IsXLargeImageHex
        {
            get { return _isXLargeImageHex; }
            set { _isXLargeImageHex = value; }
        }

        //methods

        /// <summary>
        /// If value is null or suchlike, field with such identifier will be deleted,
        /// otherwise it will be modified
        /// </summary>
        public bool ModifyAppletTable(string field, string value)
        {
            // Returns false only when there is no table; otherwise it returns true, whether or not
            // anything changed.
            if (_appletTable == null)
            {
                return false;
            }
            
            // The text is split on '\n' and rebuilt line by line, so each '\r' stays at the end of
            // its line. Blank lines and a deleted field's line are not written back. The empty
            // piece after the final newline is skipped too, so the text does not gain a newline on
            // each call.
            string[] lines = _appletTable.TableCode.Split('\n');
            _appletTable.TableCode = String.Empty;
            bool isFound = false;
            for (int i = 0, count = lines.Length; i < count; i++)
            {
                string line = lines[i];
                string newLine = line;
                if (line.Trim().Length > 1 && !line.Trim().StartsWith("--"))
                {

                    string[] attributes = line.Split('=');
                    // The key, the text before the first '=', is matched without case.
                    if (attributes[0].Trim().Equals(field, StringComparison.OrdinalIgnoreCase))
                    {
                        int startPosition = 0;
                        int endPosition = 0;
                        int length = 0;
                        // For these scalar keys the value runs from just after '=' to the next
                        // comma, or to the trimmed line end. In "    resbaseid      =  20," that
                        // is "  20", spaces included, which trims to 20 for the empty check below.
                        if (field.Equals("appletid") ||
                            field.Equals("resbaseid") ||
                            field.Equals("applethostid")||
                            field.Equals("newfunc") ||
                            field.Equals("flags"))
                        {
                            startPosition = line.IndexOf('=') + 1;
                            endPosition = line.IndexOf(',',startPosition);
                            // The table's last entry may have no comma; its value runs to the
                            // line end.
                            if (-1 == endPosition)
                            {
                                endPosition = line.TrimEnd().Length;
                            }
                            length = endPosition - startPosition;
                        }
                        // A privs value sits between braces. If the closing brace is on a later
                        // line, the following lines are joined onto this one, each trimmed, up to
                        // the line holding '}', which is added untrimmed. i moves past them, so
                        // the whole block is replaced by one rewritten line.
                        if (field.Equals("privs"))
                        {
                            startPosition = line.IndexOf('{')+1;
                            endPosition = line.IndexOf('}', startPosition);
                            if (-1 == endPosition)
                            {
                                string stringChar = String.Empty;
                                while (!(stringChar = lines[++i]).Contains("}"))
                                {
                                    line += stringChar.Trim();
                                }
                                line += lines[i];
                            }
                            startPosition = line.IndexOf('{')+1;
                            endPosition = line.IndexOf('}', startPosition);
                            length = endPosition - startPosition;
                        }
                        string oldValue = line.Substring(startPosition, length).Trim();
                        // An empty value deletes the line. If the old value is empty, the new one
                        // is inserted right after the '=' or '{'. Otherwise the old range is
                        // handed to ReplaceStringByIndex.
                        if (String.IsNullOrEmpty(value))
                        {
                            newLine = String.Empty;
                            isFound = true;
                        }
                        else if (!String.IsNullOrEmpty(oldValue))
                        {  
                            newLine = StringUtilities.ReplaceStringByIndex(line, value, startPosition, length);
                            isFound = true;
                        }
                        else
                        {
                            newLine = line.Insert(startPosition, value);
                            isFound = true;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(newLine))
                {
                    _appletTable.TableCode += newLine;
                    _appletTable.TableCode += '\n';
                }
            }
            // A field not present is appended before the last "}", unless the value is empty. A
            // comma is first added after the previous entry so the Lua table stays well formed.
            if(!isFound && !String.IsNullOrEmpty(value))
            {
                int index = _appletTable.TableCode.LastIndexOf('}');
                string searchChars = _appletTable.TableCode.Substring(0, index).TrimEnd();
                if (!searchChars.EndsWith(","))
                {
                    _appletTable.TableCode = _appletTable.TableCode.Replace(searchChars, searchChars + ",");
                    // The brace position is looked up again because the inserted comma shifts it
                    // by one.
                    index = _appletTable.TableCode.LastIndexOf('}');
                }
                // A new privs entry gets braces and takes its text from _privileges, not from
                // value.
                if (field.Equals("privs"))
                {
                    string addString = "privs = {" + _privileges + "},\r\n";
                    _appletTable.TableCode = _appletTable.TableCode.Insert(index, addString);
                }
                else
                {
                    string addString = field + " = " + value + ",\r\n";
                    _appletTable.TableCode = _appletTable.TableCode.Insert(index, addString);
                }
            }
            return true;
        }

        public override string ToString()
        {
            // Without a table, the default object text is returned.
            if (_appletTable == null)
            {
                return base.ToString();
            }
            else
            {
                return _appletTable.TableCode;
            }
        }

        protected virtual void OnPropertyChanged(object sender, string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(name));
            }
        }

        //private methods

        private void CreateApplet()
        {
            // Sets Type to Applet and fills the template in _appletTableString. appletid is
            // replaced only when a class id name is already set, so a new applet keeps the
            // placeholder.
            _appletTable = new LuaTable();
            _appletTable.Type = "Applet";
            string code = _appletTableString;
            if (!String.IsNullOrEmpty(_classIdName))
            {
                code = code.Replace("AEECLSID_Template", _classIdName);
            }
            code = code.Replace("Template_BaseID", _baseId.ToString());
            code = code.Replace("Template_Type", _type);
            _appletTable.TableCode = code;
            // Privs, flags and newfunc are added only when set, each inserted before the final '}'
            // in that order, and the brace position is found again before each insertion. The
            // template's last entry already ends in a comma.
            int index = _appletTable.TableCode.LastIndexOf('}');
            if (!String.IsNullOrEmpty(_privileges))
            {
                string addString = "privs = {" + _privileges + "},\r\n";
                _appletTable.TableCode = _appletTable.TableCode.Insert(index, addString);
            }
            if (!String.IsNullOrEmpty(_flags))
            {
                index = _appletTable.TableCode.LastIndexOf('}');
                string addString = "flags = " + _flags + ",\r\n";
                _appletTable.TableCode = _appletTable.TableCode.Insert(index, addString);
            }
            if (!String.IsNullOrEmpty(_newFunc))
            {
                index = _appletTable.TableCode.LastIndexOf('}');
                string addString = "newfunc = " + _newFunc + ",\r\n";
                _appletTable.TableCode = _appletTable.TableCode.Insert(index, addString);
            }
        }   
        
        /// <summary>
        /// Reads lines with exactly one '=', skipping blank lines and "--" comments. Keys are
        /// matched with Contains on the text before '=', and values are cut at their last comma.
        /// Returns true only if an appletid line was seen.
        /// </summary>
        private bool FromCodeToObject(string code)
        {
            bool isFound = false;
            string[] lines = code.Split('\n');
            for (int i = 0, count = lines.Length; i < count; i++)
            {
                string line = lines[i];
                if (line.Trim().Length > 1 && !line.Trim().StartsWith("--"))
                {
                    string[] attributes = line.Split('=');

                    if (2 == attributes.Length)
                    {
                        int indexComma = attributes[1].LastIndexOf(',');
                        if (attributes[0].Contains("appletid"))
                        {
                            string value = String.Empty;
                            if (indexComma > -1)
                            {
                                value = attributes[1].Remove(indexComma).Trim();
                            }
                            else
                            {
                                value = attributes[1].Trim();
                            }
                            // 0x followed only by hex digits, in any case, such as 0x1A2B, is
                            // taken as a numeric class id. Anything else, such as
                            // AEECLSID_Template, is taken as a symbolic name. Only the matching
                            // field is set; the other keeps its earlier value.
                            if ((value.Length > 2) && value.StartsWith("0X", StringComparison.OrdinalIgnoreCase) && StringUtilities.IsAllHexDigits(value.Substring(2)))
                            {
                                _classIdValue = value;
                            }
                            else
                            {
                                _classIdName = value;
                            }
                            isFound = true;
                        }
                        if (attributes[0].Contains("resbaseid"))
                        {
                            string value = attributes[1];
                            if (indexComma > -1)
                            {
                                value = attributes[1].Remove(indexComma);
                            }
                            // The text with its comma removed but not trimmed goes to
                            // GetResBaseID.
                            _baseId = GetResBaseID(value);
                        }
                        if (attributes[0].Contains("applethostid"))
                        {
                            _hostId = attributes[1];
                            if (indexComma > -1)
                            {
                                _hostId = attributes[1].Remove(indexComma);
                            }
                            _hostId = _hostId.Trim();
                        }
                        if (attributes[0].Contains("newfunc"))
                        {
                            _newFunc = attributes[1];
                            if (indexComma > -1)
                            {
                                _newFunc = attributes[1].Remove(indexComma);
                            }
                            _newFunc = _newFunc.Trim();
                        }
                        if (attributes[0].Contains("flags"))
                        {
                            _flags = attributes[1];
                            if (indexComma > -1)
                            {
                                _flags = attributes[1].Remove(indexComma);
                                if (!String.IsNullOrEmpty(_flags))
                                {
                                    _flags = _flags.Trim();
                                }
                            }
                            // The applet type comes from the flags here rather than from a type
                            // line, and this call also resets _type.
                            int type = StringUtilities.GetValueFromString(_flags);
                            _appletType = GetAppletTypeString(type);
                        }
                        // The first '{' is dropped and everything from the first '}' on is cut, so
                        // "{a, b}," and a block spread over several lines both leave "a, b" or its
                        // joined form.
                        if (attributes[0].Contains("privs")) 
                            {
                                _privileges = attributes[1].Trim();
                                int index = _privileges.IndexOf('}');
                                if (-1 == index)
                                {
                                    string stringChar = String.Empty;
                                    // A multi-line privs block is joined up to and including
                                    // the line holding "}". Input with no closing brace runs past
                                    // the end of the array.
                                    while (!(stringChar = lines[++i]).Contains("}"))
                                    {
                                        _privileges += stringChar.Trim();
                                    }
                                    _privileges += stringChar.Trim();
                                }
                                int indexBracket = _privileges.IndexOf('{');
                                if(indexBracket > -1)
                                {
                                    _privileges = _privileges.Remove(indexBracket,1);
                                }
                                index = _privileges.IndexOf('}');
                                if(index > -1)
                                {
                                    _privileges = _privileges.Remove(index);
                                }
                                _privileges = _privileges.Trim();
                            }
                    }
                }
            }
            return isFound;
        }

        /// <summary>
        /// Looks the trimmed id up in the module's local declarations by exact match, so resbaseid
        /// = MY_BASE converts the text declared for MY_BASE. With no module or no match, the id
        /// text itself is converted.
        /// </summary>
        private int GetResBaseID(string id)
        {
            if ((_module != null) && (_module.LocalDeclarations != null))
            {
                foreach (string key in _module.LocalDeclarations.Keys)
                {
                    if (id.Trim().Equals(key))
                    {
                        return StringUtilities.GetValueFromString(_module.LocalDeclarations[key]);
                    } 
                }
            }
             return StringUtilities.GetValueFromString(id);
            
        }

        /// <summary>
        /// Checks Game, Utility, PIM, Web and Hidden in that order and returns the label of the
        /// first flag whose bits are all set, so an applet with both game and hidden bits shows as
        /// Game. As a side effect _type is set to that one flag's value, or "0" when none match.
        /// This skips the Type setter, so the flags are not rewritten.
        /// </summary>
        private string GetAppletTypeString(int type)
        {
            if ((type & (int)AppFlags.GameFlag) == (int)AppFlags.GameFlag)
            {
                _type = ((ushort)(AppFlags.GameFlag)).ToString();
                return "Game";
            }
            else if ((type & (int)AppFlags.UtilityFlag) == (int)AppFlags.UtilityFlag)
            {
                _type = ((ushort)(AppFlags.UtilityFlag)).ToString();
                return "Tools";
            }
            else if ((type & (int)AppFlags.PIMFlag) == (int)AppFlags.PIMFlag)
            {
                _type = ((ushort)(AppFlags.PIMFlag)).ToString();
                return "PIM";
            }
            else if ((type & (int)AppFlags.WebFlag) == (int)AppFlags.WebFlag)
            {
                _type = ((ushort)(AppFlags.WebFlag)).ToString();
                return "Web Applet";
            }
            else if ((type & (int)AppFlags.HiddenFlag) == (int)AppFlags.HiddenFlag)
            {
                _type = ((ushort)(AppFlags.HiddenFlag)).ToString();
                return "Hidden";
            }
            _type = "0";
            return "Unknown";
        }
    }
}
