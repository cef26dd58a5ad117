using System;
using System.ComponentModel;
using System.Collections.Generic;
using CSCommon;

namespace ResourceCore
{
    /// <summary>
    /// System resource information.
    /// </summary>
    public class SysRsc : INotifyPropertyChanged
    {
        private LuaTable _sysRscTable = null;
        /// <summary>
        /// Each field's value sits between the "=" and the trailing comma on its own line.
        /// ModifySysResTableString and FromCodeToObject rely on that layout to find and rewrite
        /// values.
        /// </summary>
        private string _sysRscString = "SysRsc { \r\n    type = type_Template, \r\n    id   = id_template, \r\n    data = data_template, \r\n}\r\n";
        private bool _isDirty = false;

        private string _id = String.Empty;
        private string _data = String.Empty;
        private string _type = String.Empty;

        public SysRsc(string id, string type, string data)
        {
            this._id = id;
            this._type = type;
            this._data = data;

            // The fields are assigned before CreateLuaTable because it substitutes them into the
            // template text.
            CreateLuaTable();
        }

        public SysRsc(LuaTable luaTable)
        {
            this._sysRscTable = luaTable;
            // Fields are parsed from the table text, so a table missing a field leaves that field
            // as an empty string.
            FromCodeToObject(luaTable.TableCode);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This data member contains the field names for mandatory resource
        /// fields. This can be referenced by e.g. the Configurator tool for
        /// verification to make sure no mandatory fields are missing.
        /// </summary>
        public static string[] MandatoryFields
        {
            get
            {
                // The array itself is returned, so a caller that writes into it changes the list
                // for every user.
                return _mandatoryFields;
            }
        }
        private static string[] _mandatoryFields = 
            {
                "type",
                "id",
                "data"
            };

        /// <summary>
        /// This data member contains the field names for optional resource
        /// fields. This can be referenced by e.g. the Configurator tool for
        /// verification.
        /// </summary>
        public static string[] OptionalFields
        {
            get
            {
                // There are no optional fields, so callers get null rather than an empty array.
                string[] fields = null;

                return fields;
            }
        }

        /// <summary>
        /// Check if the resource has been modified.
        /// </summary>
        /// <seealso cref="AppResource.Save" />
        public bool IsDirty
        {
            get
            {
                return this._isDirty;
            }

            set
            {
                this._isDirty = value;
            }
        }

        /// <summary>
        /// Get or set the resource information as Lua tables.
        /// </summary>
        public LuaTable ResourceTable
        {
            get
            {
                return _sysRscTable;
            }

            set
            {
                _sysRscTable = value;
                // Assigning a new table re-parses every field from its text but does not set
                // IsDirty or raise PropertyChanged.
                FromCodeToObject(_sysRscTable.TableCode);
            }
        }

        /// <summary>
        /// Get or set the resource's 'id'.  See <see "FieldsOnline.html#OMP_FIELD_ID"> id fields </see>
        /// for valid naming conventions.
        /// </summary>
        public string ID
        {
            get
            {
                // A value written with quotes in the Lua text, such as "\"Foo\"", is returned
                // without them as "Foo". The stored value keeps its quotes.
                if (this._id.IndexOf('"') == 0)
                {
                    return this._id.Substring(1, this._id.Length - 2);
                }
                return this._id;
            }
            set
            {
                // IsDirty is only ever set to true here, never cleared. Setting the same value
                // rewrites the text and still raises PropertyChanged.
                if (!String.Equals(this._id, value))
                {
                    this._isDirty = true;
                }

                this._id = value;
                // The table text is rewritten even when the value is unchanged, so the text always
                // mirrors the last value assigned.
                ModifySysResTableString("id", value);
                this.OnPropertyChanged(this, "ID");
            }
        }

        /// <summary>
        /// Get the resource's 'type'.  Type is dependent on the class
        /// implementing this property. i.e. AppResource will always be a
        /// RESOURCE_TYPE_APP.
        /// </summary>
        public int ResourceType
        {
            get
            {
                // This is always 0x0A, whatever the Type string holds.
                return XmlConstants.SysResourceType;
            }
        }

        /// <summary>
        /// Get or set the resource's 'type'. Type used as source code
        /// declaration.
        /// </summary>
        public string Type
        {
            get
            {
                return this._type;
            }

            set
            {
                if (!String.Equals(this._type, value))
                {
                    this._isDirty = true;
                }

                this._type = value;
                ModifySysResTableString("type", value);
                this.OnPropertyChanged(this, "Type");
            }
        }

        /// <summary>
        /// Get the resource's 'data'.  Data should follow the naming convention as
        /// used in id. See <see "FieldsOnline.html#OMP_FIELD_ID"> id fields </see>
        /// for valid naming conventions.
        /// </summary>
        public string Data
        {
            get
            {
                return this._data;
            }

            set
            {
                if (!String.Equals(this._data, value))
                {
                    this._isDirty = true;
                }

                this._data = value;
                ModifySysResTableString("data", value);
                this.OnPropertyChanged(this, "Data");
            }
        }

        protected virtual void OnPropertyChanged(Object sender, String name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(name));
            }
        }
        
