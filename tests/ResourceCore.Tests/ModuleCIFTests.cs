/*
 * Drives ModuleCIF through its whole cycle. A script is loaded by CIFDocument and turned into a
 * module by FromCodeToModule. The module is then edited through its add, remove and property
 * members and written back as CIFCode, which must load again. The Read helper fixes the call order
 * most tests use: load the document, get the module, set CIFFilePath and hook
 * UnusedIncludesStatusChangedEvent, then read the code. Symbolic names resolve through the Bid
 * header, --Declare lines and include directories, so each test first writes the files it needs
 * into a TempFolder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ResourceCore.Properties;
using Xunit;

namespace ResourceCore.Tests
{
    /// <summary>
    /// Reading a module from a script, editing it and writing its script through ModuleCIF.
    /// </summary>
    public class ModuleCIFTests
    {
        private const string Bid =
            "#ifndef APP_BID\n" +
            "#define AEECLSID_MYAPP 0x0100A001 // the main applet\n" +
            "#define AEECLSID_MYCLASS 0x0100A002 /* an exported class */\n" +
            "#define AEECLSID_OTHER 0x0100A003\n" +
            "#define UNRELATED 7\n" +
            "#endif\n";

        /// <summary>
        /// Covers each table kind the module reads; unused.bid is included but never written, and
        /// icon.png is the only image the tests create.
        /// </summary>
        private const string Script =
            "include \"app.bid\"\n" +
            "include \"unused.bid\"\n" +
            "\n" +
            "ModRsc { id = 20, name = \"IDS_APP_NAME\", type = 1, data = UTF16_EncString(\"My App\") }\n" +
            "ModRsc { id = 21, name = \"IDI_ICON\", type = 6, data = ImageRscData(\"image/png\", BytesOfFile(\"icon.png\")) }\n" +
            "ModRsc { id = 22, name = \"IDI_IMAGE\", type = 6, data = ImageRscData(\"image/png\", BytesOfFile(\"image.png\")) }\n" +
            "ModRsc { id = 23, name = \"IDI_THUMB\", type = 6, data = ImageRscData(\"image/png\", BytesOfFile(\"thumb.png\")) }\n" +
            "ModRsc { id = 24, name = \"IDS_MENU\", type = 1, data = UTF16_EncString(\"Menu\") }\n" +
            "ModRsc { id = 26, name = \"IDS_DISPLAY\", type = 1, data = UTF8_EncString(\"display1=a;display2=b\") }\n" +
            "Applet {\n" +
            "    appletid = AEECLSID_MYAPP,\n" +
            "    resbaseid = 20,\n" +
            "    applethostid = 0,\n" +
            "    type = 0,\n" +
            "    flags = 0x10,\n" +
            "    privs = {AEEPRIVID_PLFile, AEEPRIVID_PLNetwork},\n" +
            "}\n" +
            "Notifier { clstype = AEECLSID_SHELL, clsnotify = AEECLSID_MYAPP, mask = 0x40, }\n" +
            "Class { classid = AEECLSID_MYCLASS, privileged = true, newfunc = MyClass_New, }\n" +
            "SysRsc { type = AEECLSID_APPLETCTL, id = 0x100, data = AEECLSID_MYAPP, }\n" +
            "Dependencies { AEECLSID_OTHER, 0x0100B000 }\n" +
            "PrivLevel { AEEPRIVID_PLFile, AEEPRIVID_PLWeb }\n" +
            "FS_ACL_Grant {\n" +
            "   {\n" +
            "      groups = {AEECLSID_OTHER, 0x0}, \n" +
            "      perms = \"rw/r\",\n" +
            "   },\n" +
            "   path = \"fs:/shared\"\n" +
            "}\n" +
            "FIFO_ACL_Grant {\n" +
            "   {\n" +
            "      groups = {0x0}, \n" +
            "      perms = \"r/\",\n" +
            "   },\n" +
            "   path = \"fifo:/pipe\"\n" +
            "}\n" +
            "FS_Quota { max_files = 10, max_space = 2048, }\n";

        /// <summary>
        /// Loads a script and reads it into a module, as a caller joins the classes.
        /// </summary>
        internal static ModuleCIF Read(string path, List<string> unusedMessages = null)
        {
            CIFDocument doc = new CIFDocument();
            Assert.True(doc.Load(path), string.Join("|", doc.Errors));
            // The module comes from the document and is filled from the code text further down.
            ModuleCIF module = (ModuleCIF)doc.GetModule(Module.ModuleVersionCIF);
            // CIFFilePath and the event handler are set before FromCodeToModule so they are in
            // place while the code is read.
            module.CIFFilePath = path;
            module.UnusedIncludesStatusChangedEvent += delegate(bool status, string message)
            {
                // Only messages raised with status true are collected, and only when a list was
                // passed.
                if (status && unusedMessages != null)
                {
                    unusedMessages.Add(message);
                }
            };
            // The module is read from the document's current script text.
            Assert.True(module.FromCodeToModule(doc.GetXml()));
            return module;
        }

        [Fact]
        public void FromCodeToModule_ReadsEveryTableOfTheScript()
        {
            using (TempFolder folder = new TempFolder())
            {
                folder.Write("app.bid", Bid);
                folder.Write("icon.png", "png");
                List<string> unused = new List<string>();
                ModuleCIF module = Read(folder.Write("app.cif", Script), unused);

                Applet applet = Assert.Single(module.Applets);
                // The value comes from the #define in app.bid.
                Assert.Equal("AEECLSID_MYAPP", applet.ClassIdName);
                Assert.Equal("0x0100A001", applet.ClassIdValue);
                // With resbaseid 20, the name, icon, menu and display strings are the resources
                // with ids 20, 21, 24 and 26 in the script.
                Assert.Equal("My App", applet.Name);
                // The icon becomes a full path in the script's folder.
                Assert.Equal(Path.Combine(folder.Path, "icon.png"), applet.AppletIcon);
                Assert.Equal("Menu", applet.MenuString);
                // type = 0 with flags = 0x10 reads as Game.
                Assert.Equal("Game", applet.AppletType);
                // The privs entries are joined with a comma and a space.
                Assert.Equal("AEEPRIVID_PLFile, AEEPRIVID_PLNetwork", applet.Privileges);
                Assert.Equal(new[] { "display1", "display2" }, applet.Displays.Select(d => d.DisplayName));
                Notifier notifier = Assert.Single(applet.Notifiers);
                Assert.Equal("AEECLSID_SHELL", notifier.CLSType);
                // A numeric mask is kept as written, unlike the named mask that the converter test
                // sees resolved.
                Assert.Equal("0x40", notifier.Mask);

                ExportedClass exported = Assert.Single(module.ExportedClasses);
                Assert.Equal("0x0100A002", exported.CLSID);
                Assert.True(exported.IsPrivileged);
                Assert.Equal("MyClass_New", exported.NewFunc);
                SysRsc sysRsc = Assert.Single(module.SystemResource);
                Assert.Equal("AEECLSID_APPLETCTL", sysRsc.Type);

                // A symbolic dependency keeps its name and takes its value from app.bid, while a
                // raw hex one has an empty name.
                Assert.Equal(new[] { "AEECLSID_OTHER", string.Empty }, module.DependencyList.DependencyList.Select(d => d.CLSIDName));
                Assert.Equal(new[] { "0x0100A003", "0x0100B000" }, module.DependencyList.DependencyList.Select(d => d.CLSIDValue));
                // AEEPRIVID_PLFile and AEEPRIVID_PLWeb map to 0x0001 and 0x0008.
                Assert.Equal(new[] { "0x0001", "0x0008" }, module.LegacyPrivilegeList.LegacyPrivilegeList.Select(p => p.PrivilegeCLSID));

                Assert.Equal(2, module.AccessControls.Count);
                AccessControl fs = module.AccessControls.Single(a => !a.IsFIFO);
                // The path keeps its quotes.
                Assert.Equal("\"fs:/shared\"", fs.Path);
                AccessRight right = Assert.Single(fs.AccessRights);
                // With perms rw/r, the part before the slash grants read and write on the path
                // itself and the part after it grants read only on the subtree.
                Assert.True(right.ExactReadable && right.ExactWritable && right.SubTreeReadable && !right.SubTreeWritable);
                Assert.Equal(new[] { "AEECLSID_OTHER", "0x0" }, right.Group);
                Assert.True(module.AccessControls.Single(a => a.IsFIFO).AccessRights[0].ExactReadable);

                Assert.Equal(10u, module.MaxFiles);
                Assert.Equal(2048u, module.MaxSpace);
                // The // comment on the define becomes the class id's comment.
                Assert.Equal("the main applet", module.ModuleClassIDs["AEECLSID_MYAPP"].Comment);
                // Exactly one unused-include message arrives, naming unused.bid.
                Assert.Contains("unused.bid", Assert.Single(unused));

                CIFDocument unheard = new CIFDocument();
                Assert.True(unheard.Load(Path.Combine(folder.Path, "app.cif")));
                // Reading with no CIFFilePath and no event handler must still succeed.
                Assert.True(((ModuleCIF)unheard.GetModule(Module.ModuleVersionCIF)).FromCodeToModule(unheard.GetXml()));
            }
        }

        [Fact]
        public void EditedModule_WritesScriptThatLoadsBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                folder.Write("app.bid", Bid);
                string path = folder.Write("app.cif", "include \"app.bid\"\n");
                ModuleCIF module = Read(path);

                Applet applet = new Applet();
                applet.ClassIdName = "AEECLSID_MYAPP";
                applet.ClassIdValue = "0x0100A001";
                applet.Name = "First";
                applet.BidPath = Path.Combine(folder.Path, "app.bid");
                // Adding the same applet again is refused.
                Assert.True(module.AddApplet(applet));
                Assert.False(module.AddApplet(applet));
                Applet second = new Applet();
                second.ClassIdName = "AEECLSID_SECOND";
                second.ClassIdValue = "0x0100A004";
                second.Name = "Second";
                Assert.True(module.AddApplet(second));
                // Base ids are handed out in steps of 20, starting from 20.
                Assert.Equal(new[] { 20, 40 }, module.Applets.Select(a => a.BaseId));
                Assert.True(module.AddNotifier(new Notifier("AEECLSID_MYAPP", "AEECLSID_SHELL", "0x40"), applet));
                ExportedClass exported = new ExportedClass("AEECLSID_MYCLASS");
                exported.IsPrivileged = true;
                exported.NewFunc = "MyClass_New";
                Assert.True(module.AddExportedClass(exported));
                Assert.True(module.AddDependency(new Dependency("AEECLSID_OTHER", "0x0100A003")));
                // A dependency whose name differs only in case counts as a duplicate.
                Assert.False(module.AddDependency(new Dependency("aeeclsid_other", string.Empty)));
                AccessControl grant = new AccessControl("fs:/shared", false);
                grant.AddAccessRight(new AccessRight("rw/r", "AEECLSID_OTHER"));
                Assert.True(module.AddAccessControl(grant, true));
                string error = null;
                Assert.True(module.AddSystemResource(new SysRsc("0x100", "AEECLSID_APPLETCTL", "AEECLSID_MYAPP"), ref error));
                // A second system resource with the same id and type is refused, and error
                // receives errSameBaseSameType.
                Assert.False(module.AddSystemResource(new SysRsc("0x100", "AEECLSID_APPLETCTL", "AEECLSID_MYAPP"), ref error));
                Assert.Equal(Resources.errSameBaseSameType, error);
                Assert.True(module.SetDisplay(20, "display1", "display1=a"));
                Assert.True(module.SetDisplay(20, "display2", "display2=b"));
                // DISPLAY1 replaces display1 in place, so the order stays display1, display2, as
                // the reload shows.
                Assert.True(module.SetDisplay(20, "DISPLAY1", "display1=c"));
                module.MaxFiles = 5;
                module.MaxSpace = 100;
                // max_space is dropped even though it was just set, so the reloaded quota has
                // none.
                module.RemoveFSQuotaField("max_space");
                module.Encoding = 2;
                Assert.True(module.AddLegacyPrivilege(new Privilege("AEEPRIVID_PLFile", "0x0001")));
                module.Author = "Author";
                module.Copyright = "(c)";
                module.Version = "1.0";
                Directory.CreateDirectory(Path.Combine(folder.Path, "inc"));
                // The folder exists before it is added, and the script records it as an -- Include
                // Directory comment.
                module.AddIncludeDirectory("inc", true);

                string code = module.CIFCode;
                string errorCode;
                Assert.True(module.AreAllValidResources(out errorCode), errorCode);
                Assert.Contains("-- Include Directory = inc", code);
                // Encoding 2 matches the 0x02 value that EncodingUtil maps to UTF8_EncString, the
                // call the Author string is written with.
                Assert.Contains("UTF8_EncString(\"Author\")", code);

                CIFDocument doc = new CIFDocument();
                // The generated code must load in CIFDocument and be saved before Read parses it
                // again.
                Assert.True(doc.LoadXmlString(code, path), string.Join("|", doc.Errors));
                doc.Save(path);
                ModuleCIF reloaded = Read(path);
                Assert.True(reloaded.AreAllValidResources(out errorCode), errorCode);
                Assert.Equal(new[] { "First", "Second" }, reloaded.Applets.Select(a => a.Name));
                Assert.Single(reloaded.Applets[0].Notifiers);
                Assert.Equal(new[] { "display1=c", "display2=b" }, reloaded.Applets[0].Displays.Select(d => d.DisplayToString()));
                Assert.Equal("MyClass_New", Assert.Single(reloaded.ExportedClasses).NewFunc);
                Assert.Single(reloaded.SystemResource);
                Assert.Equal("AEECLSID_OTHER", Assert.Single(reloaded.DependencyList.DependencyList).CLSIDName);
                Assert.Equal("AEECLSID_OTHER", Assert.Single(Assert.Single(reloaded.AccessControls).AccessRights[0].Group));
                Assert.Equal("0x0001", Assert.Single(reloaded.LegacyPrivilegeList.LegacyPrivilegeList).PrivilegeCLSID);
                Assert.Equal(5u, reloaded.MaxFiles);
                Assert.False(reloaded.FsQuota.HasMaxSpace);
                Assert.Equal(2, reloaded.Encoding);
                Assert.Equal("1.0", reloaded.Version);
            }
        }

        [Fact]
        public void EditedTables_StayWellFormedWithoutTrailingCommas()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Each table ends its last field without a comma, which the edits below must keep.
                ModuleCIF module = Read(folder.Write("app.cif",
                    "Applet {\n    appletid = AEECLSID_MYAPP,\n    resbaseid = 20,\n    flags = 0x10\n}\n" +
                    "SysRsc { type = AEECLSID_APPLETCTL, id = 0x100, data = AEECLSID_MYAPP }\n" +
                    "PrivLevel { 0x0400, MY_PRIV_A }\n" +
                    "FS_Quota { max_files = 10 }\n"));
                Applet applet = module.Applets[0];
                applet.Flags = "0x20";
                applet.HostId = string.Empty;
                // The changed flags field stays last with no trailing comma, and an empty HostId
                // removes applethostid.
                Assert.Contains("flags =0x20\n}", applet.ToString());
                Assert.DoesNotContain("applethostid", applet.ToString());

                SysRsc sysRsc = module.SystemResource[0];
                sysRsc.Data = "AEECLSID_OTHER";
                // Setting data to other values and back must leave the table the same length, so
                // each edit replaces the field rather than adding to it.
                int length = sysRsc.ResourceTable.TableCode.Length;
                sysRsc.Data = "AEECLSID_THIRD";
                sysRsc.Data = "AEECLSID_OTHER";
                Assert.Equal(length, sysRsc.ResourceTable.TableCode.Length);
                // The last field keeps no trailing comma.
                Assert.Contains("data =AEECLSID_OTHER \n}", sysRsc.ResourceTable.TableCode);

                Assert.True(module.AddLegacyPrivilege(new Privilege("MY_PRIV_B", string.Empty)));
                Assert.True(module.RemoveLegacyPrivilege(new Privilege("MY_PRIV_B", string.Empty)));
                // Adding then removing MY_PRIV_B restores the original two entries; each entry
                // carries either a CLSID or a name, with the other empty.
                Assert.Equal(new[] { "0x0400", "MY_PRIV_A" }, module.LegacyPrivilegeList.LegacyPrivilegeList.Select(p => p.PrivilegeCLSID + p.PrivilegeName));
                // CIFCode rebuilds PrivLevel with CRLF line breaks and four-space indents.
                Assert.Contains("PrivLevel{\r\n    0x0400,     MY_PRIV_A\r\n}", module.CIFCode);
                // Assigning a new table replaces the list with that table's entries.
                module.LegacyPrivilegeList.LegacyPrivilegeLuaTable = new LuaTable { Type = "PrivLevel", TableCode = "PrivLevel { AEEPRIVID_PLWeb }" };
                Assert.Equal("AEEPRIVID_PLWeb", Assert.Single(module.LegacyPrivilegeList.LegacyPrivilegeList).PrivilegeName);

                module.MaxSpace = 100;
                // Adding max_space gives max_files the comma the table now needs.
                Assert.Contains("max_files = 10,", module.CIFCode);

                Assert.True(module.FromCodeToModule("Applet { appletid = AEECLSID_MYAPP, resbaseid = 20, }\n"));
                // Reading code with no FS_Quota table clears FsQuota.
                Assert.Null(module.FsQuota);
                module.MaxFiles = 3;
                // Setting MaxFiles after that creates the quota table again.
                Assert.Contains("max_files = 3,", module.CIFCode);
            }
        }

        [Fact]
        public void Remove_DropsItemsAndTheirTables()
        {
            using (TempFolder folder = new TempFolder())
            {
                folder.Write("app.bid", Bid);
                ModuleCIF module = Read(folder.Write("app.cif", Script));
                Applet applet = module.Applets[0];

                // The notifier is matched by its values, not by the instance read from the script.
                Assert.True(module.RemoveNotifier(new Notifier("AEECLSID_MYAPP", "AEECLSID_SHELL", "0x40"), applet));
                Assert.True(module.RemoveExportedClass(module.ExportedClasses[0]));
                // A dependency matches by name alone when the value is empty.
                Assert.True(module.RemoveDependency(new Dependency("AEECLSID_OTHER", string.Empty)));
                // Index 1 is the FIFO grant, the second ACL table in the script.
                Assert.True(module.RemoveAccessControl(module.AccessControls[1]));
                Assert.True(module.RemoveLegacyPrivilege(new Privilege("AEEPRIVID_PLWeb", string.Empty)));
                Assert.True(module.RemoveSystemResource(module.SystemResource[0]));
                // Removing the applet also drops its resources, so IDS_APP_NAME disappears;
                // removing it a second time returns false.
                Assert.True(module.RemoveApplet(applet));
                Assert.False(module.RemoveApplet(applet));

                string code = module.CIFCode;
                Assert.Empty(module.Applets);
                Assert.Empty(module.SystemResource);
                Assert.DoesNotContain("Applet", code);
                Assert.DoesNotContain("Notifier", code);
                Assert.DoesNotContain("Class", code);
                Assert.DoesNotContain("SysRsc", code);
                Assert.DoesNotContain("FIFO_ACL_Grant", code);
                Assert.DoesNotContain("IDS_APP_NAME", code);
                Assert.Contains("FS_ACL_Grant", code);
                // Rebuilt lists use CRLF and keep only the entries that remain.
                Assert.Contains("Dependencies{\r\n    0x0100B000\r\n}", code);
                Assert.Contains("PrivLevel{\r\n    AEEPRIVID_PLFile\r\n}", code);
            }
        }

        [Fact]
        public void Checks_RefuseBadHexAndListUnreachableIncludes()
        {
            using (TempFolder folder = new TempFolder())
            {
                string errorCode;
                // 0x01G0 holds a non-hex digit, so validation fails with errInvaliHexData.
                ModuleCIF badHex = Read(folder.Write("hex.cif", "APP_UID = 0x01G0 --Declare\n"));
                Assert.False(badHex.AreAllValidResources(out errorCode));
                Assert.Equal(Resources.errInvaliHexData, errorCode);
                // A privilege name declared with --Declare is accepted in PrivLevel.
                ModuleCIF declared = Read(folder.Write("declared.cif", "MY_PRIV = 0x0008 --Declare\nPrivLevel { AEEPRIVID_PLFile, MY_PRIV }\n"));
                Assert.True(declared.AreAllValidResources(out errorCode), errorCode);

                string invalid;
                ModuleCIF missing = Read(folder.Write("missing.cif", "include \"nowhere.bid\"\n-- Include Directory = gone\n"));
                Assert.False(missing.AreAllIncludePathsReachable(out invalid));
                // Each unreachable entry is listed as two spaces, a dash, two spaces, its name and
                // a newline; the directory gone comes before the file nowhere.bid.
                Assert.Equal("  -  gone\n  -  nowhere.bid\n", invalid);

                // there.bid exists only under inc, so the include is reachable through the include
                // directory.
                folder.Write(Path.Combine("inc", "there.bid"), "#define AEECLSID_X 0x1\n");
                ModuleCIF found = Read(folder.Write("found.cif", "include \"there.bid\"\n-- Include Directory = inc\nMY_CLASS = 0x2 --Declare\n" +
                    "Class { classid = AEECLSID_X, }\nClass { classid = MY_CLASS, }\n"));
                Assert.True(found.AreAllIncludePathsReachable(out invalid), invalid);
                // The classid values resolve through the included header (0x1) and through a
                // --Declare line (0x2).
                Assert.Equal(new[] { "0x1", "0x2" }, found.ExportedClasses.Select(c => c.CLSID));
            }
        }

        [Fact]
        public void DeleteIncludeDirectory_KeepsAutomaticFolderThatHoldsAnInclude()
        {
            using (TempFolder folder = new TempFolder())
            {
                string include = Path.Combine(folder.Path, "inc");
                folder.Write(Path.Combine("inc", "app.bid"), Bid);
                ModuleCIF module = Read(folder.Write("app.cif", string.Empty));
                // Adding the file registers its folder inc as an include directory, as the keys
                // checked below show.
                module.AddIncludeFile(Path.Combine(include, "app.bid"));
                module.AddIncludeDirectory(Path.Combine(folder.Path, "empty"), false);

                // Deleting with false keeps inc, which holds the included app.bid, while the empty
                // folder is removed.
                module.DeleteIncludeDirectory(include, false);
                module.DeleteIncludeDirectory(Path.Combine(folder.Path, "empty"), false);
                Assert.Equal(new[] { include }, module.IncludeDirectories.Keys);

                // Passing true removes the folder even though it holds an include.
                module.DeleteIncludeDirectory(include, true);
                Assert.Empty(module.IncludeDirectories);
            }
        }
    }
}
