/*
 * Converts an XML module description into a Lua-style CIF script and writes it out as UTF-8 text.
 * ConvertLegacy loads the XML and switches the working directory to the input file's folder for
 * the conversion. It then emits a require line for each DTD entity that has a system id, and hands
 * each top-level child to ProcessResources or ProcessModule. Every Process method appends to one
 * shared string passed by ref, so the output order follows the order of the calls and of the XML
 * children. Each emitter echoes its source XML through EmitLuaComment as a Lua block comment ahead
 * of the block it generates.
 */
using System;
using System.Collections.Generic; // List<>
using System.IO; // BinaryReader/Statics
using System.Text; // StringBuilder
using System.Text.RegularExpressions; // Regex
using System.Xml; // Cache BID
using CSCommon; // Settings Utility

namespace ResourceCore
{
	/// <summary>
	/// Helper Class to convert xml files to legacy CIF (mfx/pxf/axf/brx/dso/mif)
	/// </summary>
	public class BrxMfxConverter
	{
		/// <summary>
		///  Converts a given XML file to LUA CIF file
		/// </summary>
		///  <param name="inputPath">XML file path</param>
		/// <param name="outputPath">Generated file path</param>
		///  <returns></returns>
		public bool ConvertLegacy(string inputPath, string outputPath)
		{
			// Stays false when the input file is missing or empty, so the caller can tell that no
			// output was written. It becomes true only after the output file has been created and
			// filled.
			bool rv = false;

			string contents = string.Empty;

			// make sure file exists
			if (File.Exists(inputPath) == true)
			{
				string moduleXmlDocument = string.Empty;

				using (StreamReader sr = File.OpenText(inputPath))
				{
					moduleXmlDocument = sr.ReadToEnd();
					sr.Close();
				}

				if (string.IsNullOrEmpty(moduleXmlDocument) == false)
				{
					XmlDocument xmlDocument = new XmlDocument();
					// With no resolver, LoadXml does not fetch external resources; the entities
					// read below come from declarations in the document itself.
					xmlDocument.XmlResolver = null;

					// make sure the current directory is the same as the input file's
					// directory, so that relative paths are processed from there.
					string strCurrentDirectory = Directory.GetCurrentDirectory();
					// This is empty for a bare file name such as a.xml, and in that case the
					// working directory is left unchanged.
					string strOutputDirectory = Path.GetDirectoryName(inputPath);
					// A relative output path is the caller's, so it is fixed before the change.
					outputPath = Path.GetFullPath(outputPath);

					if(string.IsNullOrEmpty(strOutputDirectory) == false)
					{
						// The switch is skipped when the process already runs in that folder;
						// either way, relative resource paths in the XML resolve against the input
						// file's location.
						if(!strCurrentDirectory.Equals(Path.GetFullPath(strOutputDirectory)))
						{
							Directory.SetCurrentDirectory(Path.GetFullPath(strOutputDirectory));
						}
					}

					try
					{
						// Parsing and all emitting run inside the try. Any failure, such as
						// malformed XML or a non-numeric id, restores the working directory and is
						// then rethrown as a new Exception carrying the input path and the
						// original message.
						xmlDocument.LoadXml(moduleXmlDocument);

						// add auto-generation comment
						contents = string.Format(Properties.Resources.strAutoGenerationComment, inputPath, outputPath);

						// Without a DOCTYPE there are no entities, and no require lines are
						// emitted.
						if (xmlDocument.DocumentType != null)
						{
							string strEntityPath = string.Empty;

							// Create entity section
							foreach (XmlEntity xmlEntity in xmlDocument.DocumentType.Entities)
							{
								if (xmlEntity != null)
								{
									// we should only include entities with system ids
									if (!string.IsNullOrEmpty(xmlEntity.SystemId))
									{
										strEntityPath = xmlEntity.SystemId;

										// convert file paths to unix-style
										if (strEntityPath.Contains("\\"))
										{
											strEntityPath = strEntityPath.Replace("\\", "/");
										}

										string strExtension = Path.GetExtension(strEntityPath);

										// check extension
										if (strExtension.Equals(".brx", StringComparison.OrdinalIgnoreCase) ||
											strExtension.Equals(".dso", StringComparison.OrdinalIgnoreCase))
										{
											strEntityPath = Path.ChangeExtension(strEntityPath, ".car");
										}

										contents += "require \"" + strEntityPath + "\"\n\n";
									}
								}
							}
						}

						// enumerate children and format accordingly
						foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
						{
							// Element names are matched case-insensitively, and any other
							// top-level child is ignored. Sections appear in the output in the
							// order they appear in the document.
							switch (childNode.Name.ToLower())
							{
								case "strings":
								case "objects":
								case "binaries":
								case "resources":

									// The output path is passed so that file references can be
									// rewritten relative to the output file's folder.
									ProcessResources(childNode, outputPath, ref contents);

									break;

								case "brewmif":

									ProcessModule(childNode, ref contents);

									break;
							}
						}

						// if target mif/mfx/brx exist - delete them
						if (File.Exists(outputPath))
						{
							// An existing output file is removed and replaced completely, never
							// appended to.
							File.Delete(outputPath);
						}

						// create module file from modified content
						using (FileStream sw = File.Create(outputPath))
						{
							// The whole script is encoded as UTF-8 in one pass and written with a
							// single Write call.
							Byte[] line = (new UTF8Encoding(true)).GetBytes(contents);
							sw.Write(line, 0, line.Length);
							sw.Close();

							rv = true;
						}
					}
					catch (Exception ex)
					{
						//to prevent from letting application leaving in a wrong
						//working directory, return it to the original state here
						Directory.SetCurrentDirectory(strCurrentDirectory);
						// wrap exception and forward it
						throw new Exception(string.Format(Properties.Resources.msgBrxConversionException, inputPath, ex.Message));
					}

					//restore the current directory to the original setting
					Directory.SetCurrentDirectory(strCurrentDirectory);
				}
			}

			return rv;
		}

