using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using CSCommon;

namespace ResourceCore
{
    public class BrewCompiler
    {
        #region Private Fields

        /// <summary>
        /// The file name GetCIFCPath looks for. It searches first beside the running executable,
        /// then in every folder below that one.
        /// </summary>
        private const string CifcExe = "cifc.exe";
        private readonly string _cifcLocation = String.Format("\\bin\\{0}", CifcExe);
        /// <summary>
        /// Holds the document from the last Compile(CIFDocument) call. The parameterless Compile
        /// never resets it, so PathValidation may still take an empty InputFile, and the
        /// module-based default output extension, from a document passed in an earlier call.
        /// </summary>
        private CIFDocument _cifDocument;
        private List<string> _errors;
        /// <summary>
        /// Collects paths from AddIncludePath, from the document's IncludeDirectories and from the
        /// system include lookup. Each path is passed to the tool as an -I option. The list is
        /// emptied only at the end of the parameterless Compile, on its non-.car paths, so paths
        /// added in any other way carry over into the next run.
        /// </summary>
        private List<string> _includePaths;

        #endregion

        #region Public construction and properties

        /// <summary>
        /// Registers the code pages of the KSC5601, S-JIS and GB2312 string encodings once.
        /// </summary>
        static BrewCompiler()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public BrewCompiler()
        {
            _errors = new List<string>();
            _includePaths = new List<string>();

            InputFile = String.Empty;
            OutputFile = String.Empty;
            HeaderFile = String.Empty;

            CifExtraArgument = String.Empty;
        }

        public String InputFile { get; set; }

        public String OutputFile { get; set; }

        public String HeaderFile { get; set; }

        /// <summary>
        /// The text is appended to the tool's command line directly after the last -I option, with
        /// no separator, so it needs its own leading space. It is added inside the branch that
        /// writes the include options.
        /// </summary>
        public String CifExtraArgument { get; set; }