        private void CreateLuaTable()
        {
            _sysRscTable = new LuaTable();
            _sysRscTable.Type = "SysRsc";
            
            // Each placeholder is replaced by plain text substitution. A value that itself
            // contains a later placeholder, such as "id_template", would be replaced again by the
            // next step.
            string strSysResTableString = _sysRscString.Replace("type_Template", _type);
            strSysResTableString = strSysResTableString.Replace("id_template", _id);
            strSysResTableString = strSysResTableString.Replace("data_template", _data);
            _sysRscTable.TableCode = strSysResTableString;
        }
        /// <summary>
        /// change the lua table content field value.
        /// </summary>
        /// <param name="field">signed field name </param>
        /// <param name="value">signed field new value</param>
        /// <returns></returns>
        private bool ModifySysResTableString(string field, string value)
        {
            // A table is missing only when ResourceTable has been set to null; in that case
            // nothing is rewritten and false is returned.
            if(this._sysRscTable == null)
            {
                return false;
            }

            // The text is split on '\n' only, so a '\r' stays at the end of each line and is
            // written back unchanged.
            string[] lines = this._sysRscTable.TableCode.Split('\n');
            this._sysRscTable.TableCode = String.Empty;
            foreach (string line in lines)
            {
                string temp_line = line;
                // Blank lines, one-character lines such as "}", and Lua "--" comments are copied
                // through untouched.
                if ((line.Trim().Length > 1) && !(line.Trim().StartsWith("--")))
                {

                    string[] keyValue = line.Split('=');
                    // The key must equal the field name exactly once trimmed. Every matching line
                    // is rewritten, not just the first.
                    if (keyValue[0].Trim().Equals(field))
                    {
                        int valueStartPosition = -1;
                        int valueStopPosition = -1;
                        int valueLength = -1;
                        //get value start position;

                        valueStartPosition = line.IndexOf('=') + 1;
                        // The value runs up to the first comma after "=". For example, "    id   =
                        // id_x, " gives a start of 10 and a length of 5, so the replaced span is "
                        // id_x", including the leading space.
                        valueStopPosition = line.IndexOf(',', valueStartPosition);
                        string strTemp = string.Empty;
                        if (valueStopPosition != -1)
                        {
                            valueLength = valueStopPosition - valueStartPosition;
                            strTemp = line.Substring(valueStartPosition, valueLength).Trim();
                            
                        }
                        else
                        {
                            // With no comma the value, with its leading spaces, runs to the end
                            // of the line. The trailing '\r' is not counted in the replaced length.
                            strTemp = line.Substring(valueStartPosition).Trim();
                            strTemp = strTemp.Trim('\r');
                            valueLength = line.Substring(valueStartPosition).TrimEnd().Length;

                        }
                        if (!string.IsNullOrEmpty(strTemp))
                        {
                            temp_line = StringUtilities.ReplaceStringByIndex(line, value, valueStartPosition, valueLength);
                        }
                        else
                        {
                            // An empty value has nothing to replace, so the new value is inserted
                            // straight after "=".
                            temp_line = line.Insert(valueStartPosition, value);
                        }						
                    }
                }
                this._sysRscTable.TableCode += temp_line;
                // A '\n' is appended after every line, including the last; the one after the last
                // is dropped below, so a rewrite keeps the text's line count.
                this._sysRscTable.TableCode += "\n";
            }
            this._sysRscTable.TableCode = this._sysRscTable.TableCode.Remove(this._sysRscTable.TableCode.Length - 1);
            return true;
        }
        /// <summary>
        /// Returns true only when all three fields were found. Callers of the constructor and the
        /// setter ignore this result.
        /// </summary>
        private bool FromCodeToObject(string code)
        {
            string[] lines = code.Split('\n');
            bool id_resolved = false;
            bool type_resolved = false;
            bool data_resolved = false;

            // The fields are cleared first so that the "first match wins" checks below start from
            // empty values.
            this._id = string.Empty;
            this._type = string.Empty;
            this._data = string.Empty;

            for (int i = 0; i < lines.Length; i++)
            {
                if ((lines[i].Trim().Length > 1) && !(lines[i].Trim().StartsWith("--")))
                {
                    string[] keyValue = lines[i].Split('=');
                    // Lines with no "=" or with more than one "=" are skipped, so a value
                    // containing "=" is never read.
                    if (keyValue.Length != 2)
                    {
                        continue;

                    }
                    // The last comma on the line ends the value, unlike ModifySysResTableString,
                    // which stops at the first comma.
                    int endIndex = keyValue[1].LastIndexOf(',');
                    // This is a substring match on the key, so a key such as "validity" would also
                    // match "id". Only the first non-empty match is kept.
                    if (keyValue[0].Contains("id") && String.IsNullOrEmpty(this._id))
                    {
                        if (endIndex > -1)
                        {
                            // Any quotes are kept here; the ID getter is what removes them.
                            this._id = keyValue[1].Remove(endIndex).Trim();
                        }
                        else
                        {
                            this._id = keyValue[1].Trim();
                        }
                        id_resolved = true;
                    }
                    if (keyValue[0].Contains("type") && String.IsNullOrEmpty(this._type))
                    {
                        if (endIndex > -1)
                        {
                            this._type = keyValue[1].Remove(endIndex).Trim();
                        }
                        else
                        {
                            this._type = keyValue[1].Trim();
                        }
                        type_resolved = true;
                    }
                    if (keyValue[0].Contains("data") && String.IsNullOrEmpty(this._data))
                    {
                        if (endIndex > -1)
                        {
                            this._data = keyValue[1].Remove(endIndex).Trim();
                        }
                        else
                        {
                            this._data = keyValue[1].Trim();
                        }
                        data_resolved = true;
                    }

                }
             }
            if (id_resolved && type_resolved && data_resolved)
            {
                return true;
            }
            return false;
        }