		#region Processing Nodes

		/// <summary>
		/// Looks up each known section by name and emits it. The output order is therefore always
		/// mimetypes, imported, exported, acls, privileges, applets, efs, whatever their order in
		/// the XML. A section that is not found emits nothing.
		/// </summary>
		private void ProcessModule(XmlNode moduleNode, ref string cifDocument)
		{
			XmlNode mimeNode = XmlUtility.FindFirstNodeNamed(moduleNode, "mimetypes");

			if (mimeNode != null)
			{
				ProcessMimeTypes(mimeNode, ref cifDocument);
			}

			XmlNode impNode = XmlUtility.FindFirstNodeNamed(moduleNode, "imported");

			if (impNode != null)
			{
				ProcessImported(impNode, ref cifDocument);
			}

			XmlNode expNode = XmlUtility.FindFirstNodeNamed(moduleNode, "exported");

			if (expNode != null)
			{
				ProcessExported(expNode, ref cifDocument);
			}

			XmlNode aclNode = XmlUtility.FindFirstNodeNamed(moduleNode, "acls");

			if (aclNode != null)
			{
				ProcessACLS(aclNode, ref cifDocument);
			}

			XmlNode privNode = XmlUtility.FindFirstNodeNamed(moduleNode, "privileges");

			if (privNode != null)
			{
				ProcessPrivileges(privNode, ref cifDocument);
			}

			XmlNode appletsNode = XmlUtility.FindFirstNodeNamed(moduleNode, "applets");

			if (appletsNode != null)
			{
				ProcessApplets(appletsNode, ref cifDocument);
			}

			XmlNode efsNode = XmlUtility.FindFirstNodeNamed(moduleNode, "efs");

			if (efsNode != null)
			{
				this.ProcessEFS(efsNode, ref cifDocument);
			}
		}

		/// <summary>
		/// Emits one FS_Quota block from the files and space attributes, and each missing attribute
		/// leaves its line out. For files 10 and space 4096 the block holds max_files =10, and
		/// max_space =4096 on separate tab-indented lines.
		/// </summary>
		private void ProcessEFS(XmlNode efs, ref string cifDocument)
		{
			EmitLuaComment(efs, ref cifDocument);

			string maxfiles = XmlUtility.FirstAttribute(efs, "files", string.Empty);
			string maxspace = XmlUtility.FirstAttribute(efs, "space", string.Empty);

			cifDocument += "FS_Quota {\n";
			if (!string.IsNullOrEmpty(maxfiles))
			{
				cifDocument += "\tmax_files =" + maxfiles + ",";
			}
			if(!string.IsNullOrEmpty(maxspace))
			{
				cifDocument += "\n\tmax_space =" + maxspace + "\n";
			}

			cifDocument += "}\n";
		}

