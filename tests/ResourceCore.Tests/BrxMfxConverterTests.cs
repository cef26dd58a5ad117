/*
 * Checks that BrxMfxConverter.ConvertLegacy turns a legacy XML resource file into a resource
 * script that the rest of the library can read back. Each test writes its input into a TempFolder
 * and converts it. It then either loads the output through CIFDocument and ModuleCIFTests.Read, or
 * inspects the trimmed text lines directly. The shared Legacy sample covers strings, objects,
 * binaries and a range of brewmif sections. It repeats some flags, notifications, imported classes
 * and privileges, so the output can be checked for collapsing them.
 */
using System;
using System.IO;
using System.Linq;
using ResourceCore.Properties;
using Xunit;

namespace ResourceCore.Tests
{
    /// <summary>
    /// Converting legacy XML resource files to scripts with BrxMfxConverter.
    /// </summary>
    public class BrxMfxConverterTests
    {
        /// <summary>
        /// Sample input: IDS_HELLO holds embedded quotes and IDS_FILE names a file. Its hex
        /// elements give bytes that later asserts expect as decimal escapes, so 0102FF becomes
        /// \1\2\255.
        /// </summary>
        private const string Legacy = @"<?xml version=""1.0""?>
<module>
  <strings encoding=""UTF-8"">
    <string name=""IDS_HELLO"" id=""1001""><text>Hello ""there""</text></string>
    <string name=""IDS_FILE"" id=""1002""><file>hello.txt</file></string>
    <string name=""IDS_HEX"" id=""1003""><hex>4869</hex></string>
  </strings>
  <objects mimetype=""image/png"">
    <object name=""IDI_LOGO"" id=""5001""><file>logo.png</file></object>
  </objects>
  <binaries>
    <binary name=""IDB_BLOB"" id=""6001""><hex>0102FF</hex></binary>
  </binaries>
  <brewmif>
    <mimetypes><mimetype base=""AEECLSID_APP"" handler=""0x0100A001"" value=""text/x-my""/></mimetypes>
    <imported><class clsid=""0x0100B000""/><class clsid=""0x0100B000""/><class clsid=""AEECLSID_OTHER""/></imported>
    <exported><class clsid=""0x0100A002""/></exported>
    <acls><acl><aclentry path=""fs:/shared""><rights exact=""rw"" subtree=""NONE""><groups clsid=""0x0""/><groups clsid=""0x0100B000""/></rights></aclentry></acl></acls>
    <privileges><privilege level=""file""/><privilege level=""network""/><privilege level=""file""/></privileges>
    <applets encoding=""UTF-8"">
      <applet baseid=""20"" clsid=""0x0100A001"">
        <type>game</type>
        <flags><flag value=""cfg""/><flag value=""popup""/><flag value=""popup""/></flags>
        <notifications><notification notifier=""AEECLSID_SHELL"" mask=""NMASK_SHELL_KEY""/><notification notifier=""AEECLSID_SHELL"" mask=""NMASK_SHELL_KEY""/></notifications>
        <environment><setting name=""display1"" value=""width=128""/></environment>
      </applet>
    </applets>
    <efs files=""10"" space=""2048""/>
  </brewmif>
</module>
";

        [Fact]
        public void ConvertLegacy_WritesScriptThatReadsIntoAModule()
        {
            using (TempFolder folder = new TempFolder())
            {
                string output = Path.Combine(folder.Path, "app.car");
                // The input uses the .brx extension here and .mfx in the next test; the result
                // must start with the auto-generation comment from Resources.
                Assert.True(new BrxMfxConverter().ConvertLegacy(folder.Write("app.brx", Legacy), output));
                Assert.StartsWith(Resources.strAutoGenerationComment, File.ReadAllText(output));

                CIFDocument doc = new CIFDocument();
                Assert.True(doc.Load(output), string.Join("|", doc.Errors));
                // Quotes from the XML text come back backslash-escaped, as they are written inside
                // the script string.
                Assert.Equal("Hello \\\"there\\\"", doc.GetData(1, 1001));
                Assert.Equal("hello.txt", doc.GetData(1, 1002));
                Assert.Equal("file", ((ModRes)doc.GetResource(1, 1002)).Source);
                Assert.Equal("logo.png", doc.GetData(6, 5001));
                // The hex element 0102FF is read back as lowercase hex under type 20480.
                Assert.Equal("0102ff", doc.GetData(20480, 6001));

                ModuleCIF module = ModuleCIFTests.Read(output);
                string errorCode;
                Assert.True(module.AreAllValidResources(out errorCode), errorCode);
                Applet applet = Assert.Single(module.Applets);
                Assert.Equal("0x0100A001", applet.ClassIdValue);
                // The environment setting width=128 on display1 is expected to come back as
                // display1=w=128.
                Assert.Equal("display1=w=128", Assert.Single(applet.Displays).DisplayToString());
                Notifier notifier = Assert.Single(applet.Notifiers);
                Assert.Equal("AEECLSID_SHELL", notifier.CLSType);
                // The named mask NMASK_SHELL_KEY is resolved to its numeric value 64, and the two
                // identical notifications leave a single notifier.
                Assert.Equal("64", notifier.Mask);
                // Privileges file, network, file yield two names in first-seen order; the repeated
                // file is dropped.
                Assert.Equal(new[] { "AEEPRIVID_PLFile", "AEEPRIVID_PLNetwork" }, module.LegacyPrivilegeList.LegacyPrivilegeList.Select(p => p.PrivilegeName));
                Assert.Equal(10u, module.MaxFiles);
                Assert.Equal(2048u, module.MaxSpace);
                AccessRight right = Assert.Single(Assert.Single(module.AccessControls).AccessRights);
                Assert.Equal(new[] { "0x0", "0x0100B000" }, right.Group);
                // The repeated imported 0x0100B000 appears once; AEECLSID_OTHER has an empty value
                // because nothing in the input defines it.
                Assert.Equal(new[] { "0x0100B000", string.Empty }, module.DependencyList.DependencyList.Select(d => d.CLSIDValue));
                Assert.Equal("0x0100A002", Assert.Single(module.ExportedClasses).CLSID);
                Assert.Equal("AEECLSID_APP", Assert.Single(module.SystemResource).Type);
            }
        }

