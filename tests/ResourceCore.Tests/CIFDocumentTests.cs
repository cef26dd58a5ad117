/*
 * Exercises CIFDocument end to end. The tests load script text from a file or a string, read
 * resources by type and id, edit and delete them, and save the result so it loads back. Load and
 * LoadXmlString fill Errors on failure, and the asserts join those errors into their messages.
 * Edits go through the ModRes objects that GetResource returns, and GetXml or Save then produce
 * the updated script. AreAllResourcesValid is checked separately against scripts with missing,
 * unknown or badly typed fields.
 */
using System.Collections.Generic;
using System.IO;
using ResourceCore.Properties;
using Xunit;

namespace ResourceCore.Tests
{
    /// <summary>
    /// Loading, editing and saving resource scripts through CIFDocument.
    /// </summary>
    public class CIFDocumentTests
    {
        /// <summary>
        /// One resource of each kind: a UTF16 string, an image taken from a file, and raw bytes
        /// written as decimal escapes. The script also has an include, an include-directory comment
        /// and a --Declare line.
        /// </summary>
        private const string Script =
            "include \"app.bid\"\n" +
            "-- Include Directory = inc\n" +
            "APP_UID = 0x0100A001 --Declare\n" +
            "\n" +
            "ModRsc {\n" +
            "    id    = 1001,\n" +
            "    name  = \"IDS_HELLO\",\n" +
            "    type  = 1,\n" +
            "    data  = UTF16_EncString(\"Hello\"),\n" +
            "}\n" +
            "ModRsc { id = 5001, name = \"IDI_LOGO\", type = 6, data = ImageRscData(\"image/png\", BytesOfFile(\"logo.png\")) }\n" +
            "ModRsc {\n" +
            "    id    = 6001,\n" +
            "    name  = \"IDB_BLOB\",\n" +
            "    type  = 20480,\n" +
            "    data  = \"\\1\\2\\255\",\n" +
            "}\n";

        [Fact]
        public void Load_ReadsResourcesIncludesAndDeclarations()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.Write("app.cif", Script);
                CIFDocument doc = new CIFDocument();

                // Errors are joined into the failure message so a failed load shows its reasons.
                Assert.True(doc.Load(path), string.Join("|", doc.Errors));