		/// <summary>
		/// Walks the grandchildren of the acls node, so aclentry elements are found one level below
		/// each child. An entry without a path attribute emits only its comment. Each entry with a
		/// path becomes one FS_ACL_Grant block, holding one table per rights child followed by the
		/// path.
		/// </summary>
		private void ProcessACLS(XmlNode acls, ref string cifDocument)
		{
			foreach (XmlNode aclNode in acls.ChildNodes)
			{
                foreach (XmlNode aclentryNode in aclNode.ChildNodes)
                {
                    if (String.Equals(aclentryNode.Name, "aclentry", StringComparison.OrdinalIgnoreCase))
                    {
                        EmitLuaComment(aclentryNode, ref cifDocument);

                        string rscBaseId = XmlUtility.FirstAttribute(aclentryNode, "path", string.Empty);

                        if (!String.IsNullOrEmpty(rscBaseId))
                        {
                            cifDocument += " FS_ACL_Grant {\n";

                            foreach (XmlNode rightsNode in aclentryNode)
                            {
                                if (string.Equals(rightsNode.Name, "rights", StringComparison.OrdinalIgnoreCase))
                                {
                                    // firstTime records whether the groups list has been opened.
                                    // This puts the comma only between ids and closes the list
                                    // only when at least one child was seen.
                                    bool firstTime = true;
                                    string exact = string.Empty;
                                    string subtree = string.Empty;

                                    exact = XmlUtility.FirstAttribute(rightsNode, "exact", string.Empty);
                                    subtree = XmlUtility.FirstAttribute(rightsNode, "subtree", string.Empty);

                                    foreach (XmlNode groupsNode in rightsNode)
                                        {
                                            // Every child of rights contributes its clsid
                                            // attribute as one group, in document order.
                                            string groups = XmlUtility.FirstAttribute(groupsNode, "clsid", string.Empty);

                                            if (firstTime)
                                            {
                                                firstTime = false;
                                                cifDocument += "\t{\n\t\tgroups ={ ";
                                            }
                                            else
                                            {
                                                cifDocument += ", ";
                                            }
                                            cifDocument += groups;

                                        }
                                    if (!firstTime)
                                    {
                                      cifDocument += "},\n";
                                    }
                                 // perms joins exact and subtree with a slash, and a subtree of
                                 // NONE, in any letter case, leaves the right side empty. For
                                 // example, exact r with subtree NONE yields perms ="r/".
                                 cifDocument += "\t\tperms =\"" + exact + "/" + ((!String.Equals(subtree, "NONE", StringComparison.OrdinalIgnoreCase)) ? subtree : "") + "\",\n\t},\n";
                                }
                            }
                            cifDocument += "\tpath =\"" + rscBaseId + "\"\n}\n\n";
                        }
                    }
                }
                              
            }
		}

