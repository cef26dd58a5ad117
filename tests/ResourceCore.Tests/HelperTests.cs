/*
 * Tests the static helpers beneath script reading and writing: CIFCodeParser's formatting and
 * splitting of script text, MimeTypes, EncodingUtil and ModuleBuitInItems. Each test calls the
 * helpers directly on literal input, with no files or documents involved.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ResourceCore.Tests
{
    /// <summary>
    /// The helpers that the script jobs call: the code formatter, mime types, encodings and the
    /// built-in module items.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void FormatCode_PutsOneFieldALineAndKeepsQuotedStrings()
        {
            // Each field of a one-line table goes on its own line and every field but the last
            // gets a comma. The = and ; inside the quoted string are not treated as separators.
            string code = CIFCodeParser.FormatCode("ModRsc { id = 26, type = 1, data = UTF8_EncString(\"name1=a;name2=b\") }");
            string[] lines = code.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();

            Assert.Equal(new[] { "ModRsc {", "id = 26,", "type = 1,", "data = UTF8_EncString(\"name1=a;name2=b\")", "}" }, lines);
            // FormatCode keeps EncStringRscData as written, while ParseCode below rewrites the
            // same call.
            Assert.Contains("data = EncStringRscData(0x02,\"a=b\")", CIFCodeParser.FormatCode("ModRsc { data = EncStringRscData(0x02,\"a=b\") }"));
        }

        [Fact]
        public void ParseCode_SplitsTablesIncludesDeclarationsAndComments()
        {
            List<LuaTable> tables;
            List<string> includes, directories;
            Dictionary<string, string> declarations, locals;
            bool modified;
            // The input mixes an include, an include directory, a --Declare line with a trailing
            // comma, a local, a commented-out table, a ModRsc and stray text.
            CIFCodeParser.ParseCode(
                "include \"a.bid\"\n-- Include Directory = ../inc\nX = 0x10, --Declare\nlocal Y = 0x20 -- base\n" +
                "--[[ Applet { } ]]\nModRsc { id = 1, type = 1, data = EncStringRscData(0x02, \"x\") }\nstray text\n",
                out tables, out includes, out directories, out declarations, out locals, out modified);

            Assert.Equal(new[] { "a.bid" }, includes);
            Assert.Equal(new[] { "../inc" }, directories);
            Assert.Equal("0x10", declarations["X"]);
            Assert.Equal("0x20", locals["Y"]);
            // The parse reports the code as modified.
            Assert.True(modified);
            // Only four tables come out: the local, the --[[ ]] block, the ModRsc and the stray
            // text. The include line and the --Declare line do not become tables.
            Assert.Equal(new[] { ParserConst.LocalDeclaration, ParserConst.MultiLineComment, "ModRsc", ParserConst.UndefinedString }, tables.Select(t => t.Type));
            // EncStringRscData with value 0x02 comes back as UTF8_EncString.
            Assert.Contains("UTF8_EncString(\"x\")", tables[2].TableCode);
        }

        [Fact]
        public void MimeTypesAndEncodings_MapBothWays()
        {
            // Extension matching ignores case, and a name with no extension falls back to
            // application/octet-stream.
            Assert.Equal("image/png", MimeTypes.SuggestType("Logo.PNG"));
            Assert.Equal("snd/mp3", MimeTypes.SuggestType("song.mp3"));
            Assert.Equal("application/octet-stream", MimeTypes.SuggestType("readme"));
            Assert.Equal(".vnd.qcelp", MimeTypes.ExtensionFromMimeType("audio/vnd.qcelp"));
            Assert.Contains("image/jpeg", MimeTypes.GetMimeTypes());

            // 0xFE is accepted in upper case while 0xfd comes out in lower case, and 0x7f maps to
            // UTF16_EncString.
            Assert.Equal("UTF8_EncString", EncodingUtil.GetEncodingFunctionFromValue("0x02"));
            Assert.Equal("0xfd", EncodingUtil.GetEncodingValueFromFunction("SJIS_EncString"));
            Assert.Equal("KSC5601", EncodingUtil.GetEncodingStringFromValue("0xFE"));
            Assert.Equal("0x03", EncodingUtil.GetEncodingValueFromString("ISOLATIN1"));
            Assert.Equal("UTF16_EncString", EncodingUtil.GetEncodingFunctionFromValue("0x7f"));
        }

        [Fact]
        public void BuiltInItems_ResolveNamesToValues()
        {
            string mask = "NMASK_SHELL_KEY";
            // The ref argument is replaced in place with the resolved value.
            ModuleBuitInItems.GetMaskValueString(ref mask);
            Assert.Equal("64", mask);
            string clsType = "AEECLSID_SHELL";
            ModuleBuitInItems.GetNotifierClassTypeValue(ref clsType);
            Assert.Equal("0x01001000", clsType);
            // AppFlags.GameFlag cast to int indexes the applet type list.
            Assert.Equal("Game", ModuleBuitInItems.GetAppletTypes()[(int)AppFlags.GameFlag]);
            Assert.Equal("0xffff", ModuleBuitInItems.GetBrewPrivileges().Single(p => p.PrivilegeName == "AEEPRIVID_PLSystem").PrivilegeCLSID);
        }
    }
}