                Assert.Equal(new List<ushort> { 1, 6, 20480 }, doc.GetTypes());
                Assert.Equal(new List<ushort> { 1001 }, doc.GetIds(1));
                // GetData returns the string inside UTF16_EncString without the encoding call
                // around it.
                Assert.Equal("Hello", doc.GetData(1, 1001));
                ModRes logo = (ModRes)doc.GetResource(6, 5001);
                Assert.Equal("image/png", logo.MimeType);
                // BytesOfFile marks the source as file and keeps only the file name as data.
                Assert.Equal("file", logo.Source);
                Assert.Equal("logo.png", logo.Data);
                ModRes blob = (ModRes)doc.GetResource(20480, 6001);
                Assert.Equal("hex", blob.Source);
                // The escapes \1\2\255 become lowercase hex: 1 is 01, 2 is 02 and 255 is ff,
                // giving 0102ff.
                Assert.Equal("0102ff", blob.Data);
                Assert.Equal("Strings", doc.GetTypeName(1));
                // A script that holds only ModRsc tables is expected to report no module.
                Assert.False(doc.HasModule());
                // The -- Include Directory comment and the --Declare line are read into these
                // collections rather than dropped as comments.
                Assert.Equal(new List<string> { "inc" }, doc.IncludeDirectories);
                Assert.Equal("0x0100A001", doc.LocalDeclarations["APP_UID"]);
                // Loading alone must not mark the document dirty.
                Assert.False(doc.IsDirty);
            }
        }

        [Fact]
        public void Load_RefusesDuplicateIdsAndUnknownExtensions()
        {
            using (TempFolder folder = new TempFolder())
            {
                CIFDocument duplicate = new CIFDocument();
                // Ids 16 and 0x10 are the same number, so the second table is refused; the error
                // quotes the id as written, 0x10, and its type 1.
                Assert.False(duplicate.LoadXmlString(
                    "ModRsc { id = 16, name = \"A\", type = 1, data = UTF16_EncString(\"a\") }\n" +
                    "ModRsc { id = 0x10, name = \"B\", type = 1, data = UTF16_EncString(\"b\") }\n", "dup.car"));
                Assert.Equal(string.Format(Resources.msgDuplicateID, "0x10", "1"), Assert.Single(duplicate.Errors));

                CIFDocument text = new CIFDocument();
                // The .txt extension is refused with msgInvalidExtension whatever the content.
                Assert.False(text.Load(folder.Write("notes.txt", "ModRsc {}")));
                Assert.Equal(Resources.msgInvalidExtension, Assert.Single(text.Errors));
            }
        }

        [Fact]
        public void Load_ReadsSymbolicIdsInnerCommentsAndDataAsWritten()
        {
            // IDS_BASE is a prefix of IDS_BASE_EXT, and the id must still resolve to 200.
            // IDB_FIRST and IDB_SECOND are never declared.
            CIFDocument doc = Loaded(
                "IDS_BASE = 100 --Declare\n" +
                "IDS_BASE_EXT = 200 --Declare\n" +
                "ModRsc { id = IDS_BASE_EXT, name = \"IDS_EXT\", type = 1, data = UTF8_EncString(\"ext\") }\n" +
                "ModRsc {\n    id = 5001,\n--[[ the logo ]]\n    name = \"IDI_LOGO\",\n    type = 6,\n" +
                "    data = ImageRscData(\"text/plain\", UTF8_EncString(\"a=b\")),\n}\n" +
                "ModRsc { id = IDB_FIRST, name = \"IDB_FIRST\", type = 20480, data = \"\\1\" }\n" +
                "ModRsc { id = IDB_SECOND, name = \"IDB_SECOND\", type = 20480, data = \"\\2\" }\n");

            Assert.Equal(new List<ushort> { 200 }, doc.GetIds(1));
            // The --[[ ]] comment inside the table does not stop the fields after it from being
            // read, and the data comes back as written.
            Assert.Equal("a=b", doc.GetData(6, 5001));
            // Two undeclared symbolic ids still give two separate resources.
            Assert.Equal(2, doc.GetIds(20480).Count);
        }

        [Fact]
        public void EditAndSave_RewritesTablesAndLoadsBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.Write("app.car", Script);
                CIFDocument doc = new CIFDocument();
                Assert.True(doc.Load(path));

                // With 1001 as the only string id, the next free one is 1002.
                Assert.Equal(1002, doc.NextAvailableId(1));
                // Asking for an id not yet present creates a resource with the generated name
                // IDS_STRING_1002 and marks the document dirty.
                ModRes added = (ModRes)doc.GetResource(1, doc.NextAvailableId(1));
                Assert.Equal("IDS_STRING_1002", added.Name);
                Assert.True(doc.IsDirty);
                added.Source = "text";
                added.Encoding = "UTF-8";
                added.Data = "Bye";
                added.Comment = "farewell";
                ModRes hello = (ModRes)doc.GetResource(1, 1001);
                hello.Name = "IDS_GREETING";
                ModRes logo = (ModRes)doc.GetResource(6, 5001);
                logo.MimeType = "image/gif";
                // An absolute path under the folder is written relative to it, as the BytesOfFile
                // check after Save shows.
                logo.Data = Path.Combine(folder.Path, "art", "logo.gif");
                Assert.True(doc.DeleteResource(20480, 6001));
                // Deleting the same resource a second time returns false.
                Assert.False(doc.DeleteResource(20480, 6001));

                string code = doc.GetXml();
                // Encoding UTF-8 selects UTF8_EncString, and the comment is written after --.
                Assert.Contains("UTF8_EncString(\"Bye\")", code);
                Assert.Contains("--farewell", code);
                Assert.DoesNotContain("IDB_BLOB", code);

                string saved = Path.Combine(folder.Path, "saved.car");
                doc.Save(saved);
                // Save clears the dirty flag.
                Assert.False(doc.IsDirty);
                Assert.Contains("BytesOfFile(\"" + Path.Combine("art", "logo.gif") + "\")", File.ReadAllText(saved));

                CIFDocument reloaded = new CIFDocument();
                Assert.True(reloaded.Load(saved), string.Join("|", reloaded.Errors));
                // Type 20480 is gone because its only resource was deleted.
                Assert.Equal(new List<ushort> { 1, 6 }, reloaded.GetTypes());
                Assert.Equal("Bye", reloaded.GetData(1, 1002));
                Assert.Equal("UTF-8", ((ModRes)reloaded.GetResource(1, 1002)).Encoding);
                Assert.Equal("IDS_GREETING", reloaded.GetResource(1, 1001).Name);
                Assert.Equal("image/gif", ((ModRes)reloaded.GetResource(6, 5001)).MimeType);
                Assert.Empty(reloaded.GetIds(20480));
            }

            // A multi-line string, with a comment line inside the table.
            CIFDocument lines = Loaded("ModRsc {\n--kept\n    id = 7,\n    name = \"IDS_LINES\",\n    type = 1,\n    data = UTF8_EncString(\"one\ntwo\"),\n}\n");
            ModRes multiLine = (ModRes)lines.GetResource(1, 7);
            multiLine.Encoding = "Unicode";
            multiLine.Name = "IDS_RENAMED";
            string edited = lines.GetXml();
            Assert.Contains("--kept", edited);
            // Switching to Unicode rewrites the call as UTF16_EncString and keeps the inner
            // comment. It leaves no trailing comma before the closing brace, and splitting on
            // "two" giving two parts shows the data is written once.
            Assert.Contains("UTF16_EncString(\"one\ntwo\"),\n}", edited);
            Assert.Equal(2, edited.Split("two").Length);
        }

        [Fact]
        public void AreAllResourcesValid_ChecksFieldsNamesAndPrivileges()
        {
            string errorCode;
            // The sample script must pass; errorCode is shown if it does not.
            Assert.True(Loaded(Script).AreAllResourcesValid(out errorCode), errorCode);

            // A ModRsc without type fails with msgFieldMissing naming the field and the table.
            Assert.False(Loaded("ModRsc {\n    id = 1,\n    name = \"A\",\n    data = \"x\",\n}\n").AreAllResourcesValid(out errorCode));
            Assert.Equal(string.Format(Resources.msgFieldMissing, "type", "ModRsc"), errorCode);

            // An unknown field such as colour fails with msgInvalidResourceFields.
            Assert.False(Loaded("ModRsc {\n    id = 1,\n    name = \"A\",\n    type = 1,\n    data = \"x\",\n    colour = 3,\n}\n").AreAllResourcesValid(out errorCode));
            Assert.Equal(Resources.msgInvalidResourceFields, errorCode);

            // PrivLevel accepts known privilege names and raw hex values but refuses an unknown
            // name.
            Assert.True(Loaded("PrivLevel { AEEPRIVID_PLFile, 0x0002 }\n").AreAllResourcesValid(out errorCode), errorCode);
            Assert.False(Loaded("PrivLevel { AEEPRIVID_PLFile, AEEPRIVID_Unknown }\n").AreAllResourcesValid(out errorCode));
            Assert.Equal(Resources.msgInvalidEntriesInPrivLevel, errorCode);

            // A name given as a bare symbol instead of a quoted string fails with
            // msgFieldValueInvalid.
            Assert.False(Loaded("ModRsc {\n    id = 1,\n    name = IDS_A,\n    type = 1,\n    data = \"x\",\n}\n").AreAllResourcesValid(out errorCode));
            Assert.Equal(string.Format(Resources.msgFieldValueInvalid, "name", "ModRsc"), errorCode);
        }

        /// <summary>
        /// Loads script text under the name test.car, whose extension is accepted, and fails the
        /// test with the document's errors if loading fails.
        /// </summary>
        private static CIFDocument Loaded(string code)
        {
            CIFDocument doc = new CIFDocument();
            Assert.True(doc.LoadXmlString(code, "test.car"), string.Join("|", doc.Errors));
            return doc;
        }
    }
}