		/// <summary>
		/// Emits an Applet block for each applet child that has both baseid and clsid. It then
		/// emits that applet's Notifier blocks and, when its environment has usable settings, a
		/// ModRsc string resource. bEncpresent and strEncType cache the applets-level encoding
		/// across applets, so it is read only once, at the first applet that has an environment.
		/// </summary>
		private void ProcessApplets(XmlNode applets, ref string cifDocument)
		{
			bool bEncpresent = false;
			string strEncType = string.Empty;

			foreach (XmlNode childNode in applets.ChildNodes)
			{
				if (String.Equals(childNode.Name, "applet", StringComparison.OrdinalIgnoreCase))
				{
					EmitLuaComment(childNode, ref cifDocument);

					string rscBaseId = XmlUtility.FirstAttribute(childNode, "baseid", string.Empty);
					string clsId = XmlUtility.FirstAttribute(childNode, "clsid", string.Empty);
					// applethost defaults to 0 when it is absent.
					string hostId = XmlUtility.FirstAttribute(childNode, "applethost", "0");

					string type = string.Empty;
					int flag = 0;

					XmlNode typeNode = XmlUtility.FindFirstNodeNamed(childNode, "type");

					if (typeNode != null)
					{
						type = typeNode.InnerText;

						if (type != null)
						{
							type = type.ToLower();
						}
					}

					// The type element only selects a category flag, and the emitted type is 0 in
					// every case. An unknown or missing type adds no flag.
					switch (type)
					{
						case "game":
							flag = XmlConstants.AEE_AFLAG_GAME;
							type = "0";
							break;

						case "tools":
							flag = XmlConstants.AEE_AFLAG_TOOL;
							type = "0";
							break;

						case "web":
							flag = XmlConstants.AEE_AFLAG_WEB;
							type = "0";
							break;

						case "pim":
							flag = XmlConstants.AEE_AFLAG_PIM;
							type = "0";
							break;

						case "hidden":
							flag = XmlConstants.AEE_AFLAG_HIDDEN;
							type = "0";
							break;

						default:
							type = "0";
							break;
					}

					// processedFlags makes each distinct value string count once, so repeating a
					// value does not add its bit twice.
					List<string> processedFlags = new List<string>();

					// An applet without a flags element gets an empty one, so it converts with no
					// extra flags.
					XmlNode flagsNode = XmlUtility.FindFirstNodeNamed(childNode, "flags") ?? childNode.OwnerDocument.CreateElement("flags");

					foreach (XmlNode flagNode in flagsNode)
					{
						int currentflag = 0;
						string flagChild = XmlUtility.FirstAttribute(flagNode, "value", string.Empty);

						// Values are matched case-insensitively, and an unrecognised value adds 0.
						switch (flagChild.ToLower())
						{
							case "cfg":
								currentflag = 0x0002;
								break;

							case "systemcfg":
								currentflag = 0x0004;
								break;

							case "phone":
								currentflag = 0x0080;
								break;

							case "screensaver":
								currentflag = 0x0100;
								break;

							case "popup":
								currentflag = 0x1000;
								break;
						}


                        // Example: type game with flags cfg and popup gives the game flag plus
                        // 0x0002 plus 0x1000. A second cfg element is skipped because its value
                        // string is already in the list.
                        if (!String.IsNullOrEmpty(flagChild) && (processedFlags.Contains(flagChild) == false))
						{
                            processedFlags.Add(flagChild);

							flag += currentflag;
						}
					}

					// An applet missing baseid or clsid emits only its comment, with no Applet
					// block, notifiers or environment resource.
					if (!string.IsNullOrEmpty(rscBaseId) && !string.IsNullOrEmpty(clsId))
					{
						cifDocument += "Applet {\n";
						cifDocument += "\tresbaseid =" + rscBaseId + ",\n";
						cifDocument += "\tappletid =" + clsId + ",\n";
						cifDocument += "\ttype =" + type + ",\n";
						cifDocument += "\tflags =" + flag.ToString() + ",\n";
						cifDocument += "\tapplethostid =" + hostId;
						cifDocument += "\n}\n\n";

						XmlNode notificationsNode = XmlUtility.FindFirstNodeNamed(childNode, "notifications");

						if (notificationsNode != null)
						{
							List<string> segments = new List<string>();

							foreach (XmlNode notificationNode in notificationsNode.ChildNodes)
							{
								bool isAddNode = true;
								string notifier   = XmlUtility.FirstAttribute(notificationNode, "notifier", string.Empty);
								string mask		  = XmlUtility.FirstAttribute(notificationNode, "mask", string.Empty);

								// These two calls rewrite notifier and mask in place before they
								// are compared and emitted.
								ModuleBuitInItems.GetNotifierClassTypeValue(ref notifier);
								ModuleBuitInItems.GetMaskValueString(ref mask);
								if (string.Equals(mask, "NMASK_SHELL_ALL_KEYS"))
								{
									// Convert.ToString writes the negative int as its 32-bit
									// two's-complement hex, so this mask is emitted as 0xffff0040.
									mask = "0x" + Convert.ToString(-65472, 16);
								}

								// segments holds the notifier+mask pairs already written for this
								// applet, so a repeated pair emits only one Notifier block. The
								// list starts empty for each applet.
								foreach (string segment in segments)
								{
									if (segment.Equals(notifier + mask))
									{
										isAddNode = false;
										break;
									}
								}

								if (isAddNode)
								{
									segments.Add(notifier + mask);
									cifDocument += "Notifier {\n";
									cifDocument += "\tclstype =" + notifier + ",\n";
									cifDocument += "\tclsnotify =" + clsId + ",\n";
									cifDocument += "\tmask =" + mask + ",\n}\n\n";
								}


							}
						}

						XmlNode environmentNode = XmlUtility.FindFirstNodeNamed(childNode, "environment");

						if (environmentNode != null)
						{
							// Each app is allowed to have its own encoding type (although common in the app element).
							// The encoding per app is set at the environment element.
							// If encoding cannot be found on the environment element, then use the encoding from the app element.
							// Otherwise then set the globel encoding to the resource encoding.

							// Evaluate if XML file has encoding specified
							if (bEncpresent == false)
							{
								bEncpresent = true;

								// Read from the applets element itself and defaulting to Unicode;
								// later applets reuse the converted value rather than reading it
								// again.
								strEncType = XmlUtility.Attribute(applets, "encoding", "Unicode");
								if (!string.IsNullOrEmpty(strEncType))
								{
									strEncType = EncodingUtil.GetEncodingValueFromString(strEncType);
								}
								else
								{
									strEncType = EncodingUtil.GetEncodingValueFromString("Unicode");
								}
							}

							string strAppEncType = strEncType;

							// Look at app element for encoding
							string strAppEncoding = XmlUtility.FirstAttribute(childNode, "encoding", "not found");
							if (strAppEncoding != null && !strAppEncoding.Equals("not found"))
							{
								strAppEncType = EncodingUtil.GetEncodingValueFromString(strAppEncoding);
							}

							// Look at environment element for encoding
							string strResEncoding = XmlUtility.FirstAttribute(environmentNode, "encoding", "not found");
							if (strResEncoding != null && !strResEncoding.Equals("not found"))
							{
								strAppEncType = EncodingUtil.GetEncodingValueFromString(strResEncoding);
							}

							string cppSource = string.Empty;
							bool isFirst = true;
							foreach (XmlNode settingNode in environmentNode.ChildNodes)
							{
								if (String.Equals(settingNode.Name, "setting", StringComparison.OrdinalIgnoreCase))
								{
									// Names and values are lowercased, so the output is all lower
									// case. Settings missing either attribute are skipped.
									string name = XmlUtility.FirstAttribute(settingNode, "name", string.Empty).ToLower();
									string value = XmlUtility.FirstAttribute(settingNode, "value", string.Empty).ToLower();

									if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
									{
										// "OEMHost_cif.c" does not parse "WIDTH", "HEIGHT",
										// "COLORDEPTH" and "ANNUNCIATORS" type values.

										value = value.Replace("width", "w");
										value = value.Replace("height", "h");
										value = value.Replace("colordepth", "c");
										value = value.Replace("annunciators", "a");

										// Example: settings Display=WIDTH and Depth=COLORDEPTH
										// produce display=w;depth=c. A semicolon goes only between
										// pairs, and the replacements apply to any matching
										// substring of a value.
										if (isFirst)
										{
											isFirst = false;
										}
										else
										{
											cppSource += ";";
										}
										
										cppSource += name + "=" + value;

									}
								}
							}

							// Only emit valid environment
							if (cppSource.Length > 0)
							{
								// System Resource required - os resource base ID + 6
								int strResId = int.Parse(rscBaseId) + 6;
								// The resource id is the applet's baseid plus 6, so 1000 gives
								// 1006. A non-numeric baseid makes int.Parse throw. The data is an
								// EncStringRscData call with the resolved encoding and the joined
								// settings as one quoted string.
								cifDocument += "ModRsc {\n";
								cifDocument += "\tid = " + strResId.ToString() + ",\n";
								cifDocument += "\ttype = 1,\n";
								cifDocument += "\tdata = " + "EncStringRscData(" + strAppEncType + ",\"";
								cifDocument += cppSource + "\")\n}\n\n";
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the distinct non-empty clsid values of class children in first-seen order. It
		/// then emits the comment and, only when at least one id was found, a Dependencies block
		/// listing each id followed by a comma.
		/// </summary>
		private void ProcessImported(XmlNode imported, ref string cifDocument)
		{
            // this collection unique isn't really necessary if the GUI
            // Importer doesn't allow adding the same class twice.
            List<string> strUniqueClasses = new List<string>();
            foreach (XmlNode childNode in imported.ChildNodes)
            {
                if (string.Equals(childNode.Name, "class", StringComparison.OrdinalIgnoreCase))
                {
                    string classId = XmlUtility.FirstAttribute(childNode, "clsid", string.Empty);
                    if (!string.IsNullOrEmpty(classId) && (strUniqueClasses.Contains(classId) == false))
                    {
                        strUniqueClasses.Add(classId);
                    }
                }
            }
            EmitLuaComment(imported, ref cifDocument);

            if(strUniqueClasses.Count > 0)
            {
                cifDocument += "Dependencies  {";
                foreach (string classId in strUniqueClasses)
                {
                    cifDocument += "\n\t" + classId + ",";
                }
                cifDocument += "\n}\n\n";
            }
		}

		/// <summary>
		/// Every child, class or not, is echoed as a comment. Only class children with a clsid add
		/// a Class block.
		/// </summary>
		private void ProcessExported(XmlNode exported, ref string cifDocument)
		{
			foreach (XmlNode childNode in exported.ChildNodes)
			{
				EmitLuaComment(childNode, ref cifDocument);

				if (String.Equals(childNode.Name, "class", StringComparison.OrdinalIgnoreCase))
				{
					string classId = XmlUtility.FirstAttribute(childNode, "clsid", string.Empty);


					if (!string.IsNullOrEmpty(classId))
					{
						cifDocument += "Class {\n";
						cifDocument += "\tclassid =" + classId + ",\n";
						cifDocument += "}\n\n";
					}

				}
			}
		}

		private void ProcessMimeTypes(XmlNode mimeTypes, ref string cifDocument)
		{
			// bIncludeWritten keeps the include line to one copy per mimetypes section. The line
			// is written just before the SysRsc of the first complete entry whose base is exactly
			// AEECLSID_APP, and never if no such entry exists.
			bool bIncludeWritten = false;

			foreach (XmlNode childNode in mimeTypes.ChildNodes)
			{
				EmitLuaComment(childNode, ref cifDocument);

				string baseId = XmlUtility.FirstAttribute(childNode, "base", string.Empty);
				string handlerId = XmlUtility.FirstAttribute(childNode, "handler", string.Empty);
				string value = XmlUtility.FirstAttribute(childNode, "value", string.Empty);

				// Entries missing base, handler or value emit only their comment.
				if (!string.IsNullOrEmpty(baseId) &&
					!string.IsNullOrEmpty(handlerId) &&
					!string.IsNullOrEmpty(value))
				{
					if (!bIncludeWritten)
					{
						// Because we have a SysRsc, we need to write the appropriate
						// class for possible use in mime formats
						if (baseId.Equals("AEECLSID_APP"))
						{
							cifDocument += "include \"AEEClassIDs.h\"\n\n";
							bIncludeWritten = true;
						}
					}

					cifDocument += "SysRsc {\n";
					cifDocument += "\ttype =" + baseId + ",\n";
					cifDocument += "\tid =\"" + value + "\",\n";
					cifDocument += "\tdata =" + handlerId;
					cifDocument += "\n}\n\n";
				}
			}
		}

		private void ProcessPrivileges(XmlNode privileges, ref string cifDocument)
		{
			// privLevels keeps each recognised privilege name once, in first-seen order, for the
			// PrivLevel list. strDefines gains a declaration line for every recognised privilege
			// element, so a repeated level repeats its line.
			List<string> privLevels = new List<string>();
			string kNotFound = "kNotFound";
			string strDefines = string.Empty;

			foreach (XmlNode childNode in privileges.ChildNodes)
			{
				if (String.Equals(childNode.Name, "privilege", StringComparison.OrdinalIgnoreCase))
				{
					string strPrivilege = XmlUtility.FirstAttribute(childNode, "level", kNotFound);

					if (!String.Equals(strPrivilege, kNotFound, StringComparison.OrdinalIgnoreCase))
					{
						string filePrivilege = string.Empty;

						// Levels are matched case-insensitively. An unknown level leaves
						// filePrivilege empty and adds nothing.
						switch (strPrivilege.ToLower())
						{
							case "file":
								filePrivilege = "AEEPRIVID_PLFile";
								strDefines += "AEEPRIVID_PLFile = 0x0001 --Declare \n";
								break;

							case "network":
								filePrivilege = "AEEPRIVID_PLNetwork";
								strDefines += "AEEPRIVID_PLNetwork = 0x0002 --Declare \n";
								break;

							case "tapi":
								filePrivilege = "AEEPRIVID_PLTapi";
								strDefines += "AEEPRIVID_PLTapi = 0x0004 --Declare \n";
								break;

							case "web":
								filePrivilege = "AEEPRIVID_PLWeb";
								strDefines += "AEEPRIVID_PLWeb = 0x0008 --Declare \n";
								break;

							case "writeshared":
								filePrivilege = "AEEPRIVID_PLSharedWrite";
								strDefines += "AEEPRIVID_PLSharedWrite = 0x0040 --Declare \n";
								break;

							case "positionlocation":
								filePrivilege = "AEEPRIVID_PLPosLocation";
								strDefines += "AEEPRIVID_PLPosLocation = 0x0080 --Declare \n";
								break;

							case "writeringer":
								filePrivilege = "AEEPRIVID_PLRinger";
								strDefines += "AEEPRIVID_PLRinger = 0x0100 --Declare \n";
								break;

							case "addressbook":
								filePrivilege = "AEEPRIVID_PLAddrBook";
								strDefines += "AEEPRIVID_PLAddrBook = 0x0200 --Declare \n";
								break;

							case "sectorinfo":
								filePrivilege = "AEEPRIVID_PLSectorInfo";
								strDefines += "AEEPRIVID_PLSectorInfo = 0x0400 --Declare \n";
								break;

							case "system":
								filePrivilege = "AEEPRIVID_PLSystem";
								strDefines += "AEEPRIVID_PLSystem = 0xffff --Declare \n";
								break;

							case "download":
								filePrivilege = "AEEPRIVID_PLDownload";
								strDefines += "AEEPRIVID_PLDownload = 0x0020 --Declare \n";
								break;
						}

						// prevent double definition
						if (!string.IsNullOrEmpty(filePrivilege))
						{
							if (privLevels.Contains(filePrivilege) == false)
							{
								privLevels.Add(filePrivilege);
							}
						}
					}
				}
			}

			{
				string privOr = string.Empty;

				// The comment is emitted even when no privilege was recognised; the defines and
				// the PrivLevel block follow only when non-empty.
				EmitLuaComment(privileges, ref cifDocument);

				if (!string.IsNullOrEmpty(strDefines))
				{
					cifDocument += "\n\n";
					cifDocument += strDefines;
					cifDocument += "\n";
				}

				if (privLevels.Count > 0)
				{
					foreach (string item in privLevels)
					{
						privOr = privOr + item + ", ";
					}

					// Example: file and network build AEEPRIVID_PLFile, AEEPRIVID_PLNetwork, with
					// a trailing comma and space. Trim drops the space and TrimEnd drops the
					// comma, leaving AEEPRIVID_PLFile, AEEPRIVID_PLNetwork.
					privOr = privOr.Trim().TrimEnd(',');
				}

				if (!string.IsNullOrEmpty(privOr))
				{
					cifDocument += "PrivLevel {\n" + privOr + "\n}\n";
				}
			}
		}

		/// <summary>
		/// Emits one ModRsc block per child of a strings, objects, binaries or resources section.
		/// The element name picks the resource type and, for strings and objects, the encoding or
		/// mime type. The source attribute, or else the first text, file or hex child found, picks
		/// how the data is read and written. The locals live outside the loop, so a node whose
		/// element name or source value matches no case keeps the type chosen for the previous
		/// node.
		/// </summary>
		private void ProcessResources(XmlNode resourceNodes, string outputPath, ref string cifDocument)
		{
			// Need to appropriately break down the section into little tokens
			// and convert
			string name = string.Empty;
			int type = 0;
			int id = 0;
			string data = string.Empty;

			string appEncoding = string.Empty;

			bool bMimePresent = false;
			string mimeType = string.Empty;
			string fileMimeType = string.Empty;

			int rscTypeId = 0;
			bool hasAttribMimeType = false;

			bool hasEncodingDefined = false;
			string strAppEncType = string.Empty;

			foreach (XmlNode resourceNode in resourceNodes.ChildNodes)
			{
				switch (resourceNode.Name.ToLower())
				{
					case "string":
						if (!hasEncodingDefined)
						{
							hasEncodingDefined = true;
							// The section-level encoding is read once, at the first string child,
							// and defaults to Unicode. A string's own encoding attribute overrides
							// it for that string only.
							strAppEncType = XmlUtility.Attribute(resourceNodes, "encoding", "Unicode");
							if (!string.IsNullOrEmpty(strAppEncType))
							{
								strAppEncType = EncodingUtil.GetEncodingValueFromString(strAppEncType);
							}
							else
							{
								strAppEncType = EncodingUtil.GetEncodingValueFromString("Unicode");
							}
						}

						rscTypeId = XmlConstants.StringType;

						// Get encoding of these strings or default to the resource encoding
						appEncoding = XmlUtility.FirstAttribute(resourceNode, "encoding", "not found");
						if (appEncoding != null && !appEncoding.Equals("not found"))
						{
							appEncoding = EncodingUtil.GetEncodingValueFromString(appEncoding);
						}
						else
						{
							appEncoding = strAppEncType;
						}
						break;

					case "object":
						// Mimetype can be defined at the parent node or the child node
						// We always take the child node string if it exists, otherwise
						// we take the parent

						if (bMimePresent == false)
						{
							bMimePresent = true;
							mimeType = XmlUtility.Attribute(resourceNodes, "mimetype", string.Empty);
						}

						rscTypeId = XmlConstants.ObjectType;

						fileMimeType = XmlUtility.FirstAttribute(resourceNode, "mimetype", "not found");

						if (String.Equals(fileMimeType, "not found"))
						{
							if (!string.IsNullOrEmpty(mimeType))
							{
								fileMimeType = mimeType;
							}
							else
							{
								// With neither attribute set, an object falls back to
								// application/octet-stream.
								fileMimeType = "application/octet-stream";
							}
						}
						break;

					case "binary":
						rscTypeId = XmlConstants.BinaryType;
						break;

					case "resource":
						// A resource without a type attribute gets type 65000. A non-numeric type
						// or id makes int.Parse throw, and ConvertLegacy then wraps the exception.
						rscTypeId = int.Parse(XmlUtility.FirstAttribute(resourceNode, "type", "65000"));
						break;
				}

				name = XmlUtility.FirstAttribute(resourceNode, "name", string.Empty);
				id = int.Parse(XmlUtility.FirstAttribute(resourceNode, "id", "0"));

				string dataSource = XmlUtility.FirstAttribute(resourceNode, "source", "not found");

				// With a source attribute, the content always comes from the data child, and
				// source only sets the kind: text 1, file 2, hex 3. hasAttribMimeType marks file
				// content, which is later emitted as an unquoted BytesOfFile call.
				if (!String.Equals(dataSource, "not found"))
				{
					switch (dataSource)
					{
						case "text":
							type = 1;
							hasAttribMimeType = false;
							break;

						case "file":
							type = 2;
							hasAttribMimeType = true;
							break;

						case "hex":
							type = 3;
							hasAttribMimeType = false;
							break;
					}

					data = XmlUtility.FirstNodeText(resourceNode, "data", "not found");
				}
				else
				{
					data = XmlUtility.FirstNodeText(resourceNode, "text", "not found");

					if (!String.Equals(data, "not found"))
					{
						type = 1;
						hasAttribMimeType = false;
					}
					else
					{
						data = XmlUtility.FirstNodeText(resourceNode, "file", "not found");

						if (!String.Equals(data, "not found"))
						{
							type = 2;
							hasAttribMimeType = true;
						}
						else
						{
							data = XmlUtility.FirstNodeText(resourceNode, "hex", "not found");

							if (!String.Equals(data, "not found"))
							{
								type = 3;
								hasAttribMimeType = false;
							}
						}
					}
				}

				// Hex data, named by the source attribute or by a hex element, is converted to
				// bytes with escape \ in front of bytes
				if (3 == type && !String.Equals(data, "not found") && (String.Equals(dataSource, "hex") || String.Equals(dataSource, "not found")))
				{
					// Example: 0AFF becomes \10\255. Each pair of hex digits is written as a
					// backslash followed by the byte's decimal value.
					int j = 0;
					StringBuilder stringData = new StringBuilder();
					while (j < data.Length)
					{
						stringData.Append(@"\");
						byte byteData = Convert.ToByte(data.Substring(j, 2), 16);
						stringData.Append(byteData.ToString());
						j = j + 2;
					}
					data = stringData.ToString();
				}


				// A node whose content was not found emits nothing, not even its comment.
				if (!String.Equals(data, "not found"))
				{
					EmitLuaComment(resourceNode, ref cifDocument);

					string output = "ModRsc {\n\tname=\"";

					output += name;
					output += "\",\n\ttype=";
					output += rscTypeId.ToString();
					output += ",\n\tid=";
					output += id.ToString();
					output += ",";


					switch (type)
					{
						case 2: // file
							// A rooted path is rewritten relative to the output file's folder. A
							// relative path is kept as given, with backslashes turned into forward
							// slashes.
							if (System.IO.Path.IsPathRooted(data))
							{
								data = SystemUtilities.GetRelativePath(System.IO.Path.GetDirectoryName(outputPath), data);
							}
							else if (data.Contains("\\"))
							{
								//generator scripts prefer unix-style paths
								data = data.Replace("\\", "/");
							}

							data = "BytesOfFile(\"" + data + "\")";
							break;

						case 1: // text
							// must escape "
							// expand to mimic compiled source.
							if (data.Contains("\""))
							{
								// Quotes, carriage returns and line feeds are escaped so the text
								// stays one quoted string on one line. A CR LF pair becomes the
								// four characters \r\n.
								data = data.Replace("\"", "\\\"");
							}

							if (data.Contains("\r"))
							{
								data = data.Replace("\r", "\\r");
							}

							if (data.Contains("\n"))
							{
								data = data.Replace("\n", "\\n");
							}
							break;

						case 3: // hex
							break;
					}

					switch (rscTypeId)
					{
						case XmlConstants.StringType: // string
                            string strAppEnc = string.Empty;

                            appEncoding = appEncoding.ToLower().Trim();

							// The encoding value has been lowercased and trimmed, so 0xFA also
							// takes this branch. Any other value is mapped to a function name by
							// EncodingUtil and called with the data alone.
							if ("0xfa" == appEncoding)
							{
								strAppEnc = "EncStringRscData(" + appEncoding + ", ";
							}
							else
							{
								strAppEnc = EncodingUtil.GetEncodingFunctionFromValue(appEncoding) + "(";
							}

							// A file string is a BytesOfFile call and goes in unquoted.
							data = "\n\tdata =" + strAppEnc + (hasAttribMimeType ? data + ")," : "\"" + data + "\"),");

							break;

						case XmlConstants.ObjectType: // file reference
							if (hasAttribMimeType)
							{
								// File content is already a BytesOfFile call and goes in unquoted;
								// text and hex content are quoted inside ImageRscData.
								data = "\n\tdata =ImageRscData(\""+ fileMimeType + "\", " + data + ")";
							}
							else
							{
								data = "\n\tdata =ImageRscData(\""+ fileMimeType + "\", \"" + data + "\")";
							}
							break;

						default: // all other values
							if (hasAttribMimeType)
							{
								// The same split applies to binary and custom types: a file
								// reference is unquoted, while text and hex data are quoted.
								data = "\n\tdata =" + data;
							}
							else
							{
								data = "\n\tdata =\"" + data + "\"";
							}
							break;
					}

					output += data;
					output += "\n}\n\n";

					cifDocument += output;
				}
			}
		}

		/// <summary>
		/// Echoes a node's XML ahead of its generated block. Text over 255 characters keeps the
		/// first and last 126 characters with ... between them, so a 1000-character node becomes
		/// exactly 255 characters.
		/// </summary>
		private void EmitLuaComment(XmlNode xmlnode, ref string cifDocument)
		{
			String xmlString = xmlnode.OuterXml;

			// we don't want to emit entire large binaries		
			if (xmlString.Length > 255)
			{
				xmlString = xmlString.Substring(0, 126) + "..." + xmlString.Substring(xmlString.Length - 126);
			}

			// The node is echoed inside a Lua block comment; a space goes between two closing
			// brackets, so the node's XML cannot end the comment early.
			xmlString = Regex.Replace(xmlString, @"\](?=\])", "] ");
			// Example: a]]b becomes a] ]b after the replacement above, and a run of ]]] becomes ]
			// ] ].
			cifDocument += "--[[";
			cifDocument += xmlString;
			cifDocument += "--]]\n\n";
		}

		#endregion
	}
}