        [Fact]
        public void ConvertLegacy_SumsFlagsAndConvertsHexOnceEach()
        {
            using (TempFolder folder = new TempFolder())
            {
                string output = Path.Combine(folder.Path, "app.car");
                Assert.True(new BrxMfxConverter().ConvertLegacy(folder.Write("app.mfx", Legacy), output));
                string[] lines = File.ReadAllLines(output).Select(l => l.Trim()).ToArray();

                // The applet's flags, with popup listed twice, must add up to 0x10 + 0x2 + 0x1000
                // = 4114, so no value is counted twice.
                Assert.Contains("flags =" + (0x10 + 0x2 + 0x1000) + ",", lines);
                Assert.Contains("data =\"\\1\\2\\255\"", lines);
                // The UTF-8 string given as hex 4869 becomes decimal escapes: 0x48 is 72 and 0x69
                // is 105.
                Assert.Contains("data =UTF8_EncString(\"\\72\\105\"),", lines);
                // Exact rights rw with subtree NONE become rw before the slash and nothing after
                // it.
                Assert.Contains("perms =\"rw/\",", lines);
                // Duplicate notifications produce exactly one Notifier table, and the duplicate
                // imported class produces exactly one dependency line.
                Assert.Single(lines, l => l == "Notifier {");
                Assert.Single(lines, l => l == "0x0100B000,");

                // A second input in a subfolder covers a binary given through source="hex" with a
                // data element, a ]] inside string text, and a minimal applet.
                folder.Write(Path.Combine("in", "small.brx"), @"<module>
  <binaries><binary name=""IDB_SOURCE"" id=""6002"" source=""hex""><data>0A41</data></binary></binaries>
  <strings encoding=""UTF-8""><string name=""IDS_BRACKETS"" id=""1004""><text>a]]b</text></string></strings>
  <brewmif><applets><applet baseid=""40"" clsid=""0x0100A009""><type>game</type></applet></applets></brewmif>
</module>");
                // Input and output paths are relative here; small.car is then read from the
                // temporary folder, so they are expected to resolve there.
                Assert.True(BrewCompilerTests.InFolder(folder, () => new BrxMfxConverter().ConvertLegacy(Path.Combine("in", "small.brx"), "small.car")));
                string small = File.ReadAllText(Path.Combine(folder.Path, "small.car"));
                // 0A41 gives \10\65: 0x0A is 10 and 0x41 is 65.
                Assert.Contains("data =\"\\10\\65\"", small);
                // A ]] in string text is written split as ] ] in the output.
                Assert.Contains("a] ]b</text>", small);
                Assert.Contains("appletid =0x0100A009,", small);
            }
        }

        [Fact]
        public void ConvertLegacy_RefusesMissingAndMalformedInput()
        {
            using (TempFolder folder = new TempFolder())
            {
                string output = Path.Combine(folder.Path, "out.car");
                // A missing input file makes the call return false rather than throw.
                Assert.False(new BrxMfxConverter().ConvertLegacy(Path.Combine(folder.Path, "none.brx"), output));

                // Unclosed XML throws a plain Exception whose message is
                // msgBrxConversionException, and no output file may be left behind.
                Exception error = Assert.Throws<Exception>(() => new BrxMfxConverter().ConvertLegacy(folder.Write("bad.brx", "<module><strings>"), output));
                Assert.Equal(Resources.msgBrxConversionException, error.Message);
                Assert.False(File.Exists(output));
            }
        }
    }
}
