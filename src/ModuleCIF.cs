/*
 * Holds an editable model of a module described by CIF code: module resources, applets with their
 * notifiers and displays, exported classes, system resources, dependencies, access controls,
 * legacy privileges and a file-system quota, plus include files, include directories and class-ID
 * declarations. FromCodeToModule clears the model, has CIFCodeParser split the code into Lua
 * tables, builds a typed object from each table, then resolves class IDs, image paths and
 * new-function files. Reading CIFCode runs FromModuleToCode, which writes includes, include
 * directories, declarations and each table's code back out in _luaTables order. Each Add and
 * Remove method keeps _luaTables in step with its typed list and sets _updated. A class ID is
 * dropped only when IsIDInUse finds no remaining user, and such removals raise
 * UnusedIncludesStatusChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CSCommon;
using System.IO;
using System.Text.RegularExpressions;
using ResourceCore.Properties;

namespace ResourceCore
{
    public class ModuleCIF : Module
    {
        #region Data Members


        /// <summary>
        /// Applets in load or insertion order. Each owns the block of module resources from its
        /// BaseId to BaseId + 19, and its table also sits in _luaTables.
        /// </summary>
        private List<Applet> _applets = new List<Applet>();

        /// <summary>
        /// Module resources, looked up by the numeric value of their ID string (through
        /// StringUtilities.GetValueFromString) and, in SetModRes and GetModRes, also by resource
        /// type.
        /// </summary>
        private List<ModRes> _moduleResources = new List<ModRes>();

        /// <summary>
        /// Last CIF text that was loaded or generated; the CIFCode getter regenerates it from the
        /// model before returning it.
        /// </summary>
        private string _cifCode = string.Empty;

        /// <summary>
        /// Location of the CIF file. Its directory is the base for resolving relative include
        /// directories, include files and image paths; where it has no directory, most methods fall
        /// back to the process current directory.
        /// </summary>
        private string _cifFilePath;

        /// <summary>
        /// Include file names with any directory part removed by AddIncludeFile; AddIncludeFile
        /// treats names that differ only in case as duplicates.
        /// </summary>
        private List<string> _includeFiles = new List<string>();

        /// <summary>
        /// Maps a class, privilege or group name to its ClassIDInfo. It is rebuilt from include
        /// files on every load and then pruned to the names still in use.
        /// </summary>
        private Dictionary<string, ClassIDInfo> _moduleCLSIDs = new Dictionary<string, ClassIDInfo>();

        /// <summary>
        /// Include directories, keyed as they were given. The value is true when the user added the
        /// directory: such entries survive the reset in GetLuaTables and are removed automatically
        /// only when the user initiates the delete.
        /// </summary>
        private SortedDictionary<string, bool> _includeDirectories = new SortedDictionary<string, bool>();

        /// <summary>
        /// Every Lua table of the module in output order. FromModuleToCode writes exactly these
        /// tables, so a typed item whose table is missing here is not saved.
        /// </summary>
        private List<LuaTable> _luaTables = new List<LuaTable>();

        /// <summary>
        /// Null whenever neither quota field is present, which is how MaxFiles and MaxSpace report
        /// 0.
        /// </summary>
        private FSQuota _fsQuota;

        /// <summary>
        /// Whether the quota currently carries a file-count limit; when this and _hasMaxSpace are
        /// both false, RemoveFSQuotaField discards the whole quota table.
        /// </summary>
        private bool _hasMaxFiles = false;

        private bool _hasMaxSpace = false;

        private List<ExportedClass> _exportedClasses = new List<ExportedClass>();

        /// <summary>
        /// Name-to-value declarations written back as "name = value --Declare" lines. Built-in
        /// privilege names are also kept here instead of in _moduleCLSIDs.
        /// </summary>
        private Dictionary<string, string> _declarations = new Dictionary<string, string>();

        /// <summary>
        /// Declarations delivered separately by the parser. During loading they override
        /// _declarations, and, because of the if/else order, they also take precedence over
        /// _moduleCLSIDs when IDs are resolved.
        /// </summary>
        private Dictionary<string, string> _localDeclarations = new Dictionary<string, string>();

        /// <summary>
        /// Maps each new-function name used by an applet or exported class to the file found to
        /// declare it; the value may be empty when no file was found.
        /// </summary>
        private Dictionary<string, string> _newFuncs = new Dictionary<string, string>();

        private List<SysRsc> _systemResources = new List<SysRsc>();

        private Dependencies _dependencies;

        /// <summary>
        /// Module-level change flag. The Updated getter combines it with the IsDirty flags of the
        /// individual items.
        /// </summary>
        private bool _updated = false;

        private bool _hasDisplayed = false;

        /// <summary>
        /// Encoding number stamped as "0x" plus two upper-case hex digits on non-display string
        /// resources; the default 255 is written as "0xFF".
        /// </summary>
        private int _encoding = 255;

        private List<AccessControl> _accessControls = new List<AccessControl>();

        private LegacyPrivileges _legacyPrivileges;

        /// <summary>
        /// Directories searched ahead of _includeDirectories when include files are located; they
        /// are fetched once, in the constructor.
        /// </summary>
        List<string> _systemIncludeDirectories;

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// Constructor to Module from the Brew Document
        /// </summary>
        /// <param name="brewDocument"></param>
        internal ModuleCIF(CIFDocument brewDocument)
            : base(brewDocument)
        {
            _moduleResources = new List<ModRes>();
            _applets = new List<Applet>();
            string errorMessage;
            // The error message from the lookup is discarded, so a failed lookup only leaves
            // whatever list the utility returns.
            _systemIncludeDirectories = CoreUtility.GetSystemIncludeDirectories(out errorMessage);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// These properties return the live collections. Changes made through them skip the
        /// matching _luaTables updates and the _updated flag that the Add and Remove methods
        /// maintain.
        /// </summary>
        public Dictionary<string, ClassIDInfo> ModuleClassIDs
        {
            get
            {
                return _moduleCLSIDs;
            }
        }

        public Dictionary<string, string> Declarations
        {
            get
            {
                return _declarations;
            }
        }

        public Dictionary<string, string> LocalDeclarations
        {
            get
            {
                return _localDeclarations;
            }
        }

        public SortedDictionary<string, bool> IncludeDirectories
        {
            get
            {
                return _includeDirectories;
            }
        }

        public List<string> IncludeFiles
        {
            get
            {
                return _includeFiles;
            }
        }

        public bool Updated
        {
            get
            {
                // Reports a change if any module resource, exported class, system resource, access
                // control or applet is dirty. Only when none is dirty does it fall back to
                // _updated.
                foreach (ModRes moduleResource in _moduleResources)
                {
                    if (moduleResource.IsDirty == true)
                    {
                        return true;
                    }
                }
                foreach (ExportedClass exportedClass in _exportedClasses)
                {
                    if (exportedClass.IsDirty == true)
                    {
                        return true;
                    }
                }
                foreach (SysRsc sysRsc in _systemResources)
                {
                    if (sysRsc.IsDirty == true)
                    {
                        return true;
                    }
                }
                foreach (AccessControl accessControl in _accessControls)
                {
                    if (accessControl.IsDirty == true)
                    {
                        return true;
                    }
                }
                foreach (Applet applet in _applets)
                {
                    if (applet.IsDirty == true)
                    {
                        return true;
                    }
                }
                return _updated;
            }
            set
            {
                _updated = value;
                // Setting false clears every item's IsDirty as well as the flag, which marks a
                // saved state. Setting true only sets _updated.
                if (!_updated)
                {
                    foreach (ModRes moduleResource in _moduleResources)
                    {
                        moduleResource.IsDirty = false;
                    }
                    foreach (ExportedClass exportedClass in _exportedClasses)
                    {
                        exportedClass.IsDirty = false;
                    }
                    foreach (SysRsc sysRsc in _systemResources)
                    {
                        sysRsc.IsDirty = false;
                    }
                    foreach (AccessControl accessControl in _accessControls)
                    {
                        accessControl.IsDirty = false;
                    }
                    foreach (Applet applet in _applets)
                    {
                        applet.IsDirty = false;
                    }
                }
            }
        }

        public bool HasDisplayed
        {
            get { return _hasDisplayed; }
            set { _hasDisplayed = value; }
        }

        public string CIFFilePath
        {
            get { return _cifFilePath; }
            set
            {
                _cifFilePath = value;
                // The document is marked dirty even when the same path is assigned again.
                _brewDocument.IsDirty = true;
            }
        }
        public string CIFCode
        {
            // Every read rebuilds the text from the model. The setter only stores text; call
            // FromCodeToModule to parse it into the model.
            get { FromModuleToCode(); return _cifCode; }
            set { _cifCode = value; }
        }

        public List<Applet> Applets
        {
            get { return _applets; }
        }

        public List<ExportedClass> ExportedClasses
        {
            get { return _exportedClasses; }
        }

        public Dependencies DependencyList
        {
            get { return _dependencies; }
        }

        public LegacyPrivileges LegacyPrivilegeList
        {
            get { return _legacyPrivileges; }
        }

        public FSQuota FsQuota
        {
            get { return _fsQuota; }
        }

        public uint MaxFiles
        {
            get
            {
                if (_fsQuota != null)
                {
                    return _fsQuota.MaxFiles;
                }
                else
                {
                    return 0;
                }
            }
            // The first assignment creates the quota and registers its table, so assigning 0 still
            // produces a quota table with max_files present.
            set
            {
                if (_fsQuota == null)
                {
                    _fsQuota = new FSQuota();
                    _luaTables.Add(_fsQuota.FSQuotaTable);
                    _updated = true;
                }
                _hasMaxFiles = true;
                // The module is marked changed only when the quota was just created or the value
                // actually differs.
                if (value != _fsQuota.MaxFiles)
                {
                    _fsQuota.MaxFiles = value;
                    _updated = true;
                }
            }
        }

        public uint MaxSpace
        {
            get
            {
                if (_fsQuota != null)
                {
                    return _fsQuota.MaxSpace;
                }
                else
                {
                    return 0;
                }
            }
            // Mirrors MaxFiles: the quota is created on demand, and the space field is then marked
            // present even when the value is 0.
            set
            {
                if (_fsQuota == null)
                {
                    _fsQuota = new FSQuota();
                    _luaTables.Add(_fsQuota.FSQuotaTable);
                    _updated = true;
                }
                _hasMaxSpace = true;
                if (value != _fsQuota.MaxSpace)
                {
                    _fsQuota.MaxSpace = value;
                    _updated = true;
                }
            }
        }

        public List<SysRsc> SystemResource
        {
            get
            {
                return _systemResources;
            }
        }

        public List<AccessControl> AccessControls
        {
            get { return _accessControls; }
        }

        public string Author
        {
            get { return GetModRes(6, XmlConstants.StringType); }
            set { SetModRes(6, XmlConstants.StringType, value); }
        }

        public string Copyright
        {
            get { return GetModRes(7, XmlConstants.StringType); }
            set { SetModRes(7, XmlConstants.StringType, value); }
        }

        public string Version
        {
            get { return GetModRes(8, XmlConstants.StringType); }
            set { SetModRes(8, XmlConstants.StringType, value); }
        }

        public int Encoding
        {
            get { return _encoding; }
            set
            {
                _encoding = value;
                // Every non-display string resource is re-stamped with the new encoding; display
                // strings keep the encoding they already have.
                ModifyResourceEncoding();
            }
        }

        #endregion Properties 

        #region Methods

        /// <summary>
        /// To update all the file paths to relative paths
        /// </summary>
        public void UpdateImagePaths()
        {
            // Runs only when a CIF path is known. Each file-source resource whose data is an
            // absolute path to an existing file is rewritten relative to the CIF directory, and
            // its MIME type is re-suggested from the new path.
            if (this._cifFilePath.Length > 0)
            {                
                foreach (ModRes moduleResource in this._moduleResources)
                {
                    if (moduleResource.Source == "file")
                    {
                        string path = moduleResource.Data;
                        // A path that cannot be checked or converted is left unchanged, and the
                        // loop moves on to the next resource.
                        try
                        {
                            // check if the file path is actually the file name then leave it as it is
                            if (File.Exists(path) && Path.IsPathRooted(path))
                            {
                                path = SystemUtilities.GetRelativePath(Path.GetDirectoryName(_cifFilePath), path);

                                moduleResource.Data = path;
                                moduleResource.MimeType = MimeTypes.SuggestType(path);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the module has atleast one ModRes resource with
        /// file source type
        /// </summary>
        /// <returns></returns>
        public bool IsAnyFileTypeResourcePresent()
        {
            // The Source comparison is ordinal and case-sensitive, so only the exact value "file"
            // counts.
            bool isPresent = false;
            foreach (ModRes moduleResource in this._moduleResources)
            {
                if (moduleResource.Source == "file")
                {
                    isPresent = true;
                    break;
                }
            }
            return isPresent;
        }

        /// <summary>
        /// To get all the file resources (ModRes) in the module
        /// </summary>
        /// <returns></returns>
        public List<ModRes> GetAllFileResources()
        {
            // The returned list is new, but it holds the module's own ModRes objects, so edits to
            // them change the module directly; that is what UpdateDataOfResources expects to
            // receive back.
            List<ModRes> fileResources = new List<ModRes>();
            foreach (ModRes moduleResource in this._moduleResources)
            {
                if (moduleResource.Source == "file")
                {
                    fileResources.Add(moduleResource);
                }
            }
            return fileResources;
        }

        /// <summary>
        /// To update the paths of also in the applets and notifiers (as they use the ModRes IDs as references)
        /// </summary>
        /// <param name="updatedResources"></param>
        public void UpdateDataOfResources(List<ModRes> updatedResources)
        {
            // A resource matches only when both Name and ID are equal, ignoring case. Its Data is
            // copied, and then the applet whose BaseId plus one of the image offsets equals the
            // resource's numeric ID gets the matching image field.
            foreach (ModRes updatedRes in updatedResources)
            {
                foreach (ModRes moduleRes in _moduleResources)
                {
                    //Updating the data of the common resource
                    if (string.Equals(moduleRes.Name, updatedRes.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(moduleRes.ID, updatedRes.ID, StringComparison.OrdinalIgnoreCase))
                    {
                        moduleRes.Data = updatedRes.Data;
                        int id = StringUtilities.GetValueFromString(moduleRes.ID);

                        //Updating the fields in the applets if changed
                        foreach (Applet applet in _applets)
                        {
                            bool isMatchFound = false;

                            //Getting the id of the applet icon
                            if (applet.BaseId == (id - XmlConstants.APPLET_ICON_OFFSET))
                            {
                                isMatchFound = true;
                                applet.AppletIcon = moduleRes.Data;
                            }
                            //Getting the Id of the Applet Image
                            else if (applet.BaseId == (id - XmlConstants.APPLET_IMAGE_OFFSET))
                            {
                                isMatchFound = true;
                                applet.AppletImage = moduleRes.Data;
                            }
                            //Getting the Id of the applet thumb
                            else if (applet.BaseId == (id - XmlConstants.APPLET_THUMB_OFFSET))
                            {
                                isMatchFound = true;
                                applet.AppletThumb = moduleRes.Data;
                            }
                            else if (applet.BaseId == (id - XmlConstants.APPLET_XLARGE_IMAGE_OFFSET))
                            {
                                isMatchFound = true;
                                applet.AppletXLargeImage = moduleRes.Data;
                            }
                            if (isMatchFound)
                            {
                                break;
                            }
                        }
                        // Only the first module resource that matches an updated resource is
                        // changed.
                        break;
                    }
                }
            }
        }

        #region Address of System Resources

        /// <summary>
        /// Removes address of System resources based on the resource(SysRsc) id, type and data/CLSID
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool RemoveSystemResource(SysRsc resource)
        {
            foreach (SysRsc sysRsc in _systemResources)
            {
                // ID, Type and Data must all match, ignoring case. Only the first such resource is
                // removed.
                if (string.Equals(sysRsc.ID, resource.ID, StringComparison.OrdinalIgnoreCase) && 
                                 string.Equals(sysRsc.Type, resource.Type, StringComparison.OrdinalIgnoreCase) &&
                                 string.Equals(sysRsc.Data, resource.Data, StringComparison.OrdinalIgnoreCase))
                {
                    // Returning right after Remove keeps the foreach from continuing over the list
                    // it has just changed. RemoveClassIDFromIDList drops the Type's class ID only
                    // if nothing else still uses it.
                    _systemResources.Remove(sysRsc);
                    RemoveClassIDFromIDList(sysRsc.Type, false);
                    _luaTables.Remove(sysRsc.ResourceTable);
                    this._updated = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a system resource
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool AddSystemResource(SysRsc resource, ref string error)
        {
            // On success error holds the text "Success"; on failure it holds one of the two
            // resource messages.
            error = "Success";
            
            // Checking for dublicate IDs with same SystemResource type
            // Also checking for same IDs with multiple CLSIDs
            foreach (SysRsc sysRsc in _systemResources)
            {
                // Rejects a second resource with the same ID and Type, and also one with the same
                // ID and Data. For example, ID "1" with Data "X" blocks another ID "1" with Data
                // "x", whatever its Type.
                if (string.Equals(sysRsc.ID, resource.ID, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sysRsc.Type, resource.Type, StringComparison.OrdinalIgnoreCase))
                {
                    error = Resources.errSameBaseSameType;
                    return false;
                }

                if (string.Equals(sysRsc.Data, resource.Data, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sysRsc.ID, resource.ID, StringComparison.OrdinalIgnoreCase))
                {
                    error = Resources.errSameTypeSameClass;
                    return false;
                }
            }

            //Adding the system resource
            _systemResources.Add(resource);

            // The header name carries no directory, so AddIncludeFile records only the file name
            // and adds no include directory. The Type is then registered as a class name with an
            // empty value.
            AddIncludeFile("AEEClassIDs.h");
            AddIDToModuleClassIDList(resource.Type, string.Empty, "AEEClassIDs.h", false);
            _luaTables.Add(resource.ResourceTable);
            _updated = true;
            return true;
        }

        #endregion Address of System Resources

        #region FSQuota

        /// <summary>
        /// Removes a given field(max_files/max_space) in the FSQuota
        /// </summary>
        /// <param name="field"></param>
        public void RemoveFSQuotaField(string field)
        {
            // Field names are compared exactly, so only "max_files" and "max_space" clear a flag.
            // Any other name reaches ModifyField unchanged, as long as at least one field remains.
            if (_fsQuota != null)
            {
                if (field.Equals("max_files"))
                {
                    _hasMaxFiles = false;
                    _fsQuota.HasMaxFiles = false;
                }
                if (field.Equals("max_space"))
                {
                    _hasMaxSpace = false;
                    _fsQuota.HasMaxSpace = false;
                }

                //To remove the entire FSQuota table
                if (!_hasMaxFiles && !_hasMaxSpace)
                {
                    _luaTables.Remove(_fsQuota.FSQuotaTable);
                    _updated = true;
                    _fsQuota = null;
                }
                else
                {
                    _fsQuota.ModifyField(field, true);
                    _updated = true;
                }
            }
        }

        #endregion FSQuota

        #region Display

        /// <summary>
        /// Sets the display in the display modRes
        /// </summary>
        /// <param name="appletBaseId"></param>
        /// <param name="displayName"></param>
        /// <param name="displayString"></param>
        /// <returns></returns>
        public bool SetDisplay(int appletBaseId, string displayName, string displayString)
        {   
            // Only applets whose BaseId equals appletBaseId are considered. Displays are matched
            // by DisplayName, ignoring case.
            foreach (Applet applet in _applets)
            {
                if (applet.BaseId == appletBaseId)
                {
                    foreach (Display display in applet.Displays)
                    {
                        if (string.Equals(display.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty displayString deletes the matching display; any other value
                            // is parsed into it. Either way the display resource is rewritten, and
                            // returning at once avoids continuing the foreach over a changed list.
                            if (string.IsNullOrEmpty(displayString))
                            {
                                applet.Displays.Remove(display);
                                SetDisplayModRes(applet);
                                return true;
                            }
                            display.GetDisplayFromString(displayString);
                            SetDisplayModRes(applet);
                            return true;
                        }
                    }

                    // When no display has that name, a non-empty string adds a new one. The method
                    // returns false when no applet has the id, or when nothing matched and the
                    // string is empty.
                    if (!string.IsNullOrEmpty(displayString))
                    {
                        applet.Displays.Add(new Display(displayString));
                        SetDisplayModRes(applet);
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion Display

        #region Applets

        /// <summary>
        /// Adds an applet
        /// </summary>
        /// <param name="applet"></param>
        /// <returns></returns>
        public bool AddApplet(Applet applet)
        {
            //Obtain the base ID that has to be given to the applet
            List<int> baseIdlist = new List<int>();
            // Class ID values starting with "0x" in any case are converted to their numeric
            // string, so a hex value and the same number in decimal count as one class.
            string classId = applet.ClassIdValue;
            if (applet.ClassIdValue.ToUpper().StartsWith("0X"))
            {
                classId = StringUtilities.GetValueFromString(applet.ClassIdValue).ToString();
            }
            foreach (Applet existApplet in _applets)
            {
                string existclassId = existApplet.ClassIdValue;
                if (existApplet.ClassIdValue.ToUpper().StartsWith("0X"))
                {
                    existclassId = StringUtilities.GetValueFromString(existApplet.ClassIdValue).ToString();
                }
                if (string.Equals(classId, existclassId, StringComparison.OrdinalIgnoreCase))
                {
                    // An applet whose class ID value is already present is rejected before
                    // anything is added.
                    return false;
                }
                baseIdlist.Add(existApplet.BaseId);
            }
            if (baseIdlist.Count > 0)
            {
                // The new BaseId is the highest existing BaseId plus 20, so each applet owns 20
                // resource IDs. For example, existing bases 20 and 60 give 80, and the gap at 40
                // is not reused; the first applet gets 20.
                baseIdlist.Sort();
                applet.BaseId = baseIdlist[(baseIdlist.Count - 1)] + 20;
            }
            else
            {
                applet.BaseId = 20;
            }
            _applets.Add(applet);
            _luaTables.Add(applet.ResourceTable);
            // The applet name is stored as the string resource at BaseId itself, which is offset
            // 0, where FromCodeToModule reads it back.
            this.SetModRes(applet.BaseId, XmlConstants.StringType, applet.Name);
            //Adding the CLASSID in to the ClassIdList
            AddIncludeFile(applet.BidPath);
            AddIDToModuleClassIDList(applet.ClassIdName, applet.ClassIdValue, applet.BidPath, false);
            _updated = true;
            return true;
        }

        /// <summary>
        /// Removes an applet
        /// </summary>
        /// <param name="applet"></param>
        /// <returns></returns>
        public bool RemoveApplet(Applet applet)
        {
            // An applet matches by normalized class ID value or by class name, ignoring case. Only
            // the first match is removed.
            string classId = applet.ClassIdValue;
            if (applet.ClassIdValue.ToUpper().StartsWith("0X"))
            {
                classId = StringUtilities.GetValueFromString(applet.ClassIdValue).ToString();
            }
            foreach (Applet existApplet in _applets)
            {
                string existclassId = existApplet.ClassIdValue;
                if (existApplet.ClassIdValue.ToUpper().StartsWith("0X"))
                {
                    existclassId = StringUtilities.GetValueFromString(existApplet.ClassIdValue).ToString();
                }
                if (string.Equals(classId, existclassId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(applet.ClassIdName, existApplet.ClassIdName, StringComparison.OrdinalIgnoreCase))
                {
                    // Clears resources BaseId through BaseId + 19 and drops the tables of the
                    // applet's notifiers. Its MIME-type system resources are kept when an exported
                    // class shares the applet's name or value.
                    RemoveAppletResources(existApplet.BaseId);
                    foreach (Notifier notifier in existApplet.Notifiers)
                    {
                        _luaTables.Remove(notifier.NotifierTable);
                    }
                    if (!AppletExported(existApplet))
                    {
                        this.RemoveMimeTypeWithHandlerID(existApplet.ClassIdName, false);
                        this.RemoveMimeTypeWithHandlerID(existApplet.ClassIdValue, true);
                    }
                    // The applet leaves _applets before its class ID and new function are
                    // released, because both release checks scan _applets and would otherwise
                    // still find it in use.
                    _applets.Remove(existApplet);
                    RemoveClassIDFromIDList(existApplet.ClassIdName, false);
                    RemoveNewFuncFromList(existApplet.NewFunc);
                    _luaTables.Remove(existApplet.ResourceTable);
                    _updated = true;
                    // Subscribers are notified after the model is fully updated.
                    if (AppletRemoved != null)
                    {
                        AppletRemoved(existApplet);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds/modifies a file resource
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        public void SetModRes(int id, ushort type, string data)
        {
            // The lookup trims the ID and compares its numeric value together with the resource
            // type, so "20" and " 20" address the same resource.
            if (_moduleResources == null)
            {
                _moduleResources = new List<ModRes>();
            }
            bool found = false;
            ModRes updateRes = null;
            foreach (ModRes moduleRes in _moduleResources)
            {
                if ((StringUtilities.GetValueFromString(moduleRes.ID.Trim()) == id)
                    && (moduleRes.ResourceType == type))
                {
                    found = true;
                    updateRes = moduleRes;
                    break;
                }
            }
            if ((found))
            {
                // An object resource that held inline hex data becomes a file resource once it is
                // given data, and its MIME type is re-suggested from that data.
                if (XmlConstants.ObjectType == type && string.Equals(updateRes.Source, "hex"))
                {
                    updateRes.Source = "file";
                }
                updateRes.Data = data;
                if (type == XmlConstants.ObjectType)
                {
                    string mimeType = MimeTypes.SuggestType(data);
                    if (updateRes.MimeType != mimeType)
                    {
                        updateRes.MimeType = mimeType;                        
                    }
                }
            }
            else
            {
                // New resources get a decimal ID string. String resources get source "text" and
                // object resources get source "file" with a suggested MIME type.
                ModRes resToAdd = new ModRes(id.ToString(), type, null);
                if (type == XmlConstants.StringType)
                {
                    resToAdd.Source = "text";
                }
                else if (type == XmlConstants.ObjectType)
                {
                    resToAdd.Source = "file";
                    resToAdd.MimeType = MimeTypes.SuggestType(data);
                }
                // Data that contains both "display" and "=" is treated as a display string with
                // encoding "0x03". Anything else gets the module encoding, for example 255 becomes
                // "0xFF".
                if (data.Contains("display") && data.Contains("="))
                {
                    resToAdd.Encoding = "0x03";
                    resToAdd.IsDisplay = true;
                }
                else
                {
                    resToAdd.Encoding = string.Format("0x{0:X2}", _encoding);
                }
                resToAdd.Data = data;
                // The new resource's table is appended to _luaTables so it is saved; this method
                // never sets _updated, which is left to its callers.
                _moduleResources.Add(resToAdd);
                _luaTables.Add(resToAdd.ResourceTable);
            }
        }

        #endregion Applets

        #region Notifiers

        /// <summary>
        /// Adds a Notifier to an applet
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="applet"></param>
        /// <returns></returns>
        public bool AddNotifier(Notifier notification, Applet applet)
        {
            if (applet == null)
            {
                return false;
            }
            // A notifier is a duplicate when CLSNotify, CLSType and Mask all match, ignoring case.
            foreach (Notifier notifier in applet.Notifiers)
            {
                if (string.Equals(notifier.CLSNotify, notification.CLSNotify, StringComparison.OrdinalIgnoreCase) 
                                  && string.Equals(notifier.CLSType, notification.CLSType, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(notifier.Mask, notification.Mask, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            applet.Notifiers.Add(notification);
            // The notifier's table is saved on its own. After a reload it is attached again to any
            // applet whose class name or value equals its CLSNotify.
            _luaTables.Add(notification.NotifierTable);
            _updated = true;
            return true;
        }

        /// <summary>
        /// Removes a Notifier from an applet
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="applet"></param>
        /// <returns></returns>
        public bool RemoveNotifier(Notifier notification, Applet applet)
        {
            if (applet == null)
            {
                return false;
            }
            // Uses the same three-field match as AddNotifier. The removal is followed by an
            // immediate return, so the changed list is not iterated further.
            foreach (Notifier notifier in applet.Notifiers)
            {
                if (string.Equals(notifier.CLSNotify, notification.CLSNotify, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(notifier.CLSType, notification.CLSType, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(notifier.Mask, notification.Mask, StringComparison.OrdinalIgnoreCase))
                {
                    applet.Notifiers.Remove(notifier);
                    _luaTables.Remove(notifier.NotifierTable);
                    _updated = true;
                    return true;
                }
            }
            return false;
        }
        #endregion Notifiers

        #region Module Resources

        /// <summary>
        /// Removes all the applet resources for a given baseID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveAppletResources(int id)
        {
            // Removes IDs id through id + 19, the block AddApplet reserves, and always returns
            // true. For example, base 40 clears 40 to 59.
            for (int index = id; index < (id + 20); index++)
            {
                this.RemoveResource(index);
            }
            return true;
        }

        /// <summary>
        /// Removes a given resource
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveResource(int id)
        {
            // Matches on the numeric ID alone, whatever the resource type, and removes only the
            // first resource found.
            foreach (ModRes resource in _moduleResources)
            {
                if (StringUtilities.GetValueFromString(resource.ID) == id)
                {
                    _luaTables.Remove(resource.ResourceTable);
                    _moduleResources.Remove(resource);
                    _updated = true;
                    return true;
                }
            }
            return false;
        }

        #endregion Module Resources

        #region Exported Classes

        /// <summary>
        /// Removes a exported class
        /// </summary>
        /// <param name="exportedClass"></param>
        /// <returns></returns>
        public bool RemoveExportedClass(ExportedClass exportedClass)
        {
            // Exported classes are matched by the CLSID string, ignoring case but without the
            // hex-to-number normalization used for applets.
            foreach (ExportedClass eclass in _exportedClasses)
            {
                if (string.Equals(exportedClass.CLSID, eclass.CLSID, StringComparison.OrdinalIgnoreCase))
                {
                    // The class leaves _exportedClasses before its class ID and new function are
                    // released, so the usage checks no longer count it. MIME-type resources stay
                    // when an applet shares the class.
                    _exportedClasses.Remove(eclass);
                    if (!ExportedClassFromApplet(eclass))
                    {
                        this.RemoveMimeTypeWithHandlerID(eclass.ClsidName, false);
                        this.RemoveMimeTypeWithHandlerID(eclass.CLSID, true);
                    }
                    RemoveClassIDFromIDList(eclass.ClsidName, false);
                    RemoveNewFuncFromList(eclass.NewFunc);
                    _luaTables.Remove(eclass.ExportedClassLuaTable);
                    _updated = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a new exported class
        /// </summary>
        /// <param name="exportedClass"></param>
        /// <returns></returns>
        public bool AddExportedClass(ExportedClass exportedClass)
        {
            // Duplicates are judged only by CLSID. Unlike applets and dependencies, no include
            // file or class-ID entry is registered here.
            foreach (ExportedClass expClass in _exportedClasses)
            {
                if (string.Equals(expClass.CLSID, exportedClass.CLSID, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            _exportedClasses.Add(exportedClass);
            _luaTables.Add(exportedClass.ExportedClassLuaTable);
            _updated = true;
            return true;
        }

        #endregion Exported Classes

        #region Dependency

        /// <summary>
        /// Adds a dependency
        /// </summary>
        /// <param name="dependency"></param>
        public bool AddDependency(Dependency dependency)
        {
            // The dependency container and its table are created on first use.
            if (_dependencies == null)
            {
                _dependencies = new Dependencies();
                _luaTables.Add(_dependencies.DependenciesLuaTable);
            }
            // Dependencies.AddDependency decides duplicates. Only when it accepts the dependency
            // are its include file and class ID registered.
            if (_dependencies.AddDependency(dependency))
            {
                if (!string.IsNullOrEmpty(dependency.FileName))
                {
                    AddIncludeFile(dependency.FileName);
                }
                AddIDToModuleClassIDList(dependency.CLSIDName, dependency.CLSIDValue, dependency.FileName, false);
                _updated = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a dependency
        /// </summary>
        /// <param name="dependency"></param>
        /// <returns></returns>
        public bool RemoveDependency(Dependency dependency)
        {
            if (_dependencies != null)
            {
                // Release of the class ID is attempted even when nothing was removed;
                // RemoveClassIDFromIDList still keeps it while it is in use.
                bool removed = _dependencies.RemoveDependency(dependency);
                RemoveClassIDFromIDList(dependency.CLSIDName, false);
                // An empty container is discarded along with its table, so a later AddDependency
                // starts from a fresh one.
                if (_dependencies.DependencyList.Count == 0)
                {
                    _luaTables.Remove(_dependencies.DependenciesLuaTable);
                    _dependencies = null;
                }
                if (removed)
                {
                    _updated = true;
                }
                return removed;
            }
            return false;
        }


        #endregion Dependency

        #region Access Control        

        /// <summary>
        /// Adds a new Access Control
        /// </summary>
        /// <param name="accessControl"></param>
        /// <param name="addToLuaTables"></param>
        /// <returns></returns>
        public bool AddAccessControl(AccessControl accessControl, bool addToLuaTables)
        {
            // Two access controls are duplicates when IsFIFO is equal and Path matches, ignoring
            // case.
            foreach (AccessControl existingAccessControl in _accessControls)
            {
                if ((accessControl.IsFIFO == existingAccessControl.IsFIFO)
                         && string.Equals(accessControl.Path, existingAccessControl.Path, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            _accessControls.Add(accessControl);
            // FromCodeToModule passes false because the parsed table is already in _luaTables;
            // passing true there would write the table twice.
            if (addToLuaTables)
            {
                _luaTables.Add(accessControl.LuaTableInstance);
                _updated = true;
            }
            return true;
        }

        /// <summary>
        /// Removes a access control
        /// </summary>
        /// <param name="accessControl"></param>
        /// <returns></returns>
        public bool RemoveAccessControl(AccessControl accessControl)
        {
            foreach (AccessControl existingAccessControl in _accessControls)
            {
                // Uses the same IsFIFO-and-Path match as AddAccessControl. The stored control is
                // removed, and the group names are then taken from the argument's AccessRights.
                if ((accessControl.IsFIFO == existingAccessControl.IsFIFO)
                        && string.Equals(accessControl.Path, existingAccessControl.Path, StringComparison.OrdinalIgnoreCase))
                {
                    _luaTables.Remove(existingAccessControl.LuaTableInstance);
                    // The control leaves _accessControls before its groups are released, so
                    // IsIDInUse no longer counts them.
                    _accessControls.Remove(existingAccessControl);

                    foreach (AccessRight right in accessControl.AccessRights)
                    {
                        foreach (string classID in right.Group)
                        {
                            RemoveClassIDFromIDList(classID, false);
                        }
                    }
                    _updated = true;
                    return true;
                }
            }
            return false;
        }

        #endregion Access Control

        #region IncludeFiles / IncludeDirecotries


        /// <summary>
        /// Adds a file to the include file listed
        /// </summary>
        /// <param name="fullPathIncludeFile"></param>
        public void AddIncludeFile(string fullPathIncludeFile)
        {
            // Null or empty names are ignored.
            if (string.IsNullOrEmpty(fullPathIncludeFile))
            {
                return;
            }
            bool isExisting = false;
            string relativePath = fullPathIncludeFile;
            try
            {
                // Only the file name is stored, and the directory part becomes an automatic
                // include directory. For example, "C:\inc\a.bid" records "a.bid" and offers
                // "C:\inc".
                string directoryPath = Path.GetDirectoryName(fullPathIncludeFile);
                relativePath = Path.GetFileName(fullPathIncludeFile);
                AddIncludeDirectory(directoryPath, false);
                foreach (string existingFile in _includeFiles)
                {
                    if(string.Equals(existingFile, relativePath, StringComparison.OrdinalIgnoreCase))
                    {
                        isExisting = true;
                    }
                }
            }
            catch
            {

            }
            // If the path methods throw, the unsplit name is stored as given. The final Contains
            // check is case-sensitive, unlike the loop above.
            if (!isExisting && !_includeFiles.Contains(relativePath))
            {
                _includeFiles.Add(relativePath);
            }
        }

        /// <summary>
        /// Adds a directory to the Include Directory List
        /// </summary>
        /// <param name="includeDirectory"></param>
        public void AddIncludeDirectory(string includeDirectory, bool userAdded)
        {
            if (!string.IsNullOrEmpty(includeDirectory))
            {
                // Relative forms are built from the CIF directory, or from the current directory
                // when there is no CIF path.
                string dirToBase = Path.GetDirectoryName(_cifFilePath);
                if (string.IsNullOrEmpty(dirToBase))
                {
                    dirToBase = Directory.GetCurrentDirectory();
                }
                string relativePath = SystemUtilities.GetRelativePath(dirToBase, includeDirectory);
                //This variable will be used to refer to the full path.
                string pathToCompare = includeDirectory;
                bool isExisting = false;
                string alreadyExistingPath = includeDirectory;
                try
                {
                    // A relative input is resolved against the CIF path, so that it can be
                    // compared with stored absolute entries.
                    if (!Path.IsPathRooted(includeDirectory))
                    {
                        pathToCompare = SystemUtilities.ResolvePath(this._cifFilePath, includeDirectory);
                    }
                    foreach (string existingDir in _includeDirectories.Keys)
                    {
                        try
                        {
                            // Stored absolute entries are compared with the full form of the
                            // input, and stored relative entries with its relative form. Either
                            // match counts as the directory already being present.
                            if (Path.IsPathRooted(existingDir))
                            {
                                //If one is absolute, then we know, other also to be absolute as the same directory was given by the user
                                if (string.Equals(existingDir, pathToCompare, StringComparison.OrdinalIgnoreCase))
                                {
                                    isExisting = true;
                                    alreadyExistingPath = pathToCompare;
                                    break;
                                }
                            }
                            else
                            {
                                if (string.Equals(existingDir, relativePath, StringComparison.OrdinalIgnoreCase))
                                {
                                    isExisting = true;
                                    alreadyExistingPath = relativePath;
                                    break;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {
                }
                // A new directory is stored exactly as passed, with userAdded as its flag.
                if (!isExisting)
                {
                    if (!_includeDirectories.ContainsKey(includeDirectory))
                    {
                        _includeDirectories.Add(includeDirectory, userAdded);
                    }
                }
                // When the user adds a directory that is already present, its flag is raised to
                // true. An automatic addition never lowers an existing flag.
                if (userAdded)
                {
                    if (isExisting)
                    {
                        _includeDirectories[alreadyExistingPath] = userAdded;
                    }
                }
            }
        }

        #endregion IncludeFiles / IncludeDirecotries

        #region CIF-Module

        /// <summary>
        /// Converts a given CIF code into module resources
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool FromCodeToModule(string code)
        {
            // Resets every model collection. Declarations, class IDs and automatic include
            // directories are reset in GetLuaTables, while user-added include directories survive.
            _cifCode = code;
            _moduleResources.Clear();
            _applets.Clear();
            _includeFiles.Clear();
            _luaTables.Clear();
            _exportedClasses.Clear();
            _systemResources.Clear();
            _dependencies = null;
            _accessControls.Clear();
            _legacyPrivileges = null;
            _fsQuota = null;
            _hasMaxFiles = false;
            _hasMaxSpace = false;

            List<Notifier> notifiers = new List<Notifier>();
            // Parsing fills _luaTables, the include lists, the declarations and _moduleCLSIDs
            // before any table is interpreted, because the resolution below reads all of them.
            GetLuaTables(code);
            // Declarations that name a built-in privilege are forced to its built-in value before
            // any IDs are resolved from them.
            this.UpdateBuiltInPrivilegeValueIfModified();
            // Table kinds are recognised with Contains, not equality, and the checks are not
            // exclusive, so a table whose Type contains several keywords is handled by each
            // matching branch.
            foreach (LuaTable ltbl in _luaTables)
            {
                if (ltbl.Type.Contains("ModRsc"))
                {
                    ModRes resource = new ModRes(ltbl, null, this);
                    _moduleResources.Add(resource);
                    // Non-display resources of ResourceType 1 set the module encoding; when there
                    // are several, the last one read wins.
                    if(resource.Data != null && 1 == resource.ResourceType)
                    {
                        if(!resource.Data.Contains("display") || !resource.Data.Contains("="))
                        {
                            _encoding = StringUtilities.GetValueFromString(EncodingUtil.GetEncodingValueFromString(resource.Encoding));
                        }
                    }
                }
                if (ltbl.Type.Contains("Applet"))
                {
                    Applet applet = new Applet(ltbl, this);
                    // The declarations value is applied first and the local value overrides it.
                    // Only without a local entry does a _moduleCLSIDs value override, so the order
                    // of precedence is local, then module class IDs, then declarations.
                    if (applet.ClassIdName != null)
                    {
                        if (_declarations.ContainsKey(applet.ClassIdName.Trim()))
                        {
                            applet.ClassIdValue = _declarations[applet.ClassIdName.Trim()];
                        }
                        if (_localDeclarations.ContainsKey(applet.ClassIdName.Trim()))
                        {
                            applet.ClassIdValue = _localDeclarations[applet.ClassIdName.Trim()];
                        }
                        else if (_moduleCLSIDs.ContainsKey(applet.ClassIdName.Trim()))
                        {
                            applet.ClassIdValue = _moduleCLSIDs[applet.ClassIdName.Trim()].ClassIDValue;
                        }
                    }
                    _applets.Add(applet);
                }
                if (ltbl.Type.Contains("Notifier"))
                {
                    // Notifiers are gathered here and attached to applets after the loop, once
                    // every applet exists.
                    Notifier notification = new Notifier(ltbl);
                    notifiers.Add(notification);
                }
                if (ltbl.Type.Contains("FS_Quota"))
                {
                    _fsQuota = new FSQuota(ltbl);
                    _hasMaxFiles = _fsQuota.HasMaxFiles;
                    _hasMaxSpace = _fsQuota.HasMaxSpace;
                }
                if (ltbl.Type.Contains("Class"))
                {
                    ExportedClass eclass = new ExportedClass(ltbl);
                    // An exported class gets its CLSID from the name only when the table gave no
                    // CLSID, using the same precedence as applets.
                    if (string.IsNullOrEmpty(eclass.CLSID) && !string.IsNullOrEmpty(eclass.ClsidName))
                    {
                        if (_declarations.ContainsKey(eclass.ClsidName.Trim()))
                        {
                            eclass.CLSID = _declarations[eclass.ClsidName.Trim()];
                        }
                        if (_localDeclarations.ContainsKey(eclass.ClsidName.Trim()))
                        {
                            eclass.CLSID = _localDeclarations[eclass.ClsidName.Trim()];
                        }
                        else if (_moduleCLSIDs.ContainsKey(eclass.ClsidName.Trim()))
                        {
                            eclass.CLSID = _moduleCLSIDs[eclass.ClsidName.Trim()].ClassIDValue;
                        }
                    }
                    _exportedClasses.Add(eclass);
                }
                if (ltbl.Type.Contains("SysRsc"))
                {
                    SysRsc sysRsc = new SysRsc(ltbl);

                    // License resources register their Type against AEELicenseSystem.bid and all
                    // others against AEEClassIDs.h; no include file is added here.
                    if (sysRsc.IsLicenseResource())
                    {
                        AddIDToModuleClassIDList(sysRsc.Type, string.Empty, "AEELicenseSystem.bid", false);
                    }
                    else
                    {
                        AddIDToModuleClassIDList(sysRsc.Type, string.Empty, "AEEClassIDs.h", false);
                    }

                    _systemResources.Add(sysRsc);
                }
                if (ltbl.Type.Contains("Dependencies"))
                {
                    this._dependencies = new Dependencies(ltbl);
                    foreach (Dependency dependency in _dependencies.DependencyList)
                    {
                        // A dependency given only by name takes its value from the lookups. A
                        // _moduleCLSIDs hit also copies the comment.
                        if (string.IsNullOrEmpty(dependency.CLSIDValue) && !string.IsNullOrEmpty(dependency.CLSIDName))
                        {
                            if (_declarations.ContainsKey(dependency.CLSIDName.Trim()))
                            {
                                dependency.CLSIDValue = _declarations[dependency.CLSIDName.Trim()];
                            }
                            if (_localDeclarations.ContainsKey(dependency.CLSIDName.Trim()))
                            {
                                dependency.CLSIDValue = _localDeclarations[dependency.CLSIDName.Trim()];
                            }
                            else if (_moduleCLSIDs.ContainsKey(dependency.CLSIDName.Trim()))
                            {
                                dependency.CLSIDValue = _moduleCLSIDs[dependency.CLSIDName.Trim()].ClassIDValue;
                                dependency.Comment = _moduleCLSIDs[dependency.CLSIDName.Trim()].Comment;
                            }
                        }
                    }
                }

                if (ltbl.Type.Contains("PrivLevel"))
                {
                    _legacyPrivileges = new LegacyPrivileges(ltbl);
                    foreach (Privilege privilege in _legacyPrivileges.LegacyPrivilegeList)
                    {
                        // Privileges without a CLSID are filled by GetPrivilegeDetails, which
                        // leaves both value and comment empty when the name is unknown.
                        if (string.IsNullOrEmpty(privilege.PrivilegeCLSID))
                        {
                            string value, comment;
                            GetPrivilegeDetails(privilege.PrivilegeName, out value, out comment);
                            privilege.PrivilegeCLSID = value;
                            privilege.PrivilegeComment = comment;
                        }
                    }
                }
                if (ltbl.Type.Contains("ACL_Grant"))
                {
                    AccessControl accessControl = new AccessControl(ltbl);
                    // Goes through AddAccessControl so duplicate ACL entries in the code are
                    // dropped, while the parsed table stays in _luaTables.
                    AddAccessControl(accessControl, false);
                }
            }

            foreach (Applet applet in this._applets)
            {
                ModRes res;
                // Each applet's resources are read at fixed offsets from its BaseId: 0 is the
                // name, 4 the menu string, 6 the display list, and the XmlConstants offsets are
                // the images.
                if (this.GetAppletResources(applet.BaseId, 0, out res))
                {
                    applet.Name = res.Data;
                }
                if (this.GetAppletResources(applet.BaseId, XmlConstants.APPLET_ICON_OFFSET, out res))
                {
                    string resType = res.Source.Trim();
                    // Image resources with source "hex" keep their raw data and set the matching
                    // hex flag. Other image resources are resolved to a file path by GetImagePath.
                    if (resType.ToLower().Equals("hex"))
                    {
                        applet.IsIconHex = true;
                        applet.AppletIcon = res.Data;
                    }
                    else
                    {
                        applet.AppletIcon = GetImagePath(res.Data);
                    }
                }
                if (this.GetAppletResources(applet.BaseId, XmlConstants.APPLET_IMAGE_OFFSET, out res))
                {
                    string resType = res.Source.Trim();
                    if (resType.ToLower().Equals("hex"))
                    {
                        applet.IsImageHex = true;
                        applet.AppletImage = res.Data;
                    }
                    else
                    {
                        applet.AppletImage = GetImagePath(res.Data);
                    }
                }
                if (this.GetAppletResources(applet.BaseId, XmlConstants.APPLET_THUMB_OFFSET, out res))
                {
                    string resType = res.Source.Trim();
                    if (resType.ToLower().Equals("hex"))
                    {
                        applet.IsThumbHex = true;
                        applet.AppletThumb = res.Data;
                    }
                    else
                    {
                        applet.AppletThumb = GetImagePath(res.Data);
                    }
                }
                if (this.GetAppletResources(applet.BaseId, 4, out res))
                {
                    applet.MenuString = res.Data;
                }
                if (this.GetAppletResources(applet.BaseId, 6, out res))
                {
                    if (res != null && res.Data != null)
                    {
                        // The display resource is a ';'-separated list, and each segment becomes a
                        // Display, so "a;b" yields two displays. The resource is flagged as a
                        // display so that re-encoding skips it.
                        string[] displays = res.Data.Split(';');
                        foreach (string display in displays)
                        {
                            applet.Displays.Add(new Display(display));                           
                        }
                        res.IsDisplay = true;
                    }
                }
                if (this.GetAppletResources(applet.BaseId, XmlConstants.APPLET_XLARGE_IMAGE_OFFSET, out res))
                {
                    string resType = res.Source.Trim();
                    if (resType.ToLower().Equals("hex"))
                    {
                        applet.IsXLargeImageHex = true;
                        applet.AppletXLargeImage = res.Data;
                    }
                    else
                    {
                        applet.AppletXLargeImage = GetImagePath(res.Data);
                    }
                }
                foreach (Notifier notifier in notifiers)
                {
                    // A notifier attaches to every applet whose class name or class value equals
                    // its CLSNotify, ignoring case.
                    if (string.Equals(notifier.CLSNotify, applet.ClassIdName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(notifier.CLSNotify, applet.ClassIdValue, StringComparison.OrdinalIgnoreCase))
                    {
                        applet.Notifiers.Add(notifier);
                    }
                }
            }

            // Second resolution pass for exported classes that are still without a CLSID after the
            // table loop.
            foreach (ExportedClass eclass in _exportedClasses)
            {
                // Covers exported classes still without a CLSID after the table loop, for example
                // when a class table was read before the declarations it depends on were in place.
                if (string.IsNullOrEmpty(eclass.CLSID))
                {
                    if (_declarations.ContainsKey(eclass.ClsidName.Trim()))
                    {
                        eclass.CLSID = _declarations[eclass.ClsidName.Trim()];
                    }
                    if (_localDeclarations.ContainsKey(eclass.ClsidName.Trim()))
                    {
                        eclass.CLSID = _localDeclarations[eclass.ClsidName.Trim()];
                    }                    
                    else if (_moduleCLSIDs.ContainsKey(eclass.ClsidName))
                    {
                        eclass.CLSID = _moduleCLSIDs[eclass.ClsidName].ClassIDValue;
                    }
                }
            }

            //Code clean-up. Removes all the system resources for which the CLSID is not in any applet or class ID.
            //Needed for the cleaning up of code after addition/removal of applets
            List<SysRsc> removeSysRscList = new List<SysRsc>();
            // Candidates are collected first and removed afterwards, because RemoveSystemResource
            // changes _systemResources, which cannot be altered while it is being enumerated.
            foreach (SysRsc sysRsc in _systemResources)
            {
                if (!sysRsc.IsLicenseResource()
                    && CLSIDNotInAppletOrClass(sysRsc.Data))
                {
                    removeSysRscList.Add(sysRsc);
                }
            }
            foreach (SysRsc sysRsc in removeSysRscList)
            {
                RemoveSystemResource(sysRsc);
            }
            // The new-function list must be built before file lookup and write-back, and class-ID
            // pruning runs last so that it also sees the system resources removed above.
            FormNewFuncList();
            UpdateNewFuncFileNames();
            UpdateNewFuncFileNamesInResources();
            CleanUpUnusedIDsFromModuleClassIDList();
            string message = string.Empty;
            
            // Raised on every load, when a handler is subscribed.
            UnusedIncludesStatusChangedEvent?.Invoke( HasUnusedIncludeFiles(out message), message);
            // Loading always reports success.
            return true;
        }
        /// <summary>
        /// status is true when at least one include file is unused, and message then lists those
        /// files.
        /// </summary>
        public delegate void UnusedIncludesStatusChangedEventHandler(bool status, string message);

        #endregion CIF-Module

        #region ClassIds related code

        public void RemoveClassIDFromIDList(string classIDName, bool isPrivilege)
        {
            Privilege builtInPrivilege = null;
            // The built-in privilege path applies only when the caller says the name is a
            // privilege and it is in the built-in list.
            bool isABuiltInPrivilege = isPrivilege ? IsABuiltInPrivilege(classIDName, out builtInPrivilege) : false;
            if (isABuiltInPrivilege)
            {
                if (string.IsNullOrEmpty(classIDName))
                {
                    return;
                }//only used in case of legaccy privileges that are built in.
                else if (IsABuiltInPrivilege(classIDName, out builtInPrivilege))
                {
                    // Applet.Privileges is searched with Contains, which on a string is a
                    // substring match; for example "PRIV" counts as in use when an applet lists
                    // "PRIV_X".
                    bool isInUse = false;
                    //checking for built in privileges whether they are being used as a member of the list of privileges in an applet.
                    //because the built in class will automatically get added to the list of declarations.
                    foreach (Applet applet in _applets)
                    {
                        if (applet.Privileges.Contains(classIDName))
                        {
                            isInUse = true;
                            break;
                        }
                    }
                    //Removing unwanted built in privileges which were not in use in the file.
                    if (!isInUse)
                    {
                        // Built-in privileges live in _declarations rather than _moduleCLSIDs, so
                        // that is where an unused one is removed.
                        _declarations.Remove(classIDName);
                    }
                }
                return;
            }
            else
            {
                // A class ID is dropped only when no applet, class, dependency, privilege, access
                // group or system resource still names it. Each removal re-checks the unused
                // includes and raises the event for any subscriber.
                if (!IsIDInUse(classIDName))
                {
                    // The event is raised only when an entry was actually removed, because only
                    // then can an include file have become unused.
                    if (_moduleCLSIDs.ContainsKey(classIDName))
                    {
                        _moduleCLSIDs.Remove(classIDName);
                        string message = string.Empty;
                        bool status = HasUnusedIncludeFiles(out message);

                        this.UnusedIncludesStatusChangedEvent?.Invoke(status, message);
                    }
                }
            }
        }

        public void RemoveNewFuncFromList(string functionName)
        {
            // The entry is kept while any applet or exported class still names the function.
            if (!IsNewFuncNameInUse(functionName))
            {
                if (_newFuncs.ContainsKey(functionName))
                {
                    _newFuncs.Remove(functionName);
                }
            }
        }
        public void UpdateNewFuncList(string functionName, string fileName)
        {
            // Inserts the file for a new function name or replaces the file of an existing one.
            if (!_newFuncs.ContainsKey(functionName))
            {
                _newFuncs.Add(functionName, fileName);
            }
            else
            {
                _newFuncs[functionName] = fileName;
            }
        }
        #endregion ClassIds related code

        public void DeleteIncludeDirectory(string directory, bool userInitiatedDelete)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }
            string fullPath = directory;
            string compareWithPath = directory;
            // A relative path is made absolute against the CIF directory. Because Path.GetFullPath
            // resolves against the process current directory, that directory is switched to the
            // CIF folder and then restored.
            if (!Path.IsPathRooted(directory))
            {
                string path = Path.GetDirectoryName(this.CIFFilePath);
                if (string.IsNullOrEmpty(path))
                {
                    path = Directory.GetCurrentDirectory();
                }

                string oldPath = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(path);
                fullPath = Path.GetFullPath(directory);
                Directory.SetCurrentDirectory(oldPath);
                //If it is not rooted then it will either be a file name or a directory name
                //equals check is enough
            }
            else
            {
                // An absolute path is also turned into its relative form, so the entry is found
                // whichever form it was stored under.
                compareWithPath = SystemUtilities.GetRelativePath(Path.GetDirectoryName(this.CIFFilePath), compareWithPath);
            }
            directory = string.Empty;
            // The stored key is looked up first as the full path, then as the compared form; if
            // neither is present, nothing happens.
            if (_includeDirectories.ContainsKey(fullPath))
            {
                directory = fullPath; //Even if relative path is passed, it will remove from the list that contains full path
            }
            else if (_includeDirectories.ContainsKey(compareWithPath))
            {
                directory = compareWithPath;
            }
            if (!string.IsNullOrEmpty(directory))
            {
                bool reallyDelete = true;
                // An automatic removal keeps directories the user added, and also keeps a
                // directory while any include file exists in it.
                if (!userInitiatedDelete)
                {
                    if (_includeDirectories[directory] == true)
                    {
                        reallyDelete = false;// Since this directory was added by the user, it has to be removed only when the user initiates it.
                    }
                    else
                    {
                        string fileTocheck;
                        foreach (string file in _includeFiles)
                        {
                            fileTocheck = Path.Combine(fullPath, file);
                            if (System.IO.File.Exists(fileTocheck))
                            {
                                reallyDelete = false;
                                break;
                            }
                        }
                    }
                }
                if (reallyDelete)
                {
                    _includeDirectories.Remove(directory);
                    _updated = true;
                }
            }    
        }
        public bool AreAllValidResources(out string errorCode)
        {
            errorCode = string.Empty;
            if (_declarations != null)
            {
                // Every "0x"-prefixed declaration value must consist of hex digits after the
                // prefix; for example "0x1G" fails and names its key in errorCode.
                foreach (string key in _declarations.Keys)
                {
                    string valueToCheck = _declarations[key].Trim();
                    if (valueToCheck.StartsWith("0X", StringComparison.OrdinalIgnoreCase))
                    {
                        string onlyValue = valueToCheck.Remove(0, 2);
                        if (!StringUtilities.IsAllHexDigits(onlyValue))
                        {
                            errorCode = string.Format(Resources.errInvaliHexData, key);
                            return false;
                        }
                    }
                }
            }

            if (_includeFiles != null)
            {
                // Include files and directories are passed through Path methods only to see
                // whether they throw. Any exception marks the entry invalid and returns its
                // formatted error.
                foreach (string include in _includeFiles)
                {
                    try
                    {
                        Path.GetFileName(include);
                    }
                    catch
                    {
                        errorCode = string.Format(Resources.errInvalidIncludeFile, include);
                        return false;
                    }
                }
            }
            if (_includeDirectories != null)
            {
                foreach (string includeDirectory in _includeDirectories.Keys)
                {
                    try
                    {
                        Path.GetDirectoryName(includeDirectory);
                    }
                    catch
                    {
                        errorCode = string.Format(Resources.errInvalidIncludeDirectory, includeDirectory);
                        return false;
                    }
                }
            }
            // When those checks pass, the final answer and errorCode come from CifCarValidator
            // over the module's tables.
            return CifCarValidator.AreAllValidContents(false, _luaTables, this, out errorCode);
        }

        public bool AreAllIncludePathsReachable(out string invalidPaths)
        {
            invalidPaths = string.Empty;
            bool allFine = true;
            string pathOfCIF = string.Empty;
            // Relative include files are looked for under the CIF directory, or under the current
            // directory for a CIF file that has no path yet.
            if (_cifFilePath != null)
            {
                pathOfCIF = Path.GetDirectoryName(_cifFilePath);
            }
            else
            {
                pathOfCIF = Directory.GetCurrentDirectory(); //When the CIF file has been newly created
            }
            string resolvedPath;
            foreach (string directory in _includeDirectories.Keys)
            {
                resolvedPath = directory;
                try
                {
                    // Relative directories are resolved against the CIF path. Each missing or
                    // unresolvable directory is appended as "  -  name" on its own line, and the
                    // check continues.
                    if (!Path.IsPathRooted(directory))
                    {
                        resolvedPath = SystemUtilities.ResolvePath(this._cifFilePath, directory);
                    }
                    if (!(Directory.Exists(resolvedPath)))
                    {
                        invalidPaths += "  -  " + directory + "\n";
                        allFine = false;
                    }
                }
                catch
                {
                    invalidPaths += "  -  " + directory + "\n";
                    allFine = false;
                }
            }
            string includeFileInCIFFolder;
            bool existsInSystemIncludes;
            List<string> directoriesToSearch;
            string directoryToSearch;
            string pathToSearch;
            foreach (string includeFile in _includeFiles)
            {
                try
                {
                    // A file is reachable when it exists as given, in the CIF folder, or in any
                    // system or project include directory. Only when all of these fail is it
                    // listed.
                    if (!System.IO.File.Exists(includeFile))
                    {
                        includeFileInCIFFolder = System.IO.Path.Combine(pathOfCIF, includeFile);
                        if (!System.IO.File.Exists(includeFileInCIFFolder))
                        {
                            existsInSystemIncludes = false;
                            directoriesToSearch = new List<string>(this._systemIncludeDirectories);
                            directoriesToSearch.AddRange(_includeDirectories.Keys);
                            foreach (string directory in directoriesToSearch)
                            {
                                try
                                {
                                    directoryToSearch = directory;
                                    if (!Path.IsPathRooted(directory))
                                    {
                                        directoryToSearch = SystemUtilities.ResolvePath(this._cifFilePath, directory);
                                    }
                                    if (Directory.Exists(directoryToSearch))
                                    {
                                        pathToSearch = System.IO.Path.Combine(directoryToSearch, includeFile);
                                        if (File.Exists(pathToSearch))
                                        {
                                            existsInSystemIncludes = true;
                                            break;
                                        }
                                    }
                                }
                                catch
                                {

                                }

                            }
                            if (!existsInSystemIncludes)
                            {
                                invalidPaths += "  -  " + includeFile + "\n";
                                allFine = false;
                            }
                        }
                    }
                }
                catch
                {
                    // An exception adds the file to the list and fails the check.
                    invalidPaths += "  -  " + includeFile + "\n";
                    allFine = false;
                }
            }
            return allFine;
        }
        #region Private Code

        private void UpdateBuiltInPrivilegeValueIfModified()
        {
            if (_declarations == null)
            {
                return;
            }
            // The keys are copied because assigning through the indexer while enumerating Keys
            // would invalidate the enumerator.
            string[] keysCopy = new string[_declarations.Keys.Count];
            _declarations.Keys.CopyTo(keysCopy, 0);
            string value;
            Privilege builtInInstance;
            foreach (string key in keysCopy)
            {
                value = _declarations[key];
                builtInInstance = null;
                if (this.IsABuiltInPrivilege(key, out builtInInstance) &&
                    !string.Equals(value, builtInInstance.PrivilegeCLSID, StringComparison.OrdinalIgnoreCase))
                {
                    _declarations[key] = builtInInstance.PrivilegeCLSID;
                }
            }
        }

        private bool IsABuiltInPrivilege(string privilegeName, out Privilege privilegeInstance)
        {
            // Matches the name against the built-in privilege list, ignoring case. The list is
            // fetched again on every call.
            List<Privilege> builtInPrivileges = ModuleBuitInItems.GetBrewPrivileges();
            privilegeInstance = builtInPrivileges.Find(
                delegate(Privilege instance)
                {
                    return string.Equals(instance.PrivilegeName, privilegeName, StringComparison.OrdinalIgnoreCase);
                });
            if (privilegeInstance != null)
            {
                return true;
            }
            return false;
        }

        private void FormNewFuncList()
        {
            // Rebuilt from scratch, with applets first. When an applet and a class share a
            // function name, the applet's file is the one kept.
            _newFuncs.Clear();
            foreach (Applet applet in _applets)
            {
                if (!string.IsNullOrEmpty(applet.NewFunc) && !_newFuncs.ContainsKey(applet.NewFunc))
                {
                    _newFuncs.Add(applet.NewFunc, applet.NewFuncFile);
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                if (!string.IsNullOrEmpty(exClass.NewFunc) && !_newFuncs.ContainsKey(exClass.NewFunc))
                {
                    _newFuncs.Add(exClass.NewFunc, exClass.NewFuncFile);
                }
            }
        }

        private void UpdateNewFuncFileNames()
        {
            // The keys are copied because values are assigned inside the loop.
            string[] keys = new string[_newFuncs.Keys.Count];
            _newFuncs.Keys.CopyTo(keys, 0);
            
            foreach (string key in keys)
            {
                // Only functions without a known file are searched. For each include file the
                // search tries the name as given, then the same name in the CIF folder, then the
                // first match in each include directory.
                if (string.IsNullOrEmpty(_newFuncs[key]))
                {
                    foreach (string include in _includeFiles)
                    {   
                        //Search all the file directories (CIF directory and Include)                                             
                        if (System.IO.File.Exists(include) && IsFunctionDeclaredInFile(key, include))
                        {
                            _newFuncs[key] = include;
                        }
                        else
                        {
                            string cifPath = string.Empty;
                            if (!string.IsNullOrEmpty(_cifFilePath))
                            {
                                cifPath = Path.GetDirectoryName(this._cifFilePath);
                            }

                            if (!string.IsNullOrEmpty(cifPath))
                            {
                                string fileInCIFDir = Path.Combine(cifPath, include);
                                if (System.IO.File.Exists(fileInCIFDir) && IsFunctionDeclaredInFile(key, fileInCIFDir))
                                {                                    
                                    _newFuncs[key] = fileInCIFDir;
                                }
                                else
                                {
                                    // Relative include directories are resolved against the CIF
                                    // folder by switching the current directory, which is restored
                                    // after the directory loop.
                                    string oldPath = Directory.GetCurrentDirectory();
                                    Directory.SetCurrentDirectory(cifPath);
                                    foreach (string dir in _includeDirectories.Keys)
                                    {
                                        string fullPathToDir = dir;
                                        if (!Path.IsPathRooted(dir))
                                        {
                                            fullPathToDir = Path.GetFullPath(dir);
                                        }
                                        if (Directory.Exists(fullPathToDir))
                                        {
                                            string[] fileNames = Directory.GetFiles(fullPathToDir, include, SearchOption.TopDirectoryOnly);
                                            foreach (string fileName in fileNames)
                                            {
                                                if (IsFunctionDeclaredInFile(key, fileName))
                                                {
                                                    _newFuncs[key] = fileName;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(_newFuncs[key]))
                                        {
                                            break;
                                        }
                                    }
                                    Directory.SetCurrentDirectory(oldPath);
                                }
                            }
                            
                        }
                        
                        
                    }
                }
            }
        }

        private void UpdateNewFuncFileNamesInResources()
        {
            foreach (Applet applet in _applets)
            {
                // Applets and classes get a file only when they have none yet, so file names that
                // were given explicitly are preserved.
                if (!string.IsNullOrEmpty(applet.NewFunc) && string.IsNullOrEmpty(applet.NewFuncFile) && _newFuncs.ContainsKey(applet.NewFunc))
                {
                    applet.NewFuncFile = _newFuncs[applet.NewFunc];
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                if (!string.IsNullOrEmpty(exClass.NewFunc) && string.IsNullOrEmpty(exClass.NewFuncFile) && _newFuncs.ContainsKey(exClass.NewFunc))
                {
                    exClass.NewFuncFile = _newFuncs[exClass.NewFunc];
                }
            }
        }

        /// <summary>
        /// Determines whether the given function is declared in the file
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsFunctionDeclaredInFile(string functionName, string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }

            // This is a plain text search of the whole file: the function is found when it appears
            // with a space on both sides or a space before and "(" after. For example, " Foo_New("
            // matches, while the same name at the start of a line does not.
            string fileContent = System.IO.File.ReadAllText(fileName);
            functionName = functionName.Trim();
            functionName = " " + functionName + " ";
            if (fileContent.Contains(functionName))
            {
                return true;
            }
            functionName = functionName.Trim();
            functionName = " " + functionName + "(";
            if (fileContent.Contains(functionName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the resources of type MimeType associated with the Handler class with given ID
        /// </summary>
        /// <param name="handlerClassID"></param>
        /// <param name="id">if the value is true then the handlerClassID parameter is the hex value</param>
        private void RemoveMimeTypeWithHandlerID(string handlerClassID,bool id)
        {
            List<SysRsc> tobeRemoved = new List<SysRsc>();
            string classId=handlerClassID;
            if (handlerClassID.ToUpper().StartsWith("0X"))
            {
                classId = StringUtilities.GetValueFromString(handlerClassID).ToString();
            }
            foreach (SysRsc sysRsc in _systemResources)
            {
                // Matches Data against the handler text, ignoring case. When id is true it also
                // compares numeric forms, so a "0x"-prefixed value and its decimal form both
                // match.
                if (string.Equals(sysRsc.Data, handlerClassID, StringComparison.OrdinalIgnoreCase))
                {
                    tobeRemoved.Add(sysRsc);
                    _luaTables.Remove(sysRsc.ResourceTable);
                }
                if (id)
                {
                    string existclassId = sysRsc.Data;
                    if (sysRsc.Data.ToUpper().StartsWith("0X"))
                    {
                        existclassId = StringUtilities.GetValueFromString(sysRsc.Data).ToString();
                    }
                    if (string.Equals(existclassId, classId, StringComparison.OrdinalIgnoreCase))
                    {
                        tobeRemoved.Add(sysRsc);
                        _luaTables.Remove(sysRsc.ResourceTable);
                    }
                }


            }
            // Removal happens after the scan so _systemResources is not changed while it is
            // enumerated. Each removed Type then has its class ID released if nothing else uses
            // it.
            foreach (SysRsc sysRsc in tobeRemoved)
            {
                _systemResources.Remove(sysRsc);
                RemoveClassIDFromIDList(sysRsc.Type, false);
            }
        }

        private bool AppletExported(Applet applet)
        {
            foreach (ExportedClass exportedClass in _exportedClasses)
            {
                // An applet counts as exported when a class has the same class name or the same
                // class ID string, ignoring case.
                if (string.Equals(exportedClass.ClsidName, applet.ClassIdName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(exportedClass.CLSID, applet.ClassIdValue, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ExportedClassFromApplet(ExportedClass exportedClass)
        {
            foreach (Applet applet in _applets)
            {
                // The reverse check: an exported class comes from an applet when their names or ID
                // strings match.
                if (string.Equals(exportedClass.ClsidName, applet.ClassIdName, StringComparison.OrdinalIgnoreCase) 
                    || string.Equals(exportedClass.CLSID, applet.ClassIdValue, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Converts the CIF-Module to the CIF code
        /// </summary>
        private void FromModuleToCode()
        {
            string declareCode = string.Empty;

            string includeFile, extension, data;
            foreach (string includes in _includeFiles)
            {
                includeFile = includes;
                extension = Path.GetExtension(includeFile);
                // Include lines for ".idl" files are written with a ".h" extension, so "a.idl"
                // becomes include "a.h".
                if (string.Equals(extension, ".idl", StringComparison.OrdinalIgnoreCase))
                {
                    includeFile = Path.ChangeExtension(includeFile, ".h");
                }
                data = "include \"" + includeFile + "\"\r\n";
                declareCode += data;
            }
            // Each Trim collapses trailing breaks, so sections are separated by a single line
            // break and a missing section adds no extra blank lines.
            declareCode = declareCode.Trim() + "\r\n";
            string includeDirectory;
            foreach (string includeDir in _includeDirectories.Keys)
            {
                includeDirectory = "-- Include Directory = " + includeDir;
                declareCode = declareCode + "\r\n" + includeDirectory;
            }
            declareCode = declareCode.Trim() + "\r\n";
            string dec;
            // Only _declarations is written back as "--Declare" lines; _localDeclarations is not
            // written here.
            foreach (KeyValuePair<string, string> pair in _declarations)
            {
                dec = pair.Key + " = " + pair.Value + " --Declare";
                declareCode = declareCode + "\r\n" + dec;
            }
            declareCode = declareCode.Trim() + "\r\n";
            // Tables follow in _luaTables order, each starting on a new line, and the result
            // replaces _cifCode.
            foreach (LuaTable table in _luaTables)
            {
                declareCode += "\r\n";
                declareCode += table.TableCode;
            }
            _cifCode = declareCode;
        }

        private string GetImagePath(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }
                string filePath = fileName;
                // A path is resolved by checking it as given, then relative to the CIF folder,
                // then in each include directory as stored. The first file that exists is
                // returned.
                if (!File.Exists(filePath))
                {
                    //If the data of the resource is relative, the file path is appended to the path where the CIF file is present
                    string path = string.Empty;
                    if (!string.IsNullOrEmpty(_cifFilePath))
                    {
                        path = Path.GetDirectoryName(_cifFilePath);
                        filePath = Path.Combine(path, fileName);
                    }
                    if (!File.Exists(filePath))
                    {
                        foreach (string directoryPath in _includeDirectories.Keys)
                        {
                            filePath = Path.Combine(directoryPath, fileName);
                            if (File.Exists(filePath))
                            {
                                return filePath;
                            }
                        }
                        // When include directories exist but none holds the file, a "File not
                        // found " message is returned in place of a path. With no include
                        // directories, or after an exception, the result is null.
                        if (_includeDirectories.Count > 0)
                        {
                            return "File not found " + fileName;
                        }
                    }
                    else
                    {
                        return filePath;
                    }
                }
                else
                {
                    return filePath;
                }
            }
            catch
            {
            }
            //If State is not correctly setup, it can break at the loading of a CIF file. To avoid that the default code is move it inside the try catch block
            return null;
        }

        private void GetPrivilegeDetails(string privilegeName, out string privilegeID, out string privilegeComment)
        {
            // Lookup order is module class IDs, then built-in privileges (each giving a value and
            // a comment), then declarations and local declarations (value only). Both outputs stay
            // empty when the name matches nothing.
            privilegeName = privilegeName.Trim();
            privilegeID = string.Empty;
            privilegeComment = string.Empty;
            if (!string.IsNullOrEmpty(privilegeName))
            {
                if (_moduleCLSIDs.ContainsKey(privilegeName))
                {
                    privilegeID = _moduleCLSIDs[privilegeName].ClassIDValue;
                    privilegeComment = _moduleCLSIDs[privilegeName].Comment;
                    return;
                }

                List<Privilege> privileges = ModuleBuitInItems.GetBrewPrivileges();
                foreach (Privilege privilege in privileges)
                {
                    if (privilegeName.Equals(privilege.PrivilegeName, StringComparison.OrdinalIgnoreCase))
                    {
                        privilegeID = privilege.PrivilegeCLSID;
                        privilegeComment = privilege.PrivilegeComment;
                        return;
                    }
                }
                //Finally if all goes false, it should be a dependency/exported class id.
                if (_declarations.ContainsKey(privilegeName))
                {
                    privilegeID = _declarations[privilegeName];
                    return;
                }
                if (_localDeclarations.ContainsKey(privilegeName))
                {
                    privilegeID = _localDeclarations[privilegeName];
                }
            }
        }

        /// <summary>
        /// Returns all the module resources with the given base id
        /// </summary>
        /// <param name="baseId"></param>
        /// <param name="id"></param>
        /// <param name="returnRes"></param>
        /// <returns></returns>
        private bool GetAppletResources(int baseId, int id, out ModRes returnRes)
        {
            // For example, base 40 and offset 6 look for ID 46. The first resource with that
            // numeric ID is returned, whatever its type; null IDs are skipped.
            int resId = baseId + id;
            foreach (ModRes resource in _moduleResources)
            {
                if ((resource.ID != null) && (StringUtilities.GetValueFromString(resource.ID) == resId))
                {                    
                    returnRes = resource;
                    return true;
                }
            }
            returnRes = null;
            return false;
        }

        /// <summary>
        /// Returns the Lua tables from the CIF file
        /// It also gets the include files, include directories and returns all the CLSIDs and privilege IDs of the module files
        /// </summary>
        /// <param name="code"></param>
        private void GetLuaTables(string code)
        {
            // Declarations and class IDs are rebuilt from the code. Only automatic include
            // directories are removed, and they are collected first because the dictionary cannot
            // change while it is enumerated.
            _moduleCLSIDs.Clear();
            _declarations.Clear();
            _localDeclarations.Clear();
            List<string> delFromlist = new List<string>();
            foreach (string includeDir in _includeDirectories.Keys)
            {
                if (_includeDirectories[includeDir] == false)
                {
                    delFromlist.Add(includeDir);
                }

            }
            foreach (string del in delFromlist)
            {
                _includeDirectories.Remove(del);
            }

            List<LuaTable> tableList;
            List<string> includeFileList;
            List<string> includeDirList;
            Dictionary<string, string> dec;            
            Dictionary<string, string> localDec;
            bool changedToNewFormat;
            CIFCodeParser.ParseCode(code, out tableList, out includeFileList, out includeDirList, out dec, out localDec, out changedToNewFormat, true);
            // The tables are appended to a list the caller has already cleared. Include files and
            // directories go through the Add methods, so paths are split and duplicates are
            // dropped.
            _luaTables.AddRange(tableList);
            foreach (string file in includeFileList)
            {
                AddIncludeFile(file);
            }
            foreach (string directory in includeDirList)
            {
                AddIncludeDirectory(directory, false);
            }
            // When a key appears twice, the first value is kept.
            foreach (string key in dec.Keys)
            {
                if (!_declarations.ContainsKey(key))
                {
                    _declarations.Add(key, dec[key]);
                }
            }
            foreach (string key in localDec.Keys)
            {
                if (!_localDeclarations.ContainsKey(key))
                {
                    _localDeclarations.Add(key, localDec[key]);
                }
            }
            // When the parser reports that the code was converted to the new format, both the
            // document and the module are marked changed so the converted form gets saved.
            if (changedToNewFormat)
            {
                this._brewDocument.IsDirty = true;
                this._updated = true;
            }
            // Every include file is scanned for class IDs. A file that fails to scan is skipped
            // without stopping the load.
            foreach (string includeFile in _includeFiles)
            {
                try
                {
                    GetAllAppletCLSID(includeFile);                                        
                }
                catch
                {

                }                                   
            }
        }

        /// <summary>
        /// Used to get the all CLSIDs and the Privileges declared in the Include files and the references Include file
        /// </summary>
        /// <param name="includeFile"></param>
        private void GetAllAppletCLSID(string includeFile)
        {
            // Scans the name as given, then the name under the CIF folder, then every matching
            // file in the system and project include directories.
            GetAppletIdFromBidFile(includeFile);
            string path = string.Empty;
            if (_cifFilePath != null)
            {
                path = Path.GetDirectoryName(_cifFilePath);
                // A CIF path whose directory cannot be determined stops the search after the first
                // lookup.
                if (path == null)
                {
                    return;
                }
            }
            else
            {
                path = Directory.GetCurrentDirectory(); //When the CIF file has been newly created
            }
            string ownPath = Path.Combine(path, includeFile);
            GetAppletIdFromBidFile(ownPath);
            string oldDir = Directory.GetCurrentDirectory();
            // The current directory is switched to the CIF folder so that Path.GetFullPath
            // resolves relative include directories against it, and it is restored after the loop.
            if (!string.Equals(path, oldDir, StringComparison.OrdinalIgnoreCase))
            {
                Directory.SetCurrentDirectory(path);
            }
            List<string> directoriesToSearch = new List<string>(this._systemIncludeDirectories);
            directoriesToSearch.AddRange(_includeDirectories.Keys);
            string directoryToSearch;
            foreach (string includeDir in directoriesToSearch)
            {
                directoryToSearch = includeDir;
                try
                {
                    if (!Path.IsPathRooted(includeDir))
                    {
                        directoryToSearch = Path.GetFullPath(includeDir);
                    }
                    
                    if (Directory.Exists(directoryToSearch))
                    {
                        string[] fileNames = Directory.GetFiles(directoryToSearch, includeFile, SearchOption.TopDirectoryOnly);
                        foreach (string fileName in fileNames)
                        {
                            GetAppletIdFromBidFile(fileName);
                        }
                    }
                }
                catch
                {

                }                
            }
            if (!string.Equals(path, oldDir, StringComparison.OrdinalIgnoreCase))
            {
                Directory.SetCurrentDirectory(oldDir);
            }
        }

        /// <summary>
        /// Used to get CLSIDs & Privilege IDs declared in a file (BID file)
        /// </summary>
        /// <param name="includeFile"></param>
        private void GetAppletIdFromBidFile(string includeFile)
        {
            object returnObj = _moduleCLSIDs;
            List<string> keywords = new List<string>();
            keywords.Add("AEEPRIVID");
            keywords.Add("AEECLSID");
            keywords.Add("AEEGROUPID");
            // The current dictionary is passed in by reference together with the three keywords.
            // On success, the object the parser returns replaces _moduleCLSIDs; on failure the
            // dictionary is kept as it was.
            bool status = ClassIDParser.GetClassIDsFromFile(includeFile, ref returnObj, keywords, ListType.Module);
            if (status == true)
            {
                if (returnObj != null)
                {
                    _moduleCLSIDs = returnObj as Dictionary<string, ClassIDInfo>;
                }
            }
        }

        /// <summary>
        /// Returns the resource of the file resources (ModRes)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetModRes(int id, ushort type)
        {
            if (_moduleResources == null)
            {
                _moduleResources = new List<ModRes>();
            }
            bool found = false;
            ModRes updateRes = null;
            foreach (ModRes moduleRes in _moduleResources)
            {
                // Like SetModRes, but resources with a null ID are skipped, and an empty string is
                // returned when none matches.
                if (moduleRes.ID != null && (StringUtilities.GetValueFromString(moduleRes.ID.Trim()) == id) && (moduleRes.ResourceType == type))
                {
                    found = true;
                    updateRes = moduleRes;
                    break;
                }
            }
            if (found && updateRes != null)
            {
                return updateRes.Data;
            }
            return string.Empty;
        }

        private void ModifyResourceEncoding()
        {
            foreach (ModRes resource in _moduleResources)
            {
                // Display strings keep their own encoding; every other string resource takes the
                // current module encoding.
                if (resource.IsString && !resource.IsDisplay)
                {
                    resource.Encoding = string.Format("0x{0:X2}", _encoding);
                }
            }
        }

        private void SetDisplayModRes(Applet applet)
        {
            int id = applet.BaseId + 6;
            string data = string.Empty;
            // Joins the displays with ';' into the resource at BaseId + 6, the same offset
            // FromCodeToModule reads. An empty list writes an empty string rather than removing
            // the resource.
            for (int i = 0; i < applet.Displays.Count; i++)
            {
                data += applet.Displays[i].DisplayToString();
                if (i != applet.Displays.Count - 1)
                {
                    data += ";";
                }
            }
            this.SetModRes(id, XmlConstants.StringType, data);
        }

        private bool CLSIDNotInAppletOrClass(string clsid)
        {
            string classId = clsid;
            // The CLSID is compared by applet or class name and by numeric value, with "0x" values
            // converted as in AddApplet. It returns true only when no applet and no exported class
            // matches.
            if (clsid.ToUpper().StartsWith("0X"))
            {
                classId = StringUtilities.GetValueFromString(clsid).ToString();
            }
            foreach (Applet applet in _applets)
            {
                string appletClassId = applet.ClassIdValue;
                if (applet.ClassIdValue.ToUpper().StartsWith("0X"))
                {
                    appletClassId = StringUtilities.GetValueFromString(applet.ClassIdValue).ToString();
                }
                if (string.Equals(applet.ClassIdName, clsid, StringComparison.OrdinalIgnoreCase) 
                    || string.Equals(appletClassId, classId, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                string existClsid = exClass.CLSID;
                if (exClass.CLSID.ToUpper().StartsWith("0X"))
                {
                    existClsid = StringUtilities.GetValueFromString(exClass.CLSID).ToString();
                }
                if (string.Equals(exClass.ClsidName, clsid, StringComparison.OrdinalIgnoreCase) 
                    || string.Equals(existClsid, classId, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsIDInUse(string classID)
        {
            // Checks, case-sensitively, applet class names and comma-separated privilege lists,
            // exported classes, dependencies, legacy privileges, access-right groups and system
            // resource Types. The privilege entries are not trimmed, so "A, B" yields " B".
            foreach (Applet applet in _applets)
            {
                if (string.Equals(applet.ClassIdName, classID))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(applet.Privileges))
                {
                    string[] privs = applet.Privileges.Split(',');
                    foreach (string priv in privs)
                    {
                        if (string.Equals(priv, classID))
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                if (string.Equals(exClass.ClsidName, classID))
                {
                    return true;
                }
            }
            if (_dependencies != null && _dependencies.DependencyList != null)
            {
                foreach (Dependency dependency in _dependencies.DependencyList)
                {
                    if (string.Equals(dependency.CLSIDName, classID))
                    {
                        return true;
                    }
                }
            }
            if (_legacyPrivileges != null && _legacyPrivileges.LegacyPrivilegeList != null)
            {
                foreach (Privilege privilege in _legacyPrivileges.LegacyPrivilegeList)
                {
                    if (string.Equals(privilege.PrivilegeName, classID))
                    {
                        return true;
                    }
                }
            }
            foreach (AccessControl ac in _accessControls)
            {
                foreach (AccessRight right in ac.AccessRights)
                {
                    foreach (string grp in right.Group)
                    {
                        if (string.Equals(grp, classID))
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (SysRsc resource in _systemResources)
            {
                if (string.Equals(resource.Type, classID))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsNewFuncNameInUse(string functionName)
        {
            // A null or empty name is never in use. Otherwise the name is compared exactly,
            // case-sensitively, with each applet's and class's NewFunc.
            if (string.IsNullOrEmpty(functionName))
            {
                return false;
            }
            foreach (Applet applet in _applets)
            {
                if (string.Equals(applet.NewFunc, functionName))
                {
                    return true;
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                if (string.Equals(exClass.NewFunc, functionName))
                {
                    return true;
                }
            }
            return false;
        }


        private bool IsNewFuncFileNameInUse(string fileName)
        {
            // The same exact, case-sensitive check as IsNewFuncNameInUse, but against NewFuncFile.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            foreach (Applet applet in _applets)
            {
                if (string.Equals(applet.NewFuncFile, fileName))
                {
                    return true;
                }
            }
            foreach (ExportedClass exClass in _exportedClasses)
            {
                if (string.Equals(exClass.NewFuncFile, fileName))
                {
                    return true;
                }
            }
            return false;
        }

        private void CleanUpUnusedIDsFromModuleClassIDList()
        {
            List<string> removeList = new List<string>();
            // Unused names are collected first and removed afterwards, because the dictionary
            // cannot change during enumeration.
            foreach(string key in _moduleCLSIDs.Keys)
            {
                if(!IsIDInUse(key))
                {
                    removeList.Add(key);
                }
            }
            foreach(string id in removeList)
            {
                _moduleCLSIDs.Remove(id);
            }
        }

        private bool HasUnusedIncludeFiles(out string message)
        {
            message = string.Empty;
            string unUsedFilesString = string.Empty;
            List<string> unUsedFilesList = new List<string>();
            bool filePresentInClassId;
            string classIdFileName;
            // An include file counts as used when its name matches the file-name part of any class
            // ID's source file or of any new-function file, ignoring case. For example, "a.bid" is
            // used by an ID whose source file is "C:\x\a.bid".
            foreach (string includefile in _includeFiles)
            {
                filePresentInClassId = false;
                foreach(ClassIDInfo idInfo in _moduleCLSIDs.Values)
                {
                     classIdFileName = Path.GetFileName(idInfo.FileName);
                     if(string.Equals(classIdFileName, includefile, StringComparison.OrdinalIgnoreCase))
                     {
                         filePresentInClassId = true;
                         break;
                     }
                }

                if(!filePresentInClassId)
                {
                    foreach (string newFuncFile in _newFuncs.Values)
                    {
                        string newFuncFileName = Path.GetFileName(newFuncFile);
                        if (string.Equals(newFuncFileName, includefile, StringComparison.OrdinalIgnoreCase))
                        {
                            filePresentInClassId = true;
                            break;
                        }
                    }
                }
                //Processing is all over, nothing else to get it, finally the file name is also not found inside the class IDs
                if (!filePresentInClassId && !unUsedFilesList.Contains(includefile))
                {
                    unUsedFilesList.Add(includefile);
                    //Even if at any loop this was set to true, it will remain true
                    unUsedFilesString += "  -  " + includefile + "\n";
                }
            }
            
            // The message is filled only when there are unused files, and the return value reports
            // whether any exist.
            if (!string.IsNullOrEmpty(unUsedFilesString))
            {
                message = string.Format(Resources.msgUnusedFilesInCode, unUsedFilesString);
            }
            if (unUsedFilesList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the given ID of the type of System Resource to the Module CLASSID list
        /// </summary>
        /// <param name="className">Class Name</param>
        /// <param name="classID">The full ID value of the class</param>
        /// <param name="fileName">The include file in which the class ID is declared(If present)</param>
        /// <param name="isPrivilege">Flag to indicate whether it is a privilege</param>
        public void AddIDToModuleClassIDList(string className, string classID, string fileName, bool isPrivilege)
        {
            Privilege builtInPrivilege = null;
            // The built-in branch is taken only when isPrivilege is true and the name is a
            // built-in privilege; every other name goes to _moduleCLSIDs.
            bool isABuiltInPrivilege = isPrivilege ? IsABuiltInPrivilege(className, out builtInPrivilege) : false;
            if (!isABuiltInPrivilege)
            {
                // The first registration of a name wins, and later values or files for the same
                // name are ignored.
                if (!_moduleCLSIDs.ContainsKey(className))
                {
                    _moduleCLSIDs.Add(className, new ClassIDInfo(className, classID, fileName));
                }
            }
            else
            {
                //From now on the Privilege part of legacy privileges will be completely ignored. No need to go with the new flow for them.
                if (!_declarations.ContainsKey(className))
                {
                    _declarations.Add(className, classID);
                }
            }
        }

        #region Legacy Privilege

        public bool AddLegacyPrivilege(Privilege privilege)
        {
            // The privilege container and its table are created on first use.
            if (_legacyPrivileges == null)
            {
                _legacyPrivileges = new LegacyPrivileges();
                _luaTables.Add(_legacyPrivileges.LegacyPrivilegeLuaTable);
            }
            // LegacyPrivileges.AddPrivilege decides duplicates. On success the privilege's file is
            // included and the name is registered as a privilege, so a built-in one goes to
            // _declarations.
            if (_legacyPrivileges.AddPrivilege(privilege))
            {
                if (!string.IsNullOrEmpty(privilege.FileName))
                {
                    AddIncludeFile(privilege.FileName);
                }

                AddIDToModuleClassIDList(privilege.PrivilegeName, privilege.PrivilegeCLSID, privilege.FileName, true);
                _updated = true;
                return true;
            }
            return false;
        }

        public bool RemoveLegacyPrivilege(Privilege privilege)
        {
            if (_legacyPrivileges != null)
            {
                // The name is released as a privilege whether or not the removal succeeded. An
                // empty container is discarded with its table.
                bool removed = _legacyPrivileges.RemovePrivilege(privilege);
                RemoveClassIDFromIDList(privilege.PrivilegeName, true);
                if (_legacyPrivileges.LegacyPrivilegeList.Count == 0)
                {
                    _luaTables.Remove(_legacyPrivileges.LegacyPrivilegeLuaTable);
                    _legacyPrivileges = null;
                }
                if (removed)
                {
                    _updated = true;
                }
                return removed;
            }
            return false;
        }

        #endregion Legacy Privilege


        #endregion

        #endregion Methods

        /// <summary>
        /// Raised by RemoveApplet after the applet and its resources are gone.
        /// </summary>
        public delegate void AppletRemovedEventHandler(Applet removedApplet);
        public event AppletRemovedEventHandler AppletRemoved;
        /// <summary>
        /// Raised after each load and whenever a class ID is dropped, with the current
        /// unused-include status and its message.
        /// </summary>
        public event UnusedIncludesStatusChangedEventHandler UnusedIncludesStatusChangedEvent;
    }
}
