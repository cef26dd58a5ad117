namespace ResourceCore
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using CSCommon;

    /// <summary>
    /// CifDocument class.
    /// </summary>
    public class CIFDocument
    {
        #region Variables

        /// <summary>
        /// is the CIF dirty.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// Document contents.
        /// </summary>
        private string _document;

        /// <summary>
        /// A dictionary of CifResources that make this document.
        /// </summary>
        private Dictionary<UInt16, IList<ICifResource>> _resources;

        /// <summary>
        /// List of include directories.
        /// </summary>
        private List<string> _includeDirectories = new List<string>();

        /// <summary>
        /// List of top level LUA declarations.
        /// </summary>
        private Dictionary<string, string> _declarations = new Dictionary<string, string>();

        /// <summary>
        /// List of top level LUA declarations as comments.
        /// </summary>
        private Dictionary<string, string> _localDeclarations = new Dictionary<string, string>();

        /// <summary>
        /// list of all lua tables.
        /// </summary>
        private List<LuaTable> _luaTables = new List<LuaTable>();

        /// <summary>
        /// enable/disable processing to set cif dirty flag.
        /// </summary>
        private bool _updateStatus = true;

        /// <summary>
        /// OPened file name.
        /// </summary>
        private string _actualFileName = string.Empty;

        /// <summary>
        /// Contains the absolute path of document.
        /// </summary>
        private string _documentPath;

        /// <summary>
        /// List of included data files.
        /// </summary>
        private List<string> _includeFiles = new List<string>();

        #endregion Variables

        #region Events

        /// <summary>
        /// Event handler of ActualFileNameValueChanged.
        /// </summary>
        public event EventHandler ActualFileNameValueChanged;

        #endregion Events

        #region properties

        /// <summary>
        /// Gets or sets the list of Errors.
        /// </summary>
        public List<string> Errors
        {
            get;
            set;
        }

        /// <summary>
        /// Gets List of top level LUA declarations as comments.
        /// </summary>
        public Dictionary<string, string> LocalDeclarations
        {
            get { return _localDeclarations; }
        }

        /// <summary>
        /// Gets a value indicating whether this document represents a BAR or MIF file.
        /// </summary>
        public bool IsRepresentingBARorMIF
        {
            get
            {
                string extension = Path.GetExtension(ActualFileName);
                return ((extension.Equals(".mif", StringComparison.OrdinalIgnoreCase)) || extension.Equals(".bar", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Gets or sets  opened file name.
        /// </summary>
        public string ActualFileName
        {
            get
            {
                return _actualFileName;
            }

            set
            {
                _actualFileName = value;
                OnActualFileNameValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_dirty)
                {
                    return true;
                }

                // Dirty when the document-level flag is set or when any single resource reports
                // itself dirty, so resource edits need not touch the document flag.
                foreach (UInt16 type in GetTypes())
                {
                    IList<ICifResource> res = _resources[type];
                    foreach (ICifResource cifresource in res)
                    {
                        if (cifresource.IsDirty)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            set
            {
                _dirty = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_resources == null)
                {
                    return true;
                }

                if (_resources.Count == 0)
                {
                    return true;
                }

                // A type counts as present as soon as it maps to a non-null list. An empty list is
                // also enough, though DeleteResource removes a type once its list empties.
                foreach (UInt16 type in _resources.Keys)
                {
                    IList<ICifResource> res;

                    _resources.TryGetValue(type, out res);
                    if (res != null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string SourceDocumentPath
        {
            get
            {
                return _documentPath;
            }

            set
            {
                _documentPath = value;
            }
        }

        #endregion properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CIFDocument" /> class.
        /// </summary>
        public CIFDocument()
        {
            InitializeDocument();
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Accessor for include directories.
        /// </summary>
        /// <returns>.</returns>
        public List<string> IncludeDirectories
        {
            get
            {
                return _includeDirectories;
            }
        }

        /// <summary>
        /// Gets the document name, without extension.
        /// </summary>
        /// <returns>filename</returns>
        public string DocumentName()
        {
            if (string.IsNullOrEmpty(_documentPath))
            {
                return string.Empty;
            }

            FileInfo fileinfo = new FileInfo(_documentPath);
            // Keeps only the text before the first dot, so "app.v2.cif" yields "app", not
            // "app.v2".
            return fileinfo.Name.Split('.')[0];
        }

        /// <summary>
        /// Gets the path of the saved document.
        /// </summary>
        /// <returns>path</returns>
        public string DocumentPath()
        {
            if (string.IsNullOrEmpty(_documentPath))
            {
                return string.Empty;
            }

            FileInfo fileinfo = new FileInfo(_documentPath);
            return fileinfo.DirectoryName;
        }

        /// <summary>
        /// Gets the full path of the saved document including the save document name.
        /// </summary>
        /// <returns>full path including the filename</returns>
        public string DocumentFullFileName()
        {
            if (string.IsNullOrEmpty(_documentPath))
            {
                return string.Empty;
            }

            return _documentPath;
        }

        /// <summary>
        /// Get whether this CIF has a module resource.
        /// </summary>
        /// <returns>has a module.</returns>
        public bool HasModule()
        {
            IList<ICifResource> res;
            // Type 16 is the module type, as GetTypeName also shows. A type key only exists while
            // it holds at least one resource.
            _resources.TryGetValue(16, out res);
            if (res != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads cif xml string.
        /// </summary>
        /// <param name="cifString">The xml string.</param>
        /// <param name="currentFileOpenName">The file name.</param>
        /// <returns>true on success.</returns>
        public bool LoadXmlString(string cifString, string currentFileOpenName)
        {
            bool success = false;
            _document = cifString;

            try
            {
                if (ProcessCIF())
                {
                    success = true;
                }

                // The path is recorded even when ProcessCIF returns false, unlike Load, which
                // records it only on success.
                _documentPath = currentFileOpenName;
            }
            catch (Exception ex)
            {
                this.Errors.Add(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Used to load a .cif or a .bar file.
        /// </summary>
        /// <param name="filePath">filename and full path of .cif or .bar file to load.</param>
        /// <returns>true on success.</returns>
        public bool Load(string filePath)
        {
            bool success = false;

            try
            {
                string ext = Path.GetExtension(filePath);

                switch (ext.ToLower())
                {
                    case ".cif":
                    case ".car":
                        // A missing .cif or .car file returns false without adding anything to
                        // Errors.
                        if (File.Exists(filePath))
                        {
                            StreamReader sr = File.OpenText(filePath);
                            _document = sr.ReadToEnd();
                            sr.Close();
                            if (ProcessCIF())
                            {
                                _documentPath = filePath;
                                success = true;
                            }
                        }

                        break;
                    case ".bar":
                        success = DecompileBar(filePath, string.Empty);
                        break;
                    default:
                        this.Errors.Add(string.Format(ResourceCore.Properties.Resources.msgInvalidExtension, ext, filePath));
                        break;
                }
            }
            catch (Exception ex)
            {
                this.Errors.Add(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Access the document code.
        /// </summary>
        /// <returns>the document as an Xml string.</returns>
        public string GetXml()
        {
            // The text is rebuilt only when something changed, so a clean document returns exactly
            // the text it was loaded from.
            if (IsDirty)
            {
                // Sections are written in a fixed order: includes, include directories,
                // declarations, then tables. Trimming after each section collapses blank lines
                // between them. Local declarations are never written back.
                _document = string.Empty;
                foreach (string file in _includeFiles)
                {
                    string incStr = "include \"" + file + "\"\r\n";
                    _document += incStr;
                }

                _document = _document.Trim() + "\r\n";

                foreach (string dir in _includeDirectories)
                {
                    string dirStr = "-- Include Directory = " + dir + "\r\n";
                    _document += dirStr;
                }

                _document = _document.Trim() + "\r\n";

                foreach (KeyValuePair<string, string> pair in _declarations)
                {
                    string decStr = pair.Key + " = " + pair.Value + " --Declare\r\n";
                    _document += decStr;
                }

                _document = _document.Trim() + "\r\n";

                // Every table is written, including tables that are not resources, each preceded
                // by a blank line.
                foreach (LuaTable table in _luaTables)
                {
                    _document += "\r\n";
                    _document += table.TableCode;
                }
            }

            return _document;
        }

        /// <summary>
        /// Find all the resource types used in the CIF.
        /// </summary>
        /// <returns>a list of types</returns>
        public List<UInt16> GetTypes()
        {
            List<UInt16> types = new List<UInt16>();

            foreach (UInt16 type in _resources.Keys)
            {
                types.Add(type);
            }

            return types;
        }

        /// <summary>
        /// Get a list of all the ids of resources of a given type.
        /// </summary>
        /// <param name="type">resource type</param>
        /// <returns>a list of ids</returns>
        public List<UInt16> GetIds(UInt16 type)
        {
            List<UInt16> ids = new List<UInt16>();
            IList<ICifResource> resources;

            if (_resources.TryGetValue(type, out resources))
            {
                foreach (ICifResource res in resources)
                {
                    // An ID that cannot be parsed is reported as 0.
                    UInt16 id16 = 0;
                    try
                    {
                        id16 = (UInt16)StringUtilities.GetValueFromString(res.ID);
                    }
                    catch
                    {
                    }

                    ids.Add(id16);
                }
            }

            return ids;
        }

        /// <summary>
        /// Get the data for a resource of a given type and id.
        /// </summary>
        /// <param name="type">Resource Type</param>
        /// <param name="id">Resource Id</param>
        /// <returns>the default data</returns>
        public string GetData(UInt16 type, UInt16 id)
        {
            ModRes res = GetCIFResource(type, id) as ModRes;
            if (res != null)
            {
                return res.Data;
            }

            return null;
        }

        /// <summary>
        /// Gets the module, based upon the document version.
        /// </summary>
        /// <param name="version">document version</param>
        /// <returns>appropriate module, or null for an unknown version.</returns>
        public Module GetModule(uint version)
        {
            Module mod = null;

            // Only versions 3 and 0 are recognised; any other version returns null, so callers
            // must check.
            switch (version)
            {
                case 3:
                    mod = new ModuleV3(this);
                    break;
                case 0:
                    mod = new ModuleCIF(this);
                    break;
            }

            return mod;
        }

        /// <summary>
        /// Gets a specific resource (and creates a new one if the resource doesn't exist).
        /// </summary>
        /// <param name="type">resource type.</param>
        /// <param name="id">resource id.</param>
        /// <returns>the resource.</returns>
        public ICifResource GetResource(UInt16 type, UInt16 id)
        {
            ICifResource res = GetCIFResource(type, id);
            if (res == null)
            {
                // The new ID is written in decimal. The table is also added to _luaTables so
                // GetXml emits it, and AddResource marks the document dirty.
                res = new ModRes(id.ToString(), type, this);
                _luaTables.Add(res.ResourceTable);
                AddResource(res);
            }

            return res;
        }

        /// <summary>
        /// Deletes a specific resource.
        /// </summary>
        /// <param name="type">Resource type.</param>
        /// <param name="id">Resource id.</param>
        /// <returns>true on success.</returns>
        public bool DeleteResource(UInt16 type, UInt16 id)
        {
            bool success = false;
            IList<ICifResource> res;
            ICifResource foundResource = null;
            if (_resources.TryGetValue(type, out res))
            {
                foreach (ICifResource resource in res)
                {
                    // An ID that cannot be parsed compares as 0, so asking to delete id 0 removes
                    // the first unparsable resource.
                    UInt16 id16 = 0;
                    try
                    {
                        id16 = (UInt16)StringUtilities.GetValueFromString(resource.ID);
                    }
                    catch
                    {
                    }

                    if (id16 == id)
                    {
                        foundResource = resource;
                        success = true;
                        break;
                    }
                }

                if (success)
                {
                    res.Remove(foundResource);
                    // The resource and its table are removed together so the regenerated text no
                    // longer contains it.
                    _luaTables.Remove(foundResource.ResourceTable);
                    if (res.Count == 0)
                    {
                        // Dropping the empty type keeps GetTypes, IsEmpty and HasModule in step
                        // with what is left.
                        _resources.Remove(type);
                    }

                    _dirty = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Get a resource type name.
        /// </summary>
        /// <param name="type">resource type</param>
        /// <returns>resource type name</returns>
        public string GetTypeName(UInt16 type)
        {
            string name = type.ToString();
            switch (type)
            {
                case XmlConstants.StringType:
                    name = StringUtilities.CapitalizeFirstLetter("strings");
                    break;
                case XmlConstants.ObjectType:
                    name = StringUtilities.CapitalizeFirstLetter("objects");
                    break;
                case XmlConstants.BinaryType:
                    name = StringUtilities.CapitalizeFirstLetter("binaries");
                    break;
                case XmlConstants.ModuleCIFType:
                case XmlConstants.ModuleType:
                    name = StringUtilities.CapitalizeFirstLetter("module");
                    break;
                case XmlConstants.AppletType:
                    name = StringUtilities.CapitalizeFirstLetter("applets");
                    break;
            }

            return name;
        }

        /// <summary>
        /// Find next free resource id of a given type.
        /// </summary>
        /// <param name="type">resource type</param>
        /// <returns>free resource id</returns>
        public UInt16 NextAvailableId(UInt16 type)
        {
            // Each type starts from its own base ID. The result is the larger of that base and the
            // highest existing ID plus one. For example, string IDs 1001 and 1005 give 1006, while
            // IDs below the base are ignored.
            UInt16 nextFreeResourceId = 0;

            switch (type)
            {
                case XmlConstants.StringType:
                    nextFreeResourceId = 1001;
                    break;
                case XmlConstants.ObjectType:
                    nextFreeResourceId = 5001;
                    break;
                case XmlConstants.BinaryType:
                    nextFreeResourceId = 6001;
                    break;
                default:
                    nextFreeResourceId = 7001;
                    break;
            }

            IList<ICifResource> res;

            if (_resources.TryGetValue(type, out res))
            {
                foreach (ICifResource iter in res)
                {
                    UInt16 id16 = 0;
                    try
                    {
                        id16 = (UInt16)StringUtilities.GetValueFromString(iter.ID);
                    }
                    catch
                    {
                    }

                    if (id16 >= nextFreeResourceId)
                    {
                        // An existing ID of 65535 wraps the result to 0 in the UInt16 cast.
                        nextFreeResourceId = (UInt16)(id16 + 1);
                    }
                }
            }

            return nextFreeResourceId;
        }

        /// <summary>
        /// Determines if document has any file type resource added.
        /// </summary>
        /// <returns>True is any File is present false otherwise.</returns>
        public bool IsAnyFileTypeResourcePresent()
        {
            bool isFilePresent = false;

            foreach (UInt16 key in GetTypes())
            {
                IList<ICifResource> res = _resources[key];
                foreach (ICifResource item in res)
                {
                    // Only resource tables are cast to ModRes; other table kinds in the same type
                    // list are skipped.
                    if (item.ResourceTable.TableCode.Contains("ModRsc"))
                    {
                        ModRes resource = (ModRes)item;
                        if (string.Equals(resource.Source, "file"))
                        {
                            isFilePresent = true;
                            // This break leaves only the inner loop, but the result cannot change
                            // once it is true.
                            break;
                        }
                    }
                }
            }

            return isFilePresent;
        }

        /// <summary>
        /// Gets all the file type resource in the document.
        /// </summary>
        /// <returns>List of file type resource in the document.</returns>
        public List<ModRes> GetAllFileResources()
        {
            List<ModRes> fileReourceList = new List<ModRes>();

            foreach (UInt16 key in this.GetTypes())
            {
                IList<ICifResource> res = _resources[key];
                foreach (ICifResource item in res)
                {
                    if (item.ResourceTable.TableCode.Contains("ModRsc"))
                    {
                        ModRes resource = (ModRes)item;
                        if (string.Equals(resource.Source, "file"))
                        {
                            fileReourceList.Add(resource);
                        }
                    }
                }
            }

            return fileReourceList;
        }

        /// <summary>
        /// Updates the data information of the list of resources.
        /// </summary>
        /// <param name="updatedResources">The list of resources whose data tags need to be updated.</param>
        public void UpdateDataOfResources(List<ModRes> updatedResources)
        {
            foreach (ModRes updatedResource in updatedResources)
            {
                foreach (UInt16 key in this.GetTypes())
                {
                    IList<ICifResource> res = _resources[key];
                    foreach (ICifResource item in res)
                    {
                        if (item.ResourceTable.TableCode.Contains("ModRsc"))
                        {
                            ModRes resource = (ModRes)item;
                            // Matched by both name and ID, ignoring case. Only the first match in
                            // each type is updated, and other types are still searched.
                            if (string.Equals(item.Name, updatedResource.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(item.ID, updatedResource.ID, StringComparison.OrdinalIgnoreCase))
                            {
                                resource.Data = updatedResource.Data;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save cif to disk as a file.
        /// </summary>
        /// <param name="filename">file to save to.</param>
        public void Save(string filename)
        {
            // The new path is set first so that DocumentPath() below yields the target folder that
            // relative paths are computed against.
            _documentPath = filename;
            foreach (UInt16 key in this.GetTypes())
            {
                IList<ICifResource> res = _resources[key];
                foreach (ICifResource item in res)
                {
                    if (item.ResourceTable.TableCode.Contains("ModRsc"))
                    {
                        ModRes resource = (ModRes)item;
                        if (string.Equals(resource.Source, "file"))
                        {
                            string itemFilePath = resource.Data;
                            // Rooted file paths are rewritten relative to the save location; paths
                            // that are already relative are left untouched.
                            if (Path.IsPathRooted(itemFilePath) && _documentPath.Length > 0)
                            {
                                resource.Data = SystemUtilities.GetRelativePath(this.DocumentPath(), itemFilePath);
                            }
                        }
                    }
                }
            }

            // FileMode.Create truncates any existing file.
            using (FileStream file = new FileStream(filename, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(file))
                {
                    // The text is regenerated when there is none yet or when anything is dirty;
                    // otherwise the loaded text is written unchanged.
                    if (string.IsNullOrEmpty(_document) || IsDirty)
                    {
                        this.GetXml();
                    }

                    sw.Write(_document);
                    sw.Close();
                    // Dirty flags are cleared only after the write has succeeded, so a failed
                    // write leaves the document dirty.
                    foreach (UInt16 key in this.GetTypes())
                    {
                        IList<ICifResource> res = _resources[key];
                        foreach (ICifResource iter in res)
                        {
                            if (iter.IsDirty)
                            {
                                iter.IsDirty = false;
                            }
                        }
                    }

                    _dirty = false;
                }
            }
        }

        /// <summary>
        /// Decompile a bar file to a car one.
        /// </summary>
        /// <param name="barfilePath">filename to back in</param>
        /// <param name="carFilePath">filename to write out as a cif</param>
        /// <returns>true on success</returns>
        public bool DecompileBar(string barfilePath, string carFilePath)
        {
            bool success = false;
            BrewCompiler bcompiler = new BrewCompiler();
            bcompiler.InputFile = barfilePath;
            bcompiler.OutputFile = carFilePath;

            success = bcompiler.Decompile();

            if (success)
            {
                success = Load(bcompiler.OutputFile);
                if (!success)
                {
                    this.Errors.Add(string.Format(ResourceCore.Properties.Resources.msgLoadFailed, bcompiler.OutputFile));
                }
            }
            else
            {
                List<string> errors = bcompiler.Errors;

                foreach (string error in errors)
                {
                    this.Errors.Add(error);
                }
            }

            return success;
        }

        /// <summary>
        /// Check All resources for any file type resource having invalid contents.
        /// </summary>
        /// <param name="errorCode">A string to indicate the Error Code.</param>
        /// <returns>true if All Resources are Valid otherwise returns false.</returns>
        public bool AreAllResourcesValid(out string errorCode)
        {
            errorCode = string.Empty;
            // The validation runs over every parsed table, with the save-time checks enabled.
            return CifCarValidator.AreAllValidContents(isCar: true, contentsToValidate: _luaTables, invokingInstance: this, errorCode: out errorCode);
        }

        /// <summary>
        /// OnValueChanged Event for OpenFileName.
        /// </summary>
        protected virtual void OnActualFileNameValueChanged()
        {
            if (ActualFileNameValueChanged != null)
            {
                ActualFileNameValueChanged(this, null);
            }
        }

        /// <summary>
        /// Initialize the members.
        /// </summary>
        private void InitializeDocument()
        {
            _dirty = false;
            _resources = new Dictionary<ushort, IList<ICifResource>>();
            _document = string.Empty;
            _documentPath = string.Empty;
            Errors = new List<string>();
        }

        /// <summary>
        /// Add a selective Lua table to the internal list.
        /// </summary>
        /// <param name="table">LUA table</param>
        /// <returns>true on success</returns>
        private bool AddTableToList(LuaTable table)
        {
            if (string.Equals(table.Type, "ModRsc"))
            {
                // Status updates are switched off so that resources created while parsing do not
                // mark a freshly loaded document dirty.
                _updateStatus = false;
                ModRes res = new ModRes(table, this, null);
                bool add = AddResource(res);
                _updateStatus = true;
                return add;
            }

            // Tables that are not resources are accepted unchanged; the caller has already kept
            // them in _luaTables.
            return true;
        }

        /// <summary>
        /// Add a resource to the internal list.
        /// </summary>
        /// <param name="resource">a cif resource.</param>
        /// <returns>true on success.</returns>
        private bool AddResource(ICifResource resource)
        {
            IList<ICifResource> res = null;
            _resources.TryGetValue(resource.ResourceType, out res);
            if (res != null)
            {
                foreach (ICifResource existing in res)
                {
                    int resourceId = 0;
                    int existingId = 0;
                    bool isNumeric = false;
                    try
                    {
                        resourceId = StringUtilities.GetValueFromString(resource.ID);
                        existingId = StringUtilities.GetValueFromString(existing.ID);
                        isNumeric = true;
                    }
                    catch
                    {
                    }

                    // A duplicate is a case-insensitive match on the ID text, or the same parsed
                    // numeric value. For example, "0x10" and "16" clash if both parse to 16.
                    if (string.Equals(existing.ID, resource.ID, StringComparison.OrdinalIgnoreCase) || (isNumeric && resourceId == existingId))
                    {
                        // Rejecting the duplicate also stops ProcessCIF, so the load reports
                        // failure.
                        this.Errors.Add(string.Format(ResourceCore.Properties.Resources.msgDuplicateID, resource.ID, resource.ResourceType.ToString()));
                        return false;
                    }
                }
            }
            else
            {
                res = new List<ICifResource>();
                _resources.Add(resource.ResourceType, res);
            }

            res.Add(resource);
            if (_updateStatus)
            {
                _dirty = true;
            }

            return true;
        }

        /// <summary>
        /// Parse out the xml cif string.
        /// </summary>
        /// <returns>true on success.</returns>
        private bool ProcessCIF()
        {
            // Every collection is cleared first, so reloading replaces the previous content rather
            // than merging into it.
            _includeDirectories.Clear();
            _luaTables.Clear();
            _resources.Clear();
            _declarations.Clear();
            _localDeclarations.Clear();
            _includeFiles.Clear();
            List<LuaTable> declaredTables;
            List<string> includeFiles;
            List<string> includeDirs;
            Dictionary<string, string> declarations;
            Dictionary<string, string> localDeclares;
            bool isDirty;
            CIFCodeParser.ParseCode(_document, out declaredTables, out includeFiles, out includeDirs, out declarations, out localDeclares, out isDirty);
            // The parser can itself flag the text as needing a rewrite; that flag is carried into
            // the document's dirty state.
            if (isDirty)
            {
                _dirty = true;
            }

            // Repeated includes, include directories and declaration keys keep only their first
            // occurrence.
            foreach (string file in includeFiles)
            {
                if (!_includeFiles.Contains(file))
                {
                    _includeFiles.Add(file);
                }
            }

            foreach (string incdir in includeDirs)
            {
                if (!_includeDirectories.Contains(incdir))
                {
                    _includeDirectories.Add(incdir);
                }
            }

            foreach (string key in declarations.Keys)
            {
                if (!_declarations.ContainsKey(key))
                {
                    _declarations.Add(key, declarations[key]);
                }
            }

            foreach (string key in localDeclares.Keys)
            {
                if (!_localDeclarations.ContainsKey(key))
                {
                    _localDeclarations.Add(key, localDeclares[key]);
                }
            }

            foreach (LuaTable table in declaredTables)
            {
                // The table is added before the resource check, so on a duplicate ID it stays
                // listed while parsing stops at that table.
                _luaTables.Add(table);
                if (!AddTableToList(table))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a specific resource of a given type and id.
        /// </summary>
        /// <param name="type">resource type.</param>
        /// <param name="id">resource id.</param>
        /// <returns>the resource.</returns>
        private ICifResource GetCIFResource(UInt16 type, UInt16 id)
        {
            IList<ICifResource> res;
            if (_resources.TryGetValue(type, out res))
            {
                foreach (ICifResource rs in res)
                {
                    int tempId = 0;
                    try
                    {
                        // An unparsable ID compares as 0.
                        tempId = StringUtilities.GetValueFromString(rs.ID);
                    }
                    catch
                    {
                    }

                    // The first resource whose numeric ID matches is returned; comparison is by
                    // value, not by the ID text.
                    if (tempId == id)
                    {
                        return rs;
                    }
                }
            }

            return null;
        }
        #endregion Methods
    }
}
