using System.IO;
using System.Linq;
using ResourceCore.Properties;
using Xunit;

namespace ResourceCore.Tests
{
    /// <summary>
    /// Compiling and decompiling through BrewCompiler and the cifc stand-in beside the tests.
    /// </summary>
    public class BrewCompilerTests
    {
        /// <summary>
        /// A one-table script whose include must be found on an include path; the compile writes it
        /// out unchanged, so the .mif text is compared with it directly.
        /// </summary>
        private const string Cif =
            "include \"app.bid\"\n" +
            "ModRsc { id = 20, name = \"IDS_NAME\", type = 1, data = UTF16_EncString(\"App\") }\n";

        private const string Bar =
            "ModRsc {\n   id = 0x3E9,\n   type = 0x1,\n   name = \"IDS_HELLO\",\n   data = \"\\255\\254\\072\\000\\105\\000\",\n}\n" +
            "ModRsc {\n   id = 0x3EA,\n   type = 0x1,\n   name = \"IDS_UTF8\",\n   data = \"\\002\\072\\105\",\n}\n" +
            "ModRsc {\n   id = 0x1389,\n   type = 0x6,\n   name = \"IDI_LOGO\",\n   data = \"\\001\\000image/png\\000\\137\\080\",\n}\n" +
            "PrivLevel { 0x3 }\n" +
            "SysRsc {\n   type = AEECLSID_APPLETCTL,\n   id = 0x100,\n   data = \"\\001\\002\",\n}\n";

        [Fact]
        public void Compile_Cif_WritesMifBesideTheInput()
        {
            using (TempFolder folder = new TempFolder())
            {
                // app.bid exists only in inc, so the compile succeeds only when that folder is on
                // the include path.
                folder.Write(Path.Combine("inc", "app.bid"), "#define AEECLSID_APP 0x1\n");
                string input = folder.Write("app.cif", Cif);
                BrewCompiler compiler = new BrewCompiler();
                compiler.InputFile = input;
                compiler.AddIncludePath(Path.Combine(folder.Path, "inc"));

                // The collected messages serve as the assert's failure text, so a failed compile
                // shows its reasons.
                Assert.True(compiler.Compile(), string.Join("|", compiler.Errors));
                string mif = Path.Combine(folder.Path, "app.mif");
                Assert.Equal(Cif, File.ReadAllText(mif));
                // Errors also carries informational lines, here the output file name, not only
                // failures.
                Assert.Contains(string.Format(Resources.msgCompileOutFileName, mif), compiler.Errors);

                folder.Write(Path.Combine("sub", "my app.cif"), Cif);
                BrewCompiler relative = new BrewCompiler();
                // A relative input with a space in its name, run from the test folder, must still
                // get its output beside it in sub.
                relative.InputFile = Path.Combine("sub", "my app.cif");
                relative.AddIncludePath(Path.Combine(folder.Path, "inc"));
                Assert.True(InFolder(folder, relative.Compile), string.Join("|", relative.Errors));
                Assert.True(File.Exists(Path.Combine(folder.Path, "sub", "my app.mif")));
            }
        }

        [Fact]
        public void Compile_FailsOnMissingInputIncludePathOrIncludeFile()
        {
            using (TempFolder folder = new TempFolder())
            {
                BrewCompiler missing = new BrewCompiler();
                missing.InputFile = Path.Combine(folder.Path, "none.cif");
                Assert.False(missing.Compile());
                // A missing input stops the compile with exactly one message.
                Assert.Equal(Resources.errInputFileNotFound, Assert.Single(missing.Errors));

                string input = folder.Write("app.cif", Cif);
                BrewCompiler noPath = new BrewCompiler();
                noPath.InputFile = input;
                // With no include path added, the include cannot be resolved and no .mif may be
                // left behind.
                Assert.False(noPath.Compile());
                Assert.False(File.Exists(Path.Combine(folder.Path, "app.mif")));

                Directory.CreateDirectory(Path.Combine(folder.Path, "empty"));
                BrewCompiler noInclude = new BrewCompiler();
                noInclude.InputFile = input;
                noInclude.AddIncludePath(Path.Combine(folder.Path, "empty"));
                Assert.False(noInclude.Compile());
                // An include folder that exists but lacks app.bid fails with a message naming that
                // file.
                Assert.Contains(noInclude.Errors, e => e.Contains("include file not found: app.bid"));
            }
        }

