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

                Assert.True(doc.Load(path), string.Join("|", doc.Errors));

                Assert.Equal(new List<ushort> { 1, 6, 20480 }, doc.GetTypes());
                Assert.Equal(new List<ushort> { 1001 }, doc.GetIds(1));
                Assert.Equal("Hello", doc.GetData(1, 1001));
                ModRes logo = (ModRes)doc.GetResource(6, 5001);
                Assert.Equal("image/png", logo.MimeType);
                Assert.Equal("file", logo.Source);
                Assert.Equal("logo.png", logo.Data);
                ModRes blob = (ModRes)doc.GetResource(20480, 6001);
                Assert.Equal("hex", blob.Source);
                Assert.Equal("0102ff", blob.Data);
                Assert.Equal("Strings", doc.GetTypeName(1));
                Assert.False(doc.HasModule());
                Assert.Equal(new List<string> { "inc" }, doc.IncludeDirectories);
                Assert.Equal("0x0100A001", doc.LocalDeclarations["APP_UID"]);
                Assert.False(doc.IsDirty);
            }
        }
    }
}