        public bool IsLicenseResource()
        {
            // This compares the raw Type text exactly, so a quoted or differently cased value does
            // not match.
            return Type == "AEEUID_LicenseSystem";
        }
    }

    /// <summary>
    /// This class defines a set of constants used to identify tags, elements,
    /// and attributes in resource XML files.
    /// </summary>
    public class XmlConstants
    {
        // Tags in the XML
        public const string TagAclEntry = "aclentry";
        public const string TagAcls = "acls";
        public const string TagAnnunciators = "annunciators";
        public const string TagApplet = "applet";
        public const string TagAppletId = "baseid";
        public const string TagApplethost = "applethost";
        public const string TagApplets = "applets";
        public const string TagBase = "base";
        public const string TagBinaries = "binaries";
        public const string TagBinary = "binary";
        public const string TagBrewMif = "brewmif";
        public const string TagClass = "class";    
        public const string TagClsid = "clsid";
        public const string TagColorDepth = "colordepth";
        public const string TagComment = "comment";
        public const string TagData = "data";
        public const string TagFile = "file";
        public const string TagHex = "hex"; 
        public const string TagText = "text";
        public const string TagDisplay = "display";
        public const string TagEfs = "efs";
        public const string TagEncoding = "encoding";
        public const string TagEnvironment = "environment";
        public const string TagExact = "exact";
        public const string TagExported = "exported";
        public const string TagFiles = "files";
        public const string TagFlags = "flags";
        public const string TagGroups = "groups";
        public const string TagHandler = "handler";
        public const string TagHeight = "height";
        public const string TagID = "id";
        public const string TagImported = "imported";
        public const string TagLevel = "level";
        public const string TagMask = "mask";
        public const string TagMimeType = "mimetype";
        public const string TagMimeTypes = "mimetypes";
        public const string TagModule = "module";
        public const string TagName = "name"; 
        public const string TagNotifications = "notifications";
        public const string TagNotifier = "notifier";
        public const string TagObject = "object";
        public const string TagObjects = "objects";
        public const string TagPath = "path";
        public const string TagPrivilege = "privilege";
        public const string TagPrivileges = "privileges";        
        public const string TagResource = "resource"; 
        public const string TagResources = "resources";
        public const string TagRights = "rights";
        public const string TagSetting = "setting";
        public const string TagSource = "source";        
        public const string TagSpace = "space";
        public const string TagString = "string";
        public const string TagStrings = "strings";
        public const string TagSubtree = "subtree";
        public const string TagType = "type";
        public const string TagValue = "value";
        public const string TagWidth = "width";

        // encoding enum tag value strings
        public const string TagEncodingUnicode = "Unicode";
        public const string TagEncodingIsoLatin = "ISOLATIN1";
        public const string TagEncodingUtf8 = "UTF-8";
        public const string TagEncodingKSC5601 = "KSC5601";
        public const string TagEncodingSJIS = "S-JIS";
        public const string TagEncodingGB2312 = "GB2312";
        public const string TagEncodingCP949 = "CP949";

        // encoding enum value strings
        public const string TagEncodingUnicodeVal = "0xff";
        public const string TagEncodingIsoLatinVal = "0x03";
        public const string TagEncodingUtf8Val = "0x02";
        public const string TagEncodingKSC5601Val = "0xfe";
        public const string TagEncodingSJISVal = "0xfd";
        public const string TagEncodingGB2312Val = "0xfc";
        public const string TagEncodingCP949Val = "0xfa";

        // encoding function strings
        public const string TagEncodingFuncUnicode = "UTF16_EncString";
        public const string TagEncodingFuncIsoLatin = "ISOLATIN1_EncString";
        public const string TagEncodingFuncUtf8 = "UTF8_EncString";
        public const string TagEncodingFuncKSC5601 = "EUC_KR_EncString";
        public const string TagEncodingFuncSJIS = "SJIS_EncString";
        public const string TagEncodingFuncGB2312 = "EUC_CN_EncString";

        // Resource "type" values in the XML
        public const UInt16 StringType = 0x0001;
        public const UInt16 ObjectType = 0x0006;
        public const UInt16 BinaryType = 0x5000;
        public const UInt16 ModuleType = 0x5001;
        public const UInt16 AppletType = 0x5002;
        public const UInt16 ResourceType = 0xFFFF;
        public const UInt16 ModuleCIFType = 0x0010;
        public const UInt16 SysResourceType = 0x0A;

        // Icon Flags values
        public const UInt16 AEE_AFLAG_HIDDEN      = 0x0001;  // The icon does not appear in the Shell main menu.
        public const UInt16 AEE_AFLAG_CFG         = 0x0002;  // The AEEApplet is a device configuration applet.
        public const UInt16 AEE_AFLAG_SYSTEM_CFG  = 0x0004;  // The AEEApplet is a system configuration applet.
        public const UInt16 AEE_AFLAG_TOOL        = 0x0008;  // The AEEApplet is a tool applet with a utility-type free-standing UI.
        public const UInt16 AEE_AFLAG_GAME        = 0x0010;  // The AEEApplet is a game applet.
        public const UInt16 AEE_AFLAG_PIM         = 0x0020;  // The AEEApplet is a personal information manager applet.
        public const UInt16 AEE_AFLAG_WEB         = 0x0040;  // The AEEApplet acts as a web client.
        public const UInt16 AEE_AFLAG_PHONE       = 0x0080;  // The AEEApplet enacts phone behavior.
        public const UInt16 AEE_AFLAG_SCREENSAVER = 0x0100;  // The AEEApplet is a screensaver.
        /// <summary>
        /// The flags are separate bits, so they can be combined with a bitwise OR into one UInt16
        /// mask.
        /// </summary>
        public const UInt16 AEE_AFLAG_RUNNING     = 0x0200;  // The AEEApplet is running. Do not set this flag in the resource file.
        public const UInt16 AEE_AFLAG_POPUP       = 0x1000;  // The AEEApplet is a popup applet.
        public const UInt16 AEE_AFLAG_STATIC      = 0x4000;  // The applet resources are statically linked. Do not set this flag in the resource file.
        public const UInt16 AEE_AFLAG_BADSHUTDOWN = 0x8000;  // The AEEApplet was shut down on the last device shutdown. Do not set this flag in the resource file.

        // notifier mask value
        public const UInt16 NMASK_OPENED         = 0x01;
        public const UInt16 NMASK_CLOSED         = 0x02;
        public const UInt16 NMASK_IDLE           = 0x04;
        public const UInt16 NMASK_ASLEEP         = 0x08;

        // notifier mask-flags value for SHELL/TAPI
        public const UInt16 NMASK_SHELL_INIT                 = 0x01;
        public const UInt16 NMASK_SHELL_START_STATUS         = 0x02;
        public const UInt16 NMASK_SHELL_APP_EXPIRED          = 0x04;
        public const UInt16 NMASK_SHELL_APP_LICENSE_CHANGED  = 0x08;
        public const UInt16 NMASK_SHELL_MOD_LIST_CHANGED     = 0x10;
        public const UInt16 NMASK_SHELL_SYS_ERROR            = 0x20;
        public const UInt16 NMASK_SHELL_KEY                  = 0x40;
        public const UInt16 NMASK_SHELL_APP_INIT_BEGIN       = 0x80;
        public const UInt16 NMASK_SHELL_APP_ENDED            = 0x100;
        public const UInt16 NMASK_SHELL_APP_SUSPENDED        = 0x200;
        public const UInt16 NMASK_SHELL_APP_RESUMED          = 0x400;
        
        public const UInt16 NMASK_TAPI_STATUS                = 0x01;
        public const UInt16 NMASK_TAPI_SMS_TEXT              = 0x02;
        public const UInt16 NMASK_TAPI_SMS_TS                = 0x04;
        public const UInt16 NMASK_TAPI_WAP_PUSH              = 0x10;

        // privileges values
        public const string AEEPRIVID_PLFile         = "0x0001";  // File and folder                
        public const string AEEPRIVID_PLNetwork      = "0x0002";  // Internet connection            
        public const string AEEPRIVID_PLTapi         = "0x0004";  // Telephony                      
        public const string AEEPRIVID_PLWeb          = "0x0008";  // Web browsing                   
        public const string AEEPRIVID_PLDownload     = "0x0020";  // Application installation  
        public const string AEEPRIVID_PLSharedWrite  = "0x0040";  // Shared data modification     
        public const string AEEPRIVID_PLPosLocation  = "0x0080";  // Positional data  
        public const string AEEPRIVID_PLRinger       = "0x0100";  // Ringer tune settings           
        public const string AEEPRIVID_PLAddrBook     = "0x0200";  // Personal data          
        public const string AEEPRIVID_PLSectorInfo   = "0x0400";  // Network cell and sector information 
        public const string AEEPRIVID_PLSystem       = "0xffff";  // System privileges             

        // Class id values
        public const int AEECLSID_CORE_VALUE = 0x01001000;
        public const int AEECLSID_NET_VALUE = 0x0100102E;
        public const int AEECLSID_SHELL_VALUE = 0x01001000;
        public const int AEECLSID_TAPI_VALUE = 0x01001007;

        public const string AEECLSID_NET = "AEECLSID_NET";
        public const string AEECLSID_SHELL = "AEECLSID_SHELL";
        public const string AEECLSID_TAPI = "AEECLSID_TAPI";        

        /// <summary>
        /// The key codes are consecutive from 0xE021, one per key.
        /// </summary>
        public const UInt16 SHELL_KEY_VALUE_AVK0              = 0xE021; // Q3 \\0
        public const UInt16 SHELL_KEY_VALUE_AVK1              = 0xE022; // Q3 \\1
        public const UInt16 SHELL_KEY_VALUE_AVK2              = 0xE023; // Q3 \\2
        public const UInt16 SHELL_KEY_VALUE_AVK3              = 0xE024; // Q3 \\3
        public const UInt16 SHELL_KEY_VALUE_AVK4              = 0xE025; // Q3 \\4
        public const UInt16 SHELL_KEY_VALUE_AVK5              = 0xE026; // Q3 \\5
        public const UInt16 SHELL_KEY_VALUE_AVK6              = 0xE027; // Q3 \\6
        public const UInt16 SHELL_KEY_VALUE_AVK7              = 0xE028; // Q3 \\7
        public const UInt16 SHELL_KEY_VALUE_AVK8              = 0xE029; // Q3 \\8
        public const UInt16 SHELL_KEY_VALUE_AVK9              = 0xE02A; // Q3 \\9
        public const UInt16 SHELL_KEY_VALUE_AVKSTAR           = 0xE02B; // Q3 \\*
        public const UInt16 SHELL_KEY_VALUE_AVKPOUND          = 0xE02C; // Q3 \\#
        public const UInt16 SHELL_KEY_VALUE_AVKPOWER          = 0xE02D; // Q3 \\Power
        public const UInt16 SHELL_KEY_VALUE_AVKEND            = 0xE02E; // Q3 \\End / Cancel
        public const UInt16 SHELL_KEY_VALUE_AVKSEND           = 0xE02F; // Q3 \\Send
        public const UInt16 SHELL_KEY_VALUE_AVKCLR            = 0xE030; // Q3 \\CLEAR
        public const UInt16 SHELL_KEY_VALUE_AVKUP             = 0xE031; // Q3 \\UP
        public const UInt16 SHELL_KEY_VALUE_AVKAVKDOWN        = 0xE032; // Q3 \\DOWN
        public const UInt16 SHELL_KEY_VALUE_AVKLEFT           = 0xE033; // Q3 \\LEFT
        public const UInt16 SHELL_KEY_VALUE_AVKRIGHT          = 0xE034; // Q3 \\RIGHT
        public const UInt16 SHELL_KEY_VALUE_AVKSELECT         = 0xE035; // Q3 \\SELECT
        public const UInt16 SHELL_KEY_VALUE_AVKSOFT1          = 0xE036; // Q3 \\Soft1 key
        public const UInt16 SHELL_KEY_VALUE_AVKSOFT2          = 0xE037; // Q3 \\Soft2 key
        public const UInt16 SHELL_KEY_VALUE_AVKSOFT3          = 0xE038; // Q3 \\Soft3 key
        public const UInt16 SHELL_KEY_VALUE_AVKSOFT4          = 0xE039; // Q3 \\Soft4 key
        public const UInt16 SHELL_KEY_VALUE_AVKFUNCTION1      = 0xE03A; // Q3 \\F1 key
        public const UInt16 SHELL_KEY_VALUE_AVKFUNCTION2      = 0xE03B; // Q3 \\F2 key
        public const UInt16 SHELL_KEY_VALUE_AVKFUNCTION3      = 0xE03C; // Q3 \\F3 key
        public const UInt16 SHELL_KEY_VALUE_AVKFUNCTION       = 0xE03D; // Q3 \\FUNCTION
        public const UInt16 SHELL_KEY_VALUE_AVKMENU           = 0xE03E; // Q3 \\MENU
        public const UInt16 SHELL_KEY_VALUE_AVKINFO           = 0xE03F; // Q3 \\INFO
        public const UInt16 SHELL_KEY_VALUE_AVKSHIFT          = 0xE040; // Q3 \\SHIFT
        public const UInt16 SHELL_KEY_VALUE_AVKMESSAGE        = 0xE041; // Q3 \\MSG
        public const UInt16 SHELL_KEY_VALUE_AVKMUTE           = 0xE042; // Q3 \\MUTE
        public const UInt16 SHELL_KEY_VALUE_AVKSTORE          = 0xE043; // Q3 \\Store
        public const UInt16 SHELL_KEY_VALUE_AVKRECALL         = 0xE044; // Q3 \\Recall
        public const UInt16 SHELL_KEY_VALUE_AVKPUNC1          = 0xE045; // Q3 \\P1
        public const UInt16 SHELL_KEY_VALUE_AVKPUNC2          = 0xE046; // Q3 \\P2
        public const UInt16 SHELL_KEY_VALUE_AVKVOLUMEUP       = 0xE047; // Q3 \\VOLUME_UP
        public const UInt16 SHELL_KEY_VALUE_AVKVOLUMEDOWN     = 0xE048; // Q3 \\VOLUME_DOWN
        public const UInt16 SHELL_KEY_VALUE_AVKWEBACESS       = 0xE049; // Q3 \\WEB
        public const UInt16 SHELL_KEY_VALUE_AVKVOICEMEMO      = 0xE04A; // Q3 \\VOICEMEMO
        public const UInt16 SHELL_KEY_VALUE_AVKSPEAKER        = 0xE04B; // Q3 \\SPEAKER
        public const UInt16 SHELL_KEY_VALUE_AVKTAP            = 0xE04C; // Q3 \\TAP
        public const UInt16 SHELL_KEY_VALUE_AVKPTT            = 0xE04D; // Q3 \\PTT
        public const UInt16 SHELL_KEY_VALUE_AVKLSHIFT         = 0xE04E; // Q5 \\LEFT_SHIFT
        public const UInt16 SHELL_KEY_VALUE_AVKRSHIFT         = 0xE04F; // Q5 \\RIGHT_SHIFT
        public const UInt16 SHELL_KEY_VALUE_AVKLCTRL          = 0xE050; // Q5 \\LEFT_CTRL
        public const UInt16 SHELL_KEY_VALUE_AVKRCTRL          = 0xE051; // Q5 \\RIGHT_CTRL
        public const UInt16 SHELL_KEY_VALUE_AVKLALT           = 0xE052; // Q5 \\LEFT_ALT
        public const UInt16 SHELL_KEY_VALUE_AVKRALT           = 0xE053; // Q5 \\RIGHT_ALT
        public const UInt16 SHELL_KEY_VALUE_AVKCAPLK          = 0xE054; // Q5 \\CAPSLOCK
        public const UInt16 SHELL_KEY_VALUE_AVKSCRLK          = 0xE055; // Q5 \\SCROLL_LOCK
        public const UInt16 SHELL_KEY_VALUE_AVKNUMLK          = 0xE056; // Q5 \\NUM_LOCK
        public const UInt16 SHELL_KEY_VALUE_AVKLNGHANGUL      = 0xE057; // Q5 \\LANGUAGE_HANGUL
        public const UInt16 SHELL_KEY_VALUE_AVKLNGJUNJA       = 0xE058; // Q5 \\LANGUAGE_JUNJA
        public const UInt16 SHELL_KEY_VALUE_AVKLNGFIN         = 0xE059; // Q5 \\LANGUAGE_FINAL
        public const UInt16 SHELL_KEY_VALUE_AVKLNGHANJA       = 0xE05A; // Q5 \\LANGUAGE_HANJA
        public const UInt16 SHELL_KEY_VALUE_AVKPRSCRN         = 0xE05B; // Q5 \\PRINT_SCREEN
        public const UInt16 SHELL_KEY_VALUE_AVKBREAK          = 0xE05C; // Q5 \\BREAK
        public const UInt16 SHELL_KEY_VALUE_AVKTXTINSERT      = 0xE05D; // Q5 \\INSERT
        public const UInt16 SHELL_KEY_VALUE_AVKDELETE         = 0xE05E; // Q5 \\DELETE
        public const UInt16 SHELL_KEY_VALUE_AVKHOME           = 0xE05F; // Q5 \\HOME
        public const UInt16 SHELL_KEY_VALUE_AVKTXEND          = 0xE060; // Q5 \\END
        public const UInt16 SHELL_KEY_VALUE_AVKTXPGUP         = 0xE061; // Q5 \\PAGE_UP
        public const UInt16 SHELL_KEY_VALUE_AVKTXPGDOWN       = 0xE062; // Q5 \\PAGE_DOWN
        public const UInt16 SHELL_KEY_VALUE_AVKGP1            = 0xE063; // Q5 \\GP_KEY1
        public const UInt16 SHELL_KEY_VALUE_AVKGP2            = 0xE064; // Q5 \\GP_KEY2
        public const UInt16 SHELL_KEY_VALUE_AVKGP3            = 0xE065; // Q5 \\GP_KEY3
        public const UInt16 SHELL_KEY_VALUE_AVKGP4            = 0xE066; // Q5 \\GP_KEY4
        public const UInt16 SHELL_KEY_VALUE_AVKGP5            = 0xE067; // Q5 \\GP_KEY5
        public const UInt16 SHELL_KEY_VALUE_AVKGP6            = 0xE068; // Q5 \\GP_KEY6
        public const UInt16 SHELL_KEY_VALUE_AVKGPSL           = 0xE069; // Q5 \\SHIFT + LEFT
        public const UInt16 SHELL_KEY_VALUE_AVKGPSR           = 0xE06A; // Q5 \\SHIFT + RIGHT


        /// <summary>
        /// This is the all-ones 16-bit value, used to match any notifier.
        /// </summary>
        public const UInt16 NOTIFIER_VAL_ANY = 0xffff;

        // custom classid list for dumping
        public const string AEECLSID = "AEECLSID";
        public const string AEEPRIVID = "AEEPRIVID";
        public const string AEEGROUPID = "AEEGROUPID";

        // define some files extension will be used in the code
        public const string CarFileExtension = ".car";
        public const string CifFileExtension = ".cif";
        public const string LuaFileExtension = ".lua";
        public const string BrxFileExtension = ".brx";
        public const string DsoFileExtension = ".dso";
        public const string MfxFileExtension = ".mfx";
        public const string BarFileExtension = ".bar";
        public const string MifFileExtension = ".mif";
        public const string IDLFileExtension = ".idl";
        public const string HeaderFileExtension = ".h";
        public const string BIDFileExtension = ".bid";
        public const string BARHeaderExtension = "_res.h";
        public const string TxtFileExtension = ".txt";

        public const string CSVFileExtension = ".csv";
        public const string ExcelFileExtension = ".xlsx";
        
        //Minimum value of the Walk Files
        public const UInt32 MinimumFilesLimit = 7;
        //Maximum value of the Walk Files
        public const UInt32 MaximumFilesLimit = 65535;
        //Minimum value of the Walk Space
        public const UInt32 MinimumSpacesLimit = 20480;
        //Maximum value of the Walk Space
        public const UInt32 MaximumSpacesLimit = 0xFFFFFFFE;

        /// <summary>
        /// These are prefixes; a number is appended to form generated ids.
        /// </summary>
        public const string ID_STRING = "IDS_STRING_";
        public const string ID_OBJECT = "IDI_OBJECT_";
        public const string ID_BINARY = "IDB_BINARY_";

        //
        // Internal Constants - used to identify the file type for building 
        // the BAR file
        //
        internal const UInt16 FileTypeUnknown = 0;
        internal const UInt16 FileTypeBRX = 1;
        internal const UInt16 FileTypeMFX = 2;
        internal const UInt16 FileTypeCIF = 3;
        internal const UInt16 FileTypeCAR = 4;
        internal const UInt16 FileTypeBar = 10;
        internal const UInt16 FileTypeMif = 11;

        // define some enum value offset refers to lua table "index"
        public const int APPLET_ICON_OFFSET = 1;
        public const int APPLET_IMAGE_OFFSET = 2;
        public const int APPLET_THUMB_OFFSET = 3;
        public const int APPLET_XLARGE_IMAGE_OFFSET = 19;
    }

}