        /// <summary>
        /// Returns the list itself rather than a copy. Callers therefore see every entry the
        /// compiler adds, and any change they make affects the list the compiler keeps using.
        /// </summary>
        public List<string> Errors
        {
            get { return _errors; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Paths are kept in call order and duplicates are not removed. Each one is later rewritten
        /// relative to the input file's folder before it goes on the tool's command line.
        /// </summary>
        public void AddIncludePath(string includePath)
        {
            _includePaths.Add(includePath);
        }

        /// <summary>
        /// Chooses the work to do from the input kind that PathValidation reports, and returns true
        /// only if that work succeeds. Errors from this call and from the called method are left in
        /// Errors.
        /// </summary>
        public bool Compile()
        {
            ushort typeOfPath = XmlConstants.FileTypeUnknown;
            bool compileResult = false;

            _errors.Clear();

            // This first validation already fixes OutputFile and HeaderFile, so the methods called
            // below see filled-in paths. For example, "app.bar" as input leaves "app.car" as the
            // output.
            if (PathValidation(out typeOfPath))
            {
                switch (typeOfPath)
                {
                    case XmlConstants.FileTypeCAR:
                    {
                        // A fresh document is loaded from InputFile. If loading fails, its errors
                        // are copied into Errors and nothing is compiled. If it succeeds, the
                        // overload below validates the same paths again and writes the header
                        // file.
                        CIFDocument compileDocument = new CIFDocument();
                        if (compileDocument.Load(InputFile))
                        {
                            compileResult = Compile(compileDocument);
                        }
                        else
                        {
                            foreach (string error in compileDocument.Errors)
                            {
                                _errors.Add(error);
                            }
                        }
                        // Leaves the method early, so the include-path clearing at the end does
                        // not happen for .car inputs.
                        return compileResult;
                    }
                    // Inputs ending in .cif or .lua go straight to the tool, and no header file is
                    // generated for them.
                    case XmlConstants.FileTypeCIF:
                        compileResult = CompileWithCIFC();
                        break;
                    case XmlConstants.FileTypeBar:
                        compileResult = Decompile();
                        break;
                    case XmlConstants.FileTypeMif:
                        compileResult = Decompile();
                        break;
                    // Inputs ending in .mfx, .brx or .dso, and any unrecognised extension, end
                    // here with false and no message added.
                    default:
                        break;
                }
            }
            // Clears the paths gathered during this run so they are not passed to the tool again
            // by the next call.
            _includePaths.Clear();
            return compileResult;
        }

        /// <summary>
        /// Builds the header text first, then runs the tool, and writes the header only if the tool
        /// succeeded. The document is stored in _cifDocument before validation, because
        /// PathValidation can take an empty InputFile from it.
        /// </summary>
        public bool Compile(CIFDocument document)
        {
            _cifDocument = document;

            ushort typeOfPath;
            bool compileResult = true;

            _errors.Clear();

            if (PathValidation(out typeOfPath))
            {
                string headerFileContent = string.Empty;
                // The include guard comes from the upper-cased output file name. For
                // "C:\res\app.bar" the header gets "#ifndef APP_RES_H" and "#define APP_RES_H",
                // each written with a trailing space.
                string includeGuard = Path.GetFileNameWithoutExtension(OutputFile).ToUpper();
                string resFileName = Path.GetFileName(OutputFile);

                //Header File - Start
                headerFileContent += "#ifndef " + includeGuard + "_RES_H " + "\n";
                headerFileContent += "#define " + includeGuard + "_RES_H " + "\n\n";

                headerFileContent += Properties.Resources.strBARHeaderWarning + "\n";
                headerFileContent += Properties.Resources.strBARHeaderMessage + "\n\n";

                // Records the bare name of the compiled file. Continuing the example, this writes
                // #define APP_RES_FILE "app.bar".
                headerFileContent += "#define " + includeGuard + "_RES_FILE " + "\"" + resFileName + "\"" + "\n\n";

                // One #define is written per resource, grouped by type in the order GetTypes and
                // GetIds return them. The value is always the numeric resource ID.
                List<ushort> types = document.GetTypes();
                foreach (ushort type in types)
                {
                    List<ushort> ids = document.GetIds(type);
                    foreach (ushort resourceId in ids)
                    {
                        switch (type)
                        {
                            case XmlConstants.StringType:
                                ICifResource stringResource = document.GetResource(XmlConstants.StringType, resourceId);
                                string stringResourceIdentifier = stringResource.Name;
                                if (String.IsNullOrEmpty(stringResourceIdentifier))
                                {
                                    // A string resource with no name gets the ID_STRING prefix
                                    // followed by its ID, for example the prefix then "5" for
                                    // resource 5. Object and binary resources below follow the
                                    // same pattern with their own prefixes.
                                    stringResourceIdentifier = XmlConstants.ID_STRING + resourceId.ToString();
                                }
                                headerFileContent += "#define " + stringResourceIdentifier + " " + resourceId + "\n";
                                break;

                            case XmlConstants.ObjectType:
                                ICifResource objectResource = document.GetResource(XmlConstants.ObjectType, resourceId);
                                string objectResourceIdentifier = objectResource.Name;
                                if (String.IsNullOrEmpty(objectResourceIdentifier))
                                {
                                    objectResourceIdentifier = XmlConstants.ID_OBJECT + resourceId.ToString();
                                }
                                headerFileContent += "#define " + objectResourceIdentifier + " " + resourceId + "\n";
                                break;

                            default:
                                // Every type other than string and object is treated as binary
                                // when it comes to choosing the fallback identifier.
                                ICifResource binaryResource = document.GetResource(type, resourceId);
                                string binaryResourceIdentifier = binaryResource.Name;
                                if (String.IsNullOrEmpty(binaryResourceIdentifier))
                                {
                                    binaryResourceIdentifier = XmlConstants.ID_BINARY + resourceId.ToString();
                                }
                                headerFileContent += "#define " + binaryResourceIdentifier + " " + resourceId + "\n";
                                break;
                        }
                    }
                }

                headerFileContent += "\n#endif  // " + includeGuard + "_RES_H " + "\n";
                //Header File - End
				
                if (compileResult)
                {
                    //Create the output file path if not exist.
                    string directory = Path.GetDirectoryName(OutputFile);
                    // The output folder is created before the tool runs. If creation fails, the
                    // method returns false with the reason in Errors and neither file is written.
                    if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        try
                        {
                            Directory.CreateDirectory(directory);
                        }
                        catch (Exception ex)
                        {
                            string error = String.Format(Properties.Resources.errCantCreateOutputDir,
                                                         Path.GetDirectoryName(OutputFile), ex.Message);
                            _errors.Add(error);
                            return false;
                        }
                    }

                    // The document's include folders are added to the shared list so that
                    // CompileWithCIFC passes them as -I options along with the paths added by
                    // callers.
                    foreach (string includeDirectory in _cifDocument.IncludeDirectories)
                    {
                        _includePaths.Add(includeDirectory);
                    }

                    // CompileWithCIFC changes InputFile to a bare file name. The header is written
                    // only after the tool reports no output on its error stream.
                    if (CompileWithCIFC())
                    {
                        try
                        {
                            //Create the Hearder file path if not exist.
                            if (!String.IsNullOrEmpty(Path.GetDirectoryName(HeaderFile)) && !Directory.Exists(Path.GetDirectoryName(HeaderFile)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(HeaderFile));
                            }

                            // The second argument, false, overwrites any existing header. The
                            // ASCII encoding writes any non-ASCII character in a resource name as
                            // '?'.
                            StreamWriter writer = new StreamWriter(HeaderFile, false, System.Text.Encoding.ASCII);
                            writer.Write(headerFileContent);
                            writer.Close();
                        }
                        catch (Exception ex)
                        {
                            string error = String.Format(Properties.Resources.errHeaderFileCreationFailed, HeaderFile,
                                                         ex.Message);
                            // A lone line-break entry separates the header failure from whatever
                            // the tool has already added to Errors.
                            _errors.Add("\n");
                            _errors.Add(error);
                            return false;
                        }
                    }
                    else
                    {
                        compileResult = false;
                    }
                }
            }
            else
            {
                compileResult = false;
            }

            return compileResult;
        }

        /// <summary>
        /// Turns a .bar or .mif file into script text with the tool, then rewrites that text
        /// through ConvertToRMFormat. It can be called directly; unlike Compile, it does not run
        /// PathValidation, so a relative InputFile is resolved against the current working
        /// directory.
        /// </summary>
        public bool Decompile()
        {
            bool decompileResult = false;

            _errors.Clear();

            if (String.IsNullOrEmpty(InputFile))
            {
                _errors.Add(Properties.Resources.msgDecompilePathMissingError);
                return decompileResult;
            }
            if (String.IsNullOrEmpty(OutputFile))
            {
                string directory = String.Empty;
                string extension = String.Empty;
                string newExtension = String.Empty;

                try
                {
                    directory = Path.GetDirectoryName(InputFile);
                    extension = Path.GetExtension(InputFile);
                    // An input with no extension is given ".car" here. The switch below accepts
                    // only ".mif" and ".bar", so such an input is reported as an unknown ".car"
                    // extension.
                    if (String.IsNullOrEmpty(extension))
                    {
                        extension = ".car";
                    }
                }
                catch (ArgumentException ex)
                {
                    _errors.Add(string.Format(Properties.Resources.msgInvalidOutFilePath, InputFile) + ex.Message);
                    return decompileResult;
                }

                // The comparison ignores case because the extension is lower-cased first. ".MIF"
                // becomes ".cif" and ".bar" becomes ".car".
                switch (extension.ToLower())
                {
                    case ".mif":
                        newExtension = ".cif";
                        break;

                    case ".bar":
                        newExtension = ".car";
                        break;

                    default:
                        _errors.Add(String.Format(Properties.Resources.msgUnknownExtension, extension));
                        return decompileResult;
                }

                // The output sits beside the input. For example, "d\app.bar" gives "d\app.car".
                OutputFile = Path.Combine(directory, Path.GetFileNameWithoutExtension(InputFile) + newExtension);
            }

            decompileResult = DecompileResource();

            if (decompileResult)
            {
                // Formatting runs only when the tool step succeeded, because it reads OutputFile
                // back from disk and rewrites it in place.
                decompileResult = ConvertToRMFormat();
            }

            return decompileResult;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Finds the input kind from the extension and fills in default output and header paths. It
        /// returns false only when there is no input path or the input file does not exist; a bad
        /// path found later adds an error but still returns true.
        /// </summary>
        private bool PathValidation(out ushort inputType)
        {
            bool validationResult = true;
            inputType = XmlConstants.FileTypeUnknown;
            string currentDirectory = Directory.GetCurrentDirectory();

            //Get the absolute path from relative path.
            if (String.IsNullOrEmpty(InputFile))
            {
                if (_cifDocument != null)
                {
                    // When no input path was given, the document's own full file name is used. An
                    // empty result there is reported as a zero-length file name.
                    InputFile = _cifDocument.DocumentFullFileName();
                }
                if (String.IsNullOrEmpty(InputFile))
                {
                    _errors.Add( Properties.Resources.errFileLengthZero);
                    return false;
                }
            }
            if (!File.Exists(InputFile))
            {
                _errors.Add(String.Format(Properties.Resources.errInputFileNotFound, InputFile));
                return false;
            }

            // The full input folder is used below to anchor a relative OutputFile.
            string inputDirectory = Path.GetDirectoryName(Path.GetFullPath(InputFile));
            string outputExtension = Path.GetExtension(InputFile);
            // Each recognised extension sets both the input kind and the output extension used for
            // a derived OutputFile. For example, ".car" gives ".bar", ".mif" gives ".cif", and
            // ".cif" or ".lua" gives ".mif".
            switch (outputExtension.ToLower())
            {
                case ".mfx":
                    outputExtension = ".mif";
                    inputType = XmlConstants.FileTypeMFX;
                    break;

                case ".brx":
                case ".dso":
                    outputExtension = ".bar";
                    inputType = XmlConstants.FileTypeBRX;
                    break;

                case ".lua":
                case ".cif":
                    outputExtension = ".mif";
                    inputType = XmlConstants.FileTypeCIF;
                    break;

                case ".bar":
                    outputExtension = ".car";
                    inputType = XmlConstants.FileTypeBar;
                    break;

                case ".mif":
                    outputExtension = ".cif";
                    inputType = XmlConstants.FileTypeMif;
                    break;

                case ".car":
                    outputExtension = ".bar";
                    inputType = XmlConstants.FileTypeCAR;
                    break;
                default:
                    // An unrecognised extension leaves the input kind unknown and picks the output
                    // extension from the stored document: ".mif" if it has a module, otherwise
                    // ".bar".
                    if (_cifDocument != null && _cifDocument.HasModule())
                    {
                        outputExtension = ".mif";
                    }
                    else
                    {
                        outputExtension = ".bar";
                    }
                    break;
            }

            if (String.IsNullOrEmpty(OutputFile))
            {
                string directory;
                try
                {
                    directory = Path.GetDirectoryName(InputFile);
                }
                catch (ArgumentException ex)
                {
                    string error = String.Format(Properties.Resources.errInputFileInvalid, InputFile, ex.Message);
                    _errors.Add(error);
                    return validationResult;
                }
                // A bare input file name has an empty folder, so the current working directory is
                // used instead.
                if (String.IsNullOrEmpty(directory))
                {
                    directory = currentDirectory;
                }

                // The derived output is always a full path. For example, "res\app.car" run from
                // "C:\work" gives "C:\work\res\app.bar".
                OutputFile = Path.Combine(Path.GetFullPath(directory), Path.GetFileNameWithoutExtension(InputFile) + outputExtension);
            }
            else
            {
                try
                {
                    // A relative output keeps only its file name and is moved into the input's
                    // folder. "out\x.bar" with input "C:\res\app.car" becomes "C:\res\x.bar", and
                    // the "out" folder is dropped.
                    if (!Path.IsPathRooted(OutputFile))
                    {
                        string outputFileName = Path.GetFileName(OutputFile);
                        OutputFile = Path.Combine(inputDirectory, outputFileName);
                    }
                }
                catch (ArgumentException ex)
                {
                    string error = String.Format(Properties.Resources.errOutputFileInvalid, OutputFile, ex.Message);
                    _errors.Add(error);
                }
            }

            if (String.IsNullOrEmpty(HeaderFile))
            {
                // The output's extension, whatever it is, gives way to "_res.h". For example, "x.bar"
                // becomes "x_res.h".
                HeaderFile = Path.ChangeExtension(OutputFile, null) + "_res.h";
            }

            return validationResult;
        }

        /// <summary>
        /// Runs the tool with -version and reads its standard output. If the tool cannot be found,
        /// the method returns the not-found message text itself instead of adding it to Errors.
        /// </summary>
        public string GetCifcVersion()
        {
           string cifcPath = GetCIFCPath();
           if (cifcPath != String.Empty)
           {
              Process p = new Process();
              p.StartInfo.FileName = cifcPath;
              p.StartInfo.Arguments = "-version";
              p.StartInfo.UseShellExecute = false;
              p.StartInfo.CreateNoWindow = true;
              p.StartInfo.RedirectStandardOutput = true;
              try
              {
                 p.Start();
                 string output = p.StandardOutput.ReadToEnd();
                 // Only the first line of the version output is kept; an output starting with a
                 // line break is returned whole.
                 int index = output.IndexOfAny(new char[] { '\r', '\n' });
                 if(index > 0)
                 {
                     output = output.Remove(index);
                 }
                 return output;
              }
              catch
              {
                  // Any failure to start the tool or read its output gives the literal "Unknown".
                  return "Unknown";
              }
           }

           // The same resource text that CompileWithCIFC adds to Errors when the tool is missing
           // is returned here as the result.
           return Properties.Resources.errCantFindCifcExe;
        }

        public bool ValidateCIF()
        {
            return true;
        }

        /// <summary>
        /// Runs the compiler with paths relative to the input directory. It changes the process
        /// working directory for the whole run, which affects every other thread. InputFile is reduced
        /// to a bare file name, so a later call resolves it against the changed directory.
        /// </summary>
        private bool CompileWithCIFC()
        {
            bool result = false;

            Process cifProcess = new Process();
            string basePath = GetCIFCPath();
            if (!String.IsNullOrEmpty(basePath))
            {
                cifProcess.StartInfo.FileName = basePath;

                //Temporary change the working directory to input path to
                //get the file name only, this helps to reduce ultra long command
                //string issue with CIF SDK.
                string currentDirectory = Directory.GetCurrentDirectory();
                string arguments = string.Empty;

                // The folder is taken in full, since relative paths would be read from the input
                // folder once it is the current one.
                string inputFileDirectory = Path.GetDirectoryName(Path.GetFullPath(InputFile));
                // The working directory is changed only when it differs from the input folder.
                // InputFile is then cut to its bare name, so the tool sees a short file name.
                if (!String.IsNullOrEmpty(inputFileDirectory) &&
                    (currentDirectory != Path.GetFullPath(inputFileDirectory)))
                {
                    Directory.SetCurrentDirectory(Path.GetFullPath(inputFileDirectory));
                }
                InputFile = Path.GetFileName(InputFile);

                //Create the output folder if not exist..
                string outputDirectory = Path.GetDirectoryName(OutputFile);
                // A null folder, as for a root path, fails here. An empty folder is accepted and
                // means the changed working directory.
                if (!CreateDirectoryIfNotExist(outputDirectory))
                {
                    Directory.SetCurrentDirectory(currentDirectory);
                    return false;
                }

                // The write test only passes for an existing folder, so an empty folder name fails
                // here without adding a message. Both early exits put back the previous working
                // directory first.
                if (!HasWritePermission(outputDirectory))
                {
                    Directory.SetCurrentDirectory(currentDirectory);
                    return false;
                }

                string outFileString = OutputFile;

                // The output path is quoted only when a space appears after its first character.
                // The input, now a bare name, is always quoted below.
                if (OutputFile.IndexOf(' ') > 0)
                {
                    outFileString = "\"" + OutputFile + "\"";
                }

                // The extension check ignores case. ".car" inputs are built with -bar, and any
                // other input, such as .cif or .lua, is built with -mif, which matches the output
                // extensions PathValidation derives.
                if (InputFile.EndsWith(".car", StringComparison.OrdinalIgnoreCase))
                {
                    cifProcess.StartInfo.Arguments = "\"" + InputFile + "\" -bar " + outFileString;
                }
                else
                {
                    cifProcess.StartInfo.Arguments = "\"" + InputFile + "\" -mif " + outFileString;
                }
                
                string message;
                // Folders from the system lookup are added to the shared list on every run. A
                // message from that lookup is recorded in Errors but does not stop the compile.
                List<string> systemInculdeDirectories = CoreUtility.GetSystemIncludeDirectories(out message);
                if (!String.IsNullOrEmpty(message))
                {
                    _errors.Add(message);
                }
                if (systemInculdeDirectories != null && systemInculdeDirectories.Count != 0)
                {
                    _includePaths.AddRange(systemInculdeDirectories);
                }

                if (_includePaths.Count > 0)
                {
                    foreach (string includePath in _includePaths)
                    {
                        arguments += " -I ";
                        // Each include path is made relative to the input folder, which is now the
                        // working directory, so the tool resolves it from there. A relative path
                        // containing a space after its first character is quoted.
                        string relativePath = SystemUtilities.GetRelativePath(inputFileDirectory, includePath);
                        if (relativePath.IndexOf(' ') > 0)
                        {
                            relativePath = "\"" + relativePath + "\"";
                        }
                        arguments += relativePath;
                    }

                    cifProcess.StartInfo.Arguments += arguments;
                    if (!String.IsNullOrEmpty(CifExtraArgument))
                    {
                        cifProcess.StartInfo.Arguments += CifExtraArgument;
                    }
                    // The compile succeeds only when the tool writes nothing to its error stream.
                    // A relative OutputFile is then resolved against the original input location,
                    // and the output name is added to Errors as an informational line.
                    if (ExecuteCIFC(cifProcess))
                    {
                        if (!Path.IsPathRooted(OutputFile))
                        {
                            OutputFile = SystemUtilities.ResolvePath(Path.Combine(inputFileDirectory,InputFile), OutputFile);
                        }
                        _errors.Add(String.Format(Properties.Resources.msgCompileOutFileName, OutputFile));
                        result = true;
                    }
                }

                //Restore to old working directory.
                Directory.SetCurrentDirectory(currentDirectory);
            }
            else
            {
                _errors.Add(Properties.Resources.errCantFindCifcExe);
            }

            return result;
        }

        private bool DecompileResource()
        {
            bool decompileResult = false;

            string cifcPath = GetCIFCPath();
            Process cifProcess = new Process();
            if (!String.IsNullOrEmpty(cifcPath))
            {
                cifProcess.StartInfo.FileName = cifcPath;

                //Temporary change the working directory to input path to
                //get the file name only, this helps to reduce ultra long command
                //string issue with SDK.
                string currentDirectory = Directory.GetCurrentDirectory();
                // Unlike CompileWithCIFC, this takes the folder from InputFile as given, so a
                // relative input folder is read against the working directory in force before the
                // change.
                string inputFileDirectory = Path.GetDirectoryName(InputFile);
                if (!String.IsNullOrEmpty(inputFileDirectory) &&
                    (currentDirectory != Path.GetFullPath(inputFileDirectory)))
                {
                    Directory.SetCurrentDirectory(Path.GetFullPath(inputFileDirectory));
                }
                InputFile = Path.GetFileName(InputFile);

                //Create the output folder if not exist..
                string outputDirectory = Path.GetDirectoryName(OutputFile);
                if (!CreateDirectoryIfNotExist(outputDirectory))
                {
                    Directory.SetCurrentDirectory(currentDirectory);
                    return false;
                }

                if (!HasWritePermission(outputDirectory))
                {
                    Directory.SetCurrentDirectory(currentDirectory);
                    return false;
                }

                string outFileString = OutputFile;
                string inputFileString = InputFile;
                
                if (InputFile.IndexOf(' ') > 0)
                {
                    inputFileString = "\"" + inputFileString + "\"";
                }

                if (OutputFile.IndexOf(' ') > 0)
                {
                    outFileString = "\"" + outFileString + "\"";
                }

                // The tool is called with -input_mif and -pre, and each path is quoted only when a
                // space appears after its first character.
                cifProcess.StartInfo.Arguments = "-input_mif " + inputFileString + " -pre " + outFileString;
                // The return value is ignored. Any error-stream text has already been stored in
                // Errors and is checked in the loop below.
                ExecuteCIFC(cifProcess);
                decompileResult = true;
                
                //Treat as fail when an error ocurs.
                foreach ( string error in _errors)
                {
                    // The check is case-sensitive. An entry containing "warning" still counts as
                    // success, but one containing only "Warning" marks the run as failed.
                    if ( error.IndexOf("warning") < 0)
                    {
                        decompileResult = false;
                        break;
                    }
                }

                if (decompileResult)
                {
                    if (!Path.IsPathRooted(OutputFile))
                    {
                        OutputFile = SystemUtilities.ResolvePath(Path.Combine(inputFileDirectory, InputFile), OutputFile);
                    }
                    _errors.Add(String.Format(Properties.Resources.msgDecompileOutFileName, OutputFile));
                }

                //Restore to old working directory.
                Directory.SetCurrentDirectory(currentDirectory);
            }
            else
            {
                _errors.Add(Properties.Resources.errCantFindCifcExe);
                decompileResult = false;
            }

            return decompileResult;
        }

        /// <summary>
        /// Hides the tool's window, disables shell execution, and reads everything the tool writes
        /// to its error stream. It returns true only when that stream is empty. A non-empty stream
        /// is stored in Errors as a single entry.
        /// </summary>
        private bool ExecuteCIFC(Process cifProcess)
        {
            bool executeCIFCResult = false;

            cifProcess.StartInfo.UseShellExecute = false;
            cifProcess.StartInfo.CreateNoWindow = true;
            cifProcess.StartInfo.RedirectStandardError = true;

            try
            {
                cifProcess.Start();

                // Reading to the end blocks until the tool closes its error stream, which normally
                // happens when it exits. Standard output is not redirected.
                string output = cifProcess.StandardError.ReadToEnd();
                if (!String.IsNullOrEmpty(output))
                {
                    _errors.Add(output);
                }
                else
                {
                    executeCIFCResult = true;
                }
            }
            catch
            {
                // Any exception from starting the process or from reading its stream is reported
                // as the tool not being on the path.
                _errors.Add( Properties.Resources.errCifcExeNotInPath);
                executeCIFCResult = false;
            }

            return executeCIFCResult;
        }

        /// <summary>
        /// Returns the full path of the tool, or an empty string if no copy is found or any
        /// exception occurs during the search.
        /// </summary>
        private string GetCIFCPath()
        {
            string filePath = String.Empty;
            string tempPath = String.Empty;
            DirectoryInfo parentDirectoryInfo = null;

            try
            {
                string currentPath = Path.GetDirectoryName(SystemUtilities.GetExePath());
                tempPath = Path.Combine(currentPath, CifcExe);
                // The parent of the candidate file is the executable's own folder, so the fallback
                // search starts there.
                parentDirectoryInfo = Directory.GetParent(tempPath);

                if (!String.IsNullOrEmpty(tempPath))
                {
                    if (File.Exists(tempPath))
                    {
                        filePath = tempPath;
                    }
                    //Not available at higher level, try to search in sub folders...
                    else if (parentDirectoryInfo != null)
                    {
                        // The search covers every subfolder below that folder. The first match in
                        // the order Directory.GetFiles returns is used.
                        string[] files = Directory.GetFiles(parentDirectoryInfo.FullName, CifcExe, SearchOption.AllDirectories);

                        if (files.Length > 0)
                        {
                            filePath = files[0];
                        }
                    }
                }
            }
            catch
            {
                filePath = String.Empty;
            }
            return filePath;
        }

        /// <summary>
        /// Returns false for a null folder or a failed creation, and true for an empty folder name
        /// or one that already exists or was just created.
        /// </summary>
        private bool CreateDirectoryIfNotExist(string directory)
        {
            if (directory == null)
            {
                return false;
            }

            if ((directory != String.Empty) && !Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    // The message names the folder of OutputFile, not the folder passed in. All
                    // callers here pass that same folder.
                    string error = String.Format(Properties.Resources.errCantCreateOutputDir,
                                                 Path.GetDirectoryName(OutputFile), ex.Message);
                    _errors.Add(error);
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Checks that the folder can be written to by writing, then deleting, a temporary file
        /// with a unique "Temp_&lt;guid&gt;.TMP" name. A folder that does not exist returns false
        /// without adding a message.
        /// </summary>
        private bool HasWritePermission(string directory)
        {
            bool permissionResult = false;

            if (Directory.Exists(directory))
            {
                string tempFile = Path.Combine(directory, "Temp_" + Guid.NewGuid() + ".TMP");
                try
                {
                    File.WriteAllText(tempFile, "Test");

                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                        permissionResult = true;
                    }
                }
                catch
                {
                    permissionResult = false;
                    string error = String.Format(Properties.Resources.errFileCreationFailed,
                                                 Path.GetDirectoryName(OutputFile));
                    _errors.Add(error);
                }
            }

            return permissionResult;
        }

        private bool ConvertToRMFormat()
        {
            bool resultOfConvertToMIF = false;
            try
            {
                StreamReader reader = File.OpenText(OutputFile);
                string code = reader.ReadToEnd();
                reader.Close();

                List<LuaTable> tables = GetLuaTables(code);
                // FormatTable changes the table code in place. Its result decides whether the
                // include line for the privilege file is written first.
                bool addBrewPrivInclude = FormatTable(ref tables);
                StreamWriter writer = new StreamWriter(OutputFile);
                writer.Write(GetCodeFromTables(tables, addBrewPrivInclude));
                writer.Close();

                resultOfConvertToMIF = true;

            }
            catch (Exception ex)
            {
                _errors.Add(String.Format(Properties.Resources.errFileFormattingFailed, ex.Message));
            }

            return resultOfConvertToMIF;
        }

        /// <summary>
        /// Joins the tables in parse order, with each table followed by a line break. The include
        /// line and a blank line come first when any privilege name matched.
        /// </summary>
        private string GetCodeFromTables(List<LuaTable> tables, bool addBrewPrivInclude)
        {
            string code = string.Empty;

            if (addBrewPrivInclude)
            {
                code += ("include \"AEEPLPrivs.bid\"" + Environment.NewLine + Environment.NewLine);
            }

            foreach (LuaTable table in tables)
            {
                code += table.TableCode;
                code += Environment.NewLine;
            }

            return code;
        }

        /// <summary>
        /// Only the tables from the parse are kept; the other lists the parser returns are
        /// discarded.
        /// </summary>
        private List<LuaTable> GetLuaTables(string code)
        {
            List<LuaTable> luaTables;
            List<string> functions;
            List<string> operators;
            Dictionary<string, string> constants;
            Dictionary<string, string> keywords;
            bool resultFlag;
            CIFCodeParser.ParseCode(code, out luaTables, out functions, out operators,
                                    out constants, out keywords, out resultFlag, false);

            return luaTables;
        }

        /// <summary>
        /// Rewrites selected table types into script form. Hex numeric fields are turned into
        /// decimal, trailing commas are removed from ACL paths, and data fields are decoded. Fields
        /// are split on the line breaks that the parser joined them with, and joined back with the
        /// same, so each field keeps its own line. Returns true only if a PrivLevel table matched
        /// a named privilege.
        /// </summary>
        private bool FormatTable(ref List<LuaTable> tables)
        {
            // Fields are split on Environment.NewLine, so code whose line breaks differ from the
            // platform's newline stays one field.
            string[] seperator = new string[] { Environment.NewLine };
            bool resultFlag = false;


            for (int count = 0; count < tables.Count; count++)
            {
                LuaTable table = tables[count];
                // Type names are compared case-sensitively, so "modrsc" is left unchanged.
                if (string.Equals(table.Type, "ModRsc")
                    || string.Equals(table.Type, "Applet")
                    || string.Equals(table.Type, "FS_Quota")
                    || string.Equals(table.Type, "FS_ACL_Grant")
                    || string.Equals(table.Type, "FIFO_ACL_Grant")
                    || string.Equals(table.Type, "SysRsc"))
                {
                    string[] fields = table.TableCode.Split(seperator, StringSplitOptions.None);
                    for (int index = 0; index < fields.Length; index++)
                    {
                        // A value that itself contains '=' gives more than two parts. Such a field
                        // is skipped by the two-part branch below, though "data" fields are still
                        // handled.
                        string[] field = fields[index].Split(new[] { '=' });
                        string paramName = field[0].Trim();

                        if (string.Equals(table.Type, "ModRsc") && paramName.Equals("data"))
                        {
                            FormatDataOfModRsc(table.TableCode, ref fields[index]);
                        }
                        else if (string.Equals(table.Type, "SysRsc") && paramName.Equals("data"))
                        {
                            FormatDataOfSysRsc(ref fields[index]);
                        }
                        else if (2 == field.Length)
                        {
                            if (string.Equals(table.Type, "ModRsc")
                                || string.Equals(table.Type, "Applet")
                                || string.Equals(table.Type, "FS_Quota"))
                            {
                                if (string.Equals(paramName, "type")
                                    || string.Equals(paramName, "id")
                                    || string.Equals(paramName, "resbaseid")
                                    || string.Equals(paramName, "applethostid")
                                    || string.Equals(paramName, "max_files")
                                    || string.Equals(paramName, "max_space"))
                                {
                                    // Surrounding spaces and commas are trimmed before the hex
                                    // test. For example, "    id = 0x1A," has the value "0x1A",
                                    // which becomes "26", and the line becomes "    id = 26,".
                                    string originalValue = field[1].Trim(new char[] { ' ', ',' });
                                    string formatedValue = originalValue;
                                    if (formatedValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // More than eight hex digits makes Convert.ToInt32 throw,
                                        // which ConvertToRMFormat reports as a formatting failure.
                                        // Exactly eight digits with the top bit set give a
                                        // negative number.
                                        formatedValue = Convert.ToInt32(formatedValue.Substring(2), 16).ToString();
                                    }
                                    // Replace changes every place in the line where the value text
                                    // appears, not just the value after '='.
                                    fields[index] = fields[index].Replace(originalValue, formatedValue);
                                }
                            }
                            else if (string.Equals(table.Type, "FS_ACL_Grant")
                                || string.Equals(table.Type, "FIFO_ACL_Grant"))
                            {
                                if (string.Equals(paramName, "path"))
                                {
                                    // Drops trailing commas from the path value. For example, path
                                    // = "/a", becomes path = "/a".
                                    fields[index] = fields[index].Replace(field[1], field[1].TrimEnd(new[] { ',' }));
                                }
                            }
                        }
                    }

                    tables[count].TableCode = string.Join(Environment.NewLine, fields);
                }
                else if (string.Equals(table.Type, "PrivLevel"))
                {
                    string tableCode = table.TableCode;
                    // Each PrivLevel table overwrites the flag, so with several such tables only
                    // the last one decides whether the include line is written.
                    resultFlag = FormatPrivLevelDetails(ref tableCode);
                    tables[count].TableCode = tableCode;
                }
            }
            return resultFlag;
        }

       
        /// <summary>
        /// Replaces a ModRsc "data" line with a call built from its escaped contents. The decoder
        /// is chosen by the table's own type field. Unsupported types, or an empty decoded result,
        /// leave the line as it was.
        /// </summary>
        private void FormatDataOfModRsc(string tableCode, ref string data)
        {
            int separatorIndex = data.IndexOf('=');
            if (-1 != separatorIndex)
            {
                string originalData = data;
                // A trailing quote-and-comma is removed first. The '=' position found above stays
                // valid because only the end of the line changes.
                if (data.EndsWith("\","))
                {
                    data = data.Remove(data.Length - "\",".Length);
                }
                // For example, `    data = "\002Hi",` leaves `\002Hi` to decode. A string resource
                // then gives a line such as data = fn("Hi"), where fn is the function named for
                // 0x02, and the original indent is not kept.
                string formatedData = data.Substring(separatorIndex + 1).Trim().TrimStart(new char[] { '"' });

                // The first "type" anywhere in the table code is used. Its value runs from the
                // next '=' to the first comma or line break.
                int typeIndex = tableCode.IndexOf("type");
                if (-1 != typeIndex)
                {
                    int typeValueSeparatorIndex = tableCode.IndexOf('=', typeIndex);
                    if (-1 != typeValueSeparatorIndex)
                    {
                        char[] terminator = new char[]{',', '\r', '\n'};
                        int typeValueTerminatorIndex = tableCode.IndexOfAny(terminator, typeValueSeparatorIndex);
                        string typeString =
                            tableCode.Substring(typeValueSeparatorIndex + 1,
                                                typeValueTerminatorIndex - (typeValueSeparatorIndex + 1)).Trim();
                        int type = StringUtilities.GetValueFromString(typeString);

                        string formatedDataFunction = string.Empty;

                        switch (type)
                        {
                            case XmlConstants.StringType:
                                formatedDataFunction = GetFormattedStringData(formatedData);
                                break;
                            case XmlConstants.ObjectType:
                                formatedDataFunction = GetFormattedObjectData(formatedData);
                                break;
                            case XmlConstants.BinaryType:
                                formatedDataFunction = GetFormattedBinaryData(formatedData);
                                break;
                        }

                        if (!string.IsNullOrEmpty(formatedDataFunction))
                        {
                            data = string.Format("data = {0},", formatedDataFunction);
                        }
                        else
                        {
                            data = originalData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes an escaped string whose first three-digit group gives the encoding. The result
        /// is written as a call to the function named for that encoding. Input without a leading
        /// backslash, or whose group reads as zero, gives an empty string, and the caller then
        /// keeps the original line.
        /// </summary>
        private string GetFormattedStringData(string data)
        {
            string formattedString = string.Empty;

            if (data.StartsWith("\\"))
            {
                string encodedValue = data.Substring(1, 3);
                int encodeType = StringUtilities.GetValueFromString(encodedValue);

                if (0 != encodeType)
                {
                    int offset = 0;
                    // For encodings 2 and 3 only the first four-character group is skipped. Every
                    // other encoding also skips a second group, so eight characters are dropped in
                    // total.
                    if (2 == encodeType || 3 == encodeType)
                    {
                        offset = 4;
                    }
                    else
                    {
                        offset = 8;
                    }
                    data = data.Substring(offset);

                    if (data.StartsWith("\\000"))
                    {
                        // When the remaining text begins with "\000", every "\000" in it is
                        // removed and the rest is used as it is, without byte decoding.
                        formattedString = data.Replace("\\000", "");
                    }
                    else if (data.StartsWith("\\") || 0xFF == encodeType || data.Contains("\\"))
                    {
                        // Escaped data, any data containing a backslash, and all 0xFF data are
                        // turned into bytes first and then decoded with the chosen encoding.
                        byte[] byteData = GetByteData(data);
                            
                        Encoding encoding = null;
                        switch (encodeType)
                        {
                            case 0xFF:
                                encoding = new UnicodeEncoding();
                                break;

                            case 0xFA:
                            case 0xFE:
                                // The Korean, Japanese and Chinese names resolve only through the
                                // code-pages provider registered in the static constructor. Where
                                // these code pages are not built in, GetEncoding throws without
                                // it.
                                encoding = Encoding.GetEncoding("ks_c_5601-1987");
                                break;

                            case 0xFD:
                                encoding = Encoding.GetEncoding("shift_jis");
                                break;

                            case 0xFC:
                                encoding = Encoding.GetEncoding("gb2312");
                                break;

                            case 0x03:
                                encoding = Encoding.GetEncoding("iso-8859-1");
                                break;

                            case 0x02:
                            default:
                                encoding = new UTF8Encoding();
                                break;
                        }
                        if(encoding != null && byteData != null)
                        {
                            formattedString = encoding.GetString(byteData);
                        }

                    }
                    else
                    {
                        formattedString = data;
                    }

                    // The encoding number is written as at least two upper-case hex digits, for
                    // example 2 as "0x02" and 255 as "0xFF". That text is then used to look up the
                    // function name.
                    string hexValue = string.Format("0x{0:X2}", encodeType);

                    string encodeFunction = EncodingUtil.GetEncodingFunctionFromValue(hexValue);
                    // Carriage returns and line feeds are written back as escape sequences so the
                    // call stays on one line.
                    formattedString = formattedString.Replace("\r", "\\r");
                    formattedString = formattedString.Replace("\n", "\\n");
                    formattedString = string.Format("{0}(\"{1}\")", encodeFunction, formattedString);

                }
            }

            return formattedString;
        }
        /// <summary>
        /// Splits an object resource into a MIME type and a data part. Non-binary MIME types have
        /// their data written to a temporary file that the script refers to; for
        /// "application/octet-stream" the data is put inline.
        /// </summary>
        private string GetFormattedObjectData(string data)
        {
            string formattedString = string.Empty;

            if (data.StartsWith("\\"))
            {
                // The MIME type starts four characters after the second backslash, that is, after
                // the second group. For example, in \001\000image/png\000 the type begins at index
                // 8. If there is no second backslash, the start is fixed at 8.
                int mimeTypeOffset = data.IndexOf('\\', 1);
                if (-1 == mimeTypeOffset)
                {
                    mimeTypeOffset = 8;
                }
                else
                {
                    mimeTypeOffset = mimeTypeOffset + 4;
                }

                string mimeType = data.Substring(mimeTypeOffset,
                                                 data.IndexOf('\\', mimeTypeOffset) - mimeTypeOffset);
                string extension = string.Empty;
                bool isBinary = mimeType.Equals("application/octet-stream",
                                                StringComparison.OrdinalIgnoreCase);
                if (!isBinary)
                {
                    extension = MimeTypes.ExtensionFromMimeType(mimeType);
                }

                // The data part starts after the MIME type and the four-character "\000" that
                // follows it.
                int actualDataOffset = mimeTypeOffset + mimeType.Length + "\\000".Length;
                data = data.Substring(actualDataOffset);

                byte[] byteData = GetByteData(data);
                if (!isBinary)
                {

                    if (byteData != null)
                    {
                        // The bytes are written to a file with a unique "Temp_<guid>" name and an
                        // extension chosen from the MIME type, placed beside OutputFile. The
                        // script refers to that file by a path relative to OutputFile's folder.
                        string fileName = "Temp_" + Guid.NewGuid();
                        fileName = Path.Combine(Path.GetDirectoryName(OutputFile), fileName + extension);
                        BinaryWriter writer = new BinaryWriter(File.OpenWrite(fileName));
                        writer.Write(byteData);
                        writer.Flush();
                        writer.Close();
                        formattedString = string.Format("ImageRscData(\"{0}\", BytesOfFile(\"{1}\"))", mimeType,SystemUtilities.GetRelativePath(Path.GetDirectoryName(OutputFile),fileName));
                    }
                    else
                    {
                        // Empty data still gives a call with an empty file name.
                        formattedString = string.Format("ImageRscData(\"{0}\", BytesOfFile(\"\"))", mimeType);
                    }
                }
                else
                {
                    if (IsTextResource(data))
                    {
                        formattedString = GetFormattedStringData(data);
                    }
                    else
                    {
                        if (byteData != null)
                        {

                            foreach (byte singleByte in byteData)
                            {
                                // Each byte becomes a backslash followed by its decimal value. For
                                // example, bytes 1 and 255 give "\1\255".
                                formattedString += ("\\" + singleByte.ToString());
                            }
                        }
                        formattedString = "\"" + formattedString + "\"";
                    }
                    formattedString = string.Format("ImageRscData(\"{0}\", {1})", mimeType, formattedString);
                }
            }

            return formattedString;
        }

        /// <summary>
        /// Chooses text decoding when the data's leading groups mark it as text. Otherwise the
        /// bytes are listed as decimal escapes in one quoted string, and empty data gives "".
        /// </summary>
        private string GetFormattedBinaryData(string data)
        {
            string formattedString = string.Empty;

            if (IsTextResource(data))
            {
                formattedString = GetFormattedStringData(data);
            }
            else
            {
                byte[] byteData = GetByteData(data);
                if (byteData != null)
                {

                    foreach (byte singleByte in byteData)
                    {
                        formattedString += ("\\" + singleByte.ToString());
                    }
                }
                formattedString = "\"" + formattedString + "\"";
            }
            return formattedString;
        }

        /// <summary>
        /// Turns escaped text into bytes and returns null for null or empty input. A backslash
        /// followed by three decimal digits up to 255 is one byte, and any characters after those
        /// digits are stored as their own codes. For example, `\065BC` gives 65, 66, 67. Other
        /// backslash pairs are C-style escapes, so `\n\065` gives 10, 65.
        /// </summary>
        private byte[] GetByteData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            bool isByteCharactor = true;
            if (!data.StartsWith("\\"))
            {
                // A leading backslash is added so that the loop below can treat the whole string
                // as one segment. isByteCharactor records this so that the added backslash is not
                // read as an escape or as the start of a decimal byte.
                data = '\\' + data;
                isByteCharactor = false;
            }

            int dataLength = data.Length;
            List<byte> parsedBytes = new List<byte>();

            int index = 0;
            while (index < dataLength)
            {
                // Each pass handles one segment. A segment runs from one backslash up to, but not
                // including, the next backslash, or to the end of the text.
                int seperatorOffset = data.IndexOf('\\', index);
                if (-1 == seperatorOffset)
                {
                    break;
                }

                int terminatorOffset = data.IndexOf('\\', seperatorOffset + 1);
                string tempData = string.Empty;
                int endOfValue = terminatorOffset - seperatorOffset;
                bool validByteData = true;
                // Two backslashes in a row are an escaped backslash. The segment is stretched to
                // the backslash after the pair, and the pair is then decoded by the escape branch.
                if (1 == endOfValue)
                {
                    validByteData = false;
                    terminatorOffset = data.IndexOf('\\', seperatorOffset + 2);
                    endOfValue = terminatorOffset - seperatorOffset;
                }
                else if ((isByteCharactor || 0 != seperatorOffset) && ((3 <= endOfValue) || (3 <= data.Length - (seperatorOffset + 1))))
                {
                    tempData = data.Substring(seperatorOffset + 1, 3);
                    byte nativeByte = 0;
                    // byte.TryParse rejects values above 255 and anything not made of digits. For
                    // example, "\300" fails here and is decoded as an escape instead, giving the
                    // codes of '3', '0' and '0'.
                    if (byte.TryParse(tempData, out nativeByte))
                    {
                        parsedBytes.Add(nativeByte);

                        string remainingData = string.Empty;
                        if (endOfValue > -1)
                        {
                            // For a final segment, endOfValue is negative, so the rest of the text
                            // is used instead.
                            remainingData = data.Substring(seperatorOffset + 1, endOfValue - 1);
                        }
                        else
                        {
                            remainingData = data.Substring(seperatorOffset + 1, data.Length - (seperatorOffset + 1));
                        }

                        if (remainingData.Length > tempData.Length)
                        {

                            string remainingRawData =
                                remainingData.Substring(tempData.Length, remainingData.Length - tempData.Length);

                            foreach (char rawByte in remainingRawData)
                            {
                                parsedBytes.Add(GetByteEquivalent(rawByte, false));
                            }
                        }
                    }
                    else
                    {
                        validByteData = false;
                    }
                }
                else
                {
                    validByteData = false;
                }

                // Decodes the segment character by character. A backslash and the character after
                // it count as one escape, and every other character is stored as its own code. For
                // example, the added backslash before "AB" gives 65 and 66.
                if (!validByteData)
                {
                    if (endOfValue > -1)
                    {
                        tempData = data.Substring(seperatorOffset, endOfValue);
                    }
                    else
                    {
                        tempData = data.Substring(seperatorOffset, data.Length - seperatorOffset);
                    }

                    int length = tempData.Length;
                    int characterIndex = 0;
                    while (characterIndex < length)
                    {
                        char character = tempData[characterIndex];

                        if ('\\' == character)
                        {
                            char nextCharacter = '\0';
                            //A trailing '\\' is taken as the character itself.
                            if (characterIndex < length - 1)
                            {
                                nextCharacter = tempData[characterIndex + 1];
                            }
                            else
                            {
                                nextCharacter = character;
                            }

                            bool handleSpecialChar = true;

                            //The leading '\\' added to data which did not start with one
                            //is followed by a plain character, not an escape sequence.
                            if ((0 == seperatorOffset) && (0 == characterIndex) && !isByteCharactor)
                            {
                                handleSpecialChar = false;
                            }

                            parsedBytes.Add(GetByteEquivalent(nextCharacter, handleSpecialChar));
                            characterIndex = characterIndex + 2;
                        }
                        else
                        {
                            characterIndex = characterIndex + 1;
                            //If it is not a '\\' means it is already parsed so just call straight convert and return..
                            parsedBytes.Add(GetByteEquivalent(character, false));
                        }
                    }
                }
                // The next pass starts at the backslash that ended this segment. A final segment
                // ends the loop.
                if (endOfValue > -1)
                {
                    index = seperatorOffset + endOfValue;
                }
                else
                {
                    index = data.Length;
                }
            }
            return parsedBytes.ToArray();
        }

        //Function to get Native Byte Code from from alpha Like \a=7
        //if second parameter is passed true when special character parsing else plain conversion occurs
        private byte GetByteEquivalent(char ch, bool checkForSepcialCharacter)
        {
            byte byteEquivalent = 0;
            // When escapes are not being handled, and for any unmapped letter, the result is the
            // character's code. Convert.ToByte throws for any character above U+00FF.
            if (checkForSepcialCharacter)
            {
                switch (ch)
                {
                    case 'a':
                        byteEquivalent = Convert.ToByte('\a');
                        break;

                    case 'b':
                        byteEquivalent = Convert.ToByte('\b');
                        break;

                    case 'f':
                        byteEquivalent = Convert.ToByte('\f');
                        break;

                    case 'n':
                        byteEquivalent = Convert.ToByte('\n');
                        break;

                    case 'r':
                        byteEquivalent = Convert.ToByte('\r');
                        break;

                    case 't':
                        byteEquivalent = Convert.ToByte('\t');
                        break;

                    case 'v':
                        byteEquivalent = Convert.ToByte('\v');
                        break;

                    case '\'':
                        byteEquivalent = Convert.ToByte('\'');
                        break;

                    case '"':
                        byteEquivalent = Convert.ToByte('\"');
                        break;

                    case '\\':
                        byteEquivalent = Convert.ToByte('\\');
                        break;
                    case 's':
                    case 'u':
                    default:
                        byteEquivalent = Convert.ToByte(ch);
                        break;
                }
            }
            else
            {
                byteEquivalent = Convert.ToByte(ch);
            }
            return byteEquivalent;
        }

        /// <summary>
        /// Returns true when the data's leading group names one of the text encodings. For any
        /// encoding except 0x02 and 0x03, the group at characters 5 to 7 must also read as 0xFE.
        /// Data that is too short makes Substring throw, and ConvertToRMFormat reports this as a
        /// formatting failure.
        /// </summary>
        private bool IsTextResource(string data)
        {
            bool result = false;
            if (data.StartsWith("\\"))
            {
                string encodedValue = data.Substring(1, 3);
                encodedValue = string.Format("0x{0:X2}", StringUtilities.GetValueFromString(encodedValue));

                if (encodedValue.Equals("0xff", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0x03", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0x02", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0xfe", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0xfd", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0xfc", StringComparison.OrdinalIgnoreCase)
                    || encodedValue.Equals("0xfa", StringComparison.OrdinalIgnoreCase)
                    )
                {
                    result = true;
                    if (!encodedValue.Equals("0x03", StringComparison.OrdinalIgnoreCase)
                         && !encodedValue.Equals("0x02", StringComparison.OrdinalIgnoreCase))
                    {
                        encodedValue = data.Substring(5, 3); //To overwrite special chracter
                        encodedValue = string.Format("0x{0:X2}", StringUtilities.GetValueFromString(encodedValue));
                        if (!encodedValue.Equals("0xfe", StringComparison.OrdinalIgnoreCase))
                        {
                            result = false;
                        }

                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Replaces a SysRsc "data" value with one hex number built from its bytes, last byte
        /// first. For example, `data = "\001\002",` becomes `data = 0x201`; the trailing comma is
        /// dropped along with the old value.
        /// </summary>
        private void FormatDataOfSysRsc(ref string data)
        {
            int separatorIndex = data.IndexOf('=');
            if (-1 != separatorIndex)
            {
                string formatedData = data.Substring(separatorIndex + 1);
                string quotedValue = formatedData.Trim().TrimEnd(new[] { ',' });
                string value = quotedValue.Trim(new[] { '"' });
                // An empty quoted value gives null here, and the loop below then throws.
                // ConvertToRMFormat catches that and reports it as a formatting failure.
                byte[] byteData = GetByteData(value);
                string convertedValue = string.Empty;
                foreach (byte singleByte in byteData)
                {
                    // Each byte is put in front of what has been built so far. Bytes 1 and 2
                    // therefore give "0201", and its leading zeros are trimmed below.
                    convertedValue = string.Format("{0:x2}{1}", singleByte, convertedValue);
                }

                // An all-zero value keeps one zero and is written as " 0x0".
                if (convertedValue.StartsWith("0"))
                {
                    convertedValue = convertedValue.TrimStart(new[] { '0' }).PadLeft(1, '0');
                }
                convertedValue = " 0x" + convertedValue;
                data = data.Replace(formatedData, convertedValue);

            }
        }

        //Example
        // id = 0::System,3b0ce80a::System,32dc29dc::System,
        // port = 0::System,3b0ce8ee::System,32dc29dc::System,
        //  MIF Format needed such as
        // id = PRIV_SND,PRIV_SYS_CALENDAR,0x19,
       
        private bool FormatPrivLevelDetails(ref string data)
        {
            // Decomposition of a combined privilege bitmask into named privileges. Privileges are
            // taken from largest value down; each whose bits are all set in the mask is subtracted
            // and its name is prepended. For example, with privileges of 0x10 and 0x02 and a mask
            // of 0x19, 0x10 is taken, leaving 0x09, and 0x02 is not in it. Whatever remains is
            // appended as hex, so the result is "0x10-name, 0x09". Returns true if at least one
            // name matched; the caller then emits the privilege include line.
            bool result = false;

            int separatorIndex = data.IndexOf('{');
            if (-1 != separatorIndex)
            {
                // Takes the text between the braces without its closing brace. For example, "{
                // 0x19, }" leaves "0x19," and then "0x19" once the trailing comma is removed.
                string privString = data.Substring(separatorIndex + 1).Trim().TrimEnd(new[] { '}' }).Trim();
                string valueToChange = privString.TrimEnd(new[] { ',' });

                int privValue = StringUtilities.GetValueFromString(valueToChange);

                List<Privilege> privilegeList = ModuleBuitInItems.GetBrewPrivileges();
                // The sort runs largest first, so a combined privilege such as 0xffff is taken whole.
                privilegeList.Sort(ComparePrivileges);
                StringBuilder formattedString = new StringBuilder();
                foreach (Privilege privilege in privilegeList)
                {
                        int privilegeValue = StringUtilities.GetValueFromString(privilege.PrivilegeCLSID);
                        // A privilege matches only when all of its bits are set in the remaining
                        // mask. Subtracting it then clears exactly those bits, so later, smaller
                        // privileges are checked against what is left.
                        if ((privilegeValue & privValue) == privilegeValue)
                        {
                            privValue = privValue - privilegeValue;
                            // Each name is put in front of the others, and privileges are taken
                            // largest first, so the final list runs from the smallest matched
                            // value to the largest.
                            formattedString.Insert(0, privilege.PrivilegeName + ", ");
                            result = true;
                        }
                }
                if (0 < privValue)
                {
                    // The remainder is written with at least two upper-case hex digits, for
                    // example 9 as "0x09".
                    formattedString.Append(String.Format("0x{0:X2}", privValue));
                }

                // Every appearance of the original value in the table code is replaced. The final
                // trims remove the ", " left after the last name when no remainder follows, so
                // matching only 0x10 and 0x08 gives two names joined by a comma.
                data = data.Replace(valueToChange, formattedString.ToString().Trim().TrimEnd(new[] { ',' }));
            }

            return result;
        }

      /// <summary>
      /// Sorts by numeric CLSID value, largest first. It returns 1, placing the first privilege
      /// after the second, whenever the first is not larger than the second.
      /// </summary>
      private static int ComparePrivileges(Privilege firstPrivilege, Privilege secondPrivilege)
      {
         int intFirstPriv = StringUtilities.GetValueFromString(firstPrivilege.PrivilegeCLSID);
         int intSecondPriv = StringUtilities.GetValueFromString(secondPrivilege.PrivilegeCLSID);
         
         if (intFirstPriv <= intSecondPriv)
         {
            return 1;
         }
         else
         {
            return -1;
         }
      }

        #endregion
    }
}