        [Fact]
        public void Compile_Car_WritesBarAndHeader()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The second resource has an empty name, so the header must make one up from its
                // id, giving IDI_OBJECT_5001.
                string input = folder.Write("game.car",
                    "ModRsc { id = 1001, name = \"IDS_TITLE\", type = 1, data = UTF16_EncString(\"Title\") }\n" +
                    "ModRsc { id = 5001, name = \"\", type = 6, data = ImageRscData(\"image/png\", BytesOfFile(\"a.png\")) }\n");
                BrewCompiler compiler = new BrewCompiler();
                compiler.InputFile = input;
                compiler.AddIncludePath(folder.Path);

                Assert.True(compiler.Compile(), string.Join("|", compiler.Errors));
                Assert.True(File.Exists(Path.Combine(folder.Path, "game.bar")));
                string header = File.ReadAllText(Path.Combine(folder.Path, "game_res.h"));
                // The guard is the upper-case input stem plus _RES_H, and the header is named
                // after the stem: game gives game_res.h.
                Assert.StartsWith("#ifndef GAME_RES_H \n#define GAME_RES_H \n", header);
                Assert.Contains(Resources.strBARHeaderMessage, header);
                Assert.Contains("#define IDS_TITLE 1001\n", header);
                Assert.Contains("#define IDI_OBJECT_5001 5001\n", header);
                Assert.Contains("#define GAME_RES_FILE \"game.bar\"", header);
            }
        }

        [Fact]
        public void Decompile_Bar_WritesScriptThatLoads()
        {
            using (TempFolder folder = new TempFolder())
            {
                string bar = folder.Write("app.bar", Bar);
                CIFDocument doc = new CIFDocument();

                Assert.True(doc.Load(bar), string.Join("|", doc.Errors));
                string car = File.ReadAllText(Path.Combine(folder.Path, "app.car"));
                string[] lines = car.Split('\n').Select(l => l.Trim()).ToArray();
                Assert.Equal("include \"AEEPLPrivs.bid\"", lines[0]);
                Assert.Contains("id = 1001,", lines);
                Assert.Contains("type = 1,", lines);
                Assert.Contains("data = UTF16_EncString(\"Hi\"),", lines);
                Assert.Contains("data = UTF8_EncString(\"Hi\"),", lines);
                Assert.Contains("PrivLevel { AEEPRIVID_PLFile, AEEPRIVID_PLNetwork }", lines);
                Assert.Contains("data = 0x201", lines);
                Assert.Equal("Hi", doc.GetData(1, 1001));
                ModRes logo = (ModRes)doc.GetResource(6, 5001);
                Assert.Equal("image/png", logo.MimeType);
                // The image bytes after the MIME type go to their own file, whose path relative to
                // the folder is the resource's Data.
                Assert.Equal(new byte[] { 137, 80 }, File.ReadAllBytes(Path.Combine(folder.Path, logo.Data)));

                BrewCompiler mif = new BrewCompiler();
                mif.InputFile = folder.Write("mod.mif", "FS_Quota {\n   max_files = 0xA,\n}\n");
                Assert.True(mif.Decompile(), string.Join("|", mif.Errors));
                Assert.Contains("max_files = 10,", File.ReadAllText(Path.Combine(folder.Path, "mod.cif")));

                BrewCompiler unknown = new BrewCompiler();
                unknown.InputFile = folder.Write("notes.txt", Bar);
                Assert.False(unknown.Decompile());
                // An unknown extension fails with this one message and no other.
                Assert.Equal(Resources.msgUnknownExtension, Assert.Single(unknown.Errors));
            }
        }

        [Fact]
        public void GetCifcVersion_GivesTheFirstLine()
        {
            // GetCifcVersion gives the first line that the tool prints, with no input file set.
            Assert.Equal("cifc stand-in (no SDK compiler) version 1.0", new BrewCompiler().GetCifcVersion());
        }

        [Fact]
        public void PathValidation_NamesOutputAndHeaderByExtension()
        {
            using (TempFolder folder = new TempFolder())
            {
                BrewCompiler compiler = new BrewCompiler();
                compiler.InputFile = folder.Write("pack.car", "ModRsc { id = 1, name = \"IDS_A\", type = 1, data = UTF16_EncString(\"a\") }\n");
                // A relative OutputFile keeps only its file name and is placed beside the input,
                // so out/renamed.bar becomes renamed.bar in the folder, and the header takes that
                // name as renamed_res.h.
                compiler.OutputFile = Path.Combine("out", "renamed.bar");
                compiler.AddIncludePath(folder.Path);

                Assert.True(compiler.Compile(), string.Join("|", compiler.Errors));
                Assert.Equal(Path.Combine(folder.Path, "renamed.bar"), compiler.OutputFile);
                Assert.True(File.Exists(Path.Combine(folder.Path, "renamed_res.h")));

                BrewCompiler upper = new BrewCompiler();
                upper.InputFile = Path.Combine(folder.Path, "pack.car");
                // An upper-case .BAR extension is accepted, and the output still holds the script
                // text, as it starts with ModRsc.
                upper.OutputFile = Path.Combine(folder.Path, "upper.BAR");
                // A bare header name is taken relative to the current folder, which InFolder sets
                // to the test folder.
                upper.HeaderFile = "bare_res.h";
                upper.AddIncludePath(folder.Path);
                Assert.True(InFolder(folder, upper.Compile), string.Join("|", upper.Errors));
                Assert.StartsWith("ModRsc", File.ReadAllText(Path.Combine(folder.Path, "upper.BAR")));
                Assert.True(File.Exists(Path.Combine(folder.Path, "bare_res.h")));
            }
        }

        /// <summary>
        /// Runs a call with the test's folder as the current folder.
        /// </summary>
        internal static bool InFolder(TempFolder folder, System.Func<bool> call)
        {
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder.Path);
            // The current folder is process-wide, so finally restores it even when the call
            // throws, keeping later tests from running in the wrong folder.
            try
            {
                return call();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        [Fact]
        public void Decompile_DecodesByteStringsAndSplitsPrivilegeMasks()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Type 20480 is the 0x5000 of BREW_BINARY. Undecoded bytes are expected back as
                // unpadded decimal escapes, even letters, the backslash (92) and the newline (10).
                string bar = folder.Write("bytes.bar",
                    "ModRsc {\n   id = 6001,\n   type = 20480,\n   name = \"IDB_RAW\",\n   data = \"\\001abc\\\\\\n\\002\",\n}\n" +
                    "ModRsc {\n   id = 6002,\n   type = 20480,\n   name = \"IDB_TEXT\",\n   data = \"\\002\\072\\105\",\n}\n" +
                    "ModRsc {\n   id = 6003,\n   type = 20480,\n   name = \"IDB_WIDE\",\n   data = \"\\255\\001\\072\\000\",\n}\n" +
                    "ModRsc {\n   id = 1001,\n   type = 1,\n   name = \"IDS_KOREAN\",\n   data = \"\\254\\254\\176\\161\",\n}\n" +
                    "ModRsc {\n   id = 6004,\n   type = 20480,\n   name = \"IDB_DIGITS\",\n   data = \"123\\001\",\n}\n" +
                    "PrivLevel { 0x92 }\n");
                BrewCompiler compiler = new BrewCompiler();
                compiler.InputFile = bar;

                Assert.True(compiler.Decompile(), string.Join("|", compiler.Errors));
                string[] lines = File.ReadAllLines(Path.Combine(folder.Path, "bytes.car")).Select(l => l.Trim()).ToArray();
                Assert.Contains("data = \"\\1\\97\\98\\99\\92\\10\\2\",", lines);
                // IDB_TEXT is written as UTF8_EncString although its type is binary, while
                // IDB_WIDE below stays as raw byte escapes.
                Assert.Contains("data = UTF8_EncString(\"Hi\"),", lines);
                Assert.Contains("data = \"\\255\\1\\72\\0\",", lines);
                Assert.Contains("data = EUC_KR_EncString(\"\uAC00\"),", lines);
                // Plain digits are escaped too: 1, 2 and 3 come back as 49, 50 and 51.
                Assert.Contains("data = \"\\49\\50\\51\\1\",", lines);
                // Bits of the mask that have a name are listed by name, and the leftover 0x10 is
                // kept in hex.
                Assert.Contains("PrivLevel { AEEPRIVID_PLNetwork, AEEPRIVID_PLPosLocation, 0x10 }", lines);
            }
        }
    }
}
