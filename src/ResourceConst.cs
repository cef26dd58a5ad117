/*
 * Holds the text constants of resource scripts: the table keywords that name each table kind,
 * which Dependencies, for one, uses as its LuaTable's Type. It also holds the ModRsc field names,
 * the brace, quote and multi-line comment delimiters, and an include-directory label.
 */
namespace ResourceCore
{
    /// <summary>
    /// Table keywords, field names and delimiters of resource scripts.
    /// </summary>
    public static class ResourceConst
    {
        public const string OpenBrace = "{";
        public const string CloseBrace = "}";
        public const string DoubleQuotes = "\"";
        /// <summary>
        /// A multi-line comment runs from this opening mark to the closing mark below it, whereas a
        /// line comment starts with ParserConst's double dash.
        /// </summary>
        public const string MultiLineCommentStart = "--[[";
        public const string MultiLineCommentEnd = "]]";
        public const string IncludeDirectory = "Include Directory";
        public const string FieldModRscData = "data";
        public const string FieldModRscName = "name";
        /// <summary>
        /// Same text as ParserConst.UndefinedString, so a table that matches no keyword and an
        /// undefined parser entry carry the same type name.
        /// </summary>
        public const string ResourceTypeUndefined = "Undefined";
        public const string ResourceTypeModRsc = "ModRsc";
        public const string ResourceTypeApplet = "Applet";
        public const string ResourceTypeNotifier = "Notifier";
        public const string ResourceTypeClass = "Class";
        public const string ResourceTypeFSQuota = "FS_Quota";
        public const string ResourceTypeExtDeps = "ExtDeps";
        public const string ResourceTypeSysRsc = "SysRsc";
        public const string ResourceTypeDependencies = "Dependencies";
        public const string ResourceTypeSingleton = "Singleton";
        public const string ResourceTypeProgram = "Program";
        public const string ResourceTypeServer = "Server";
        public const string ResourceTypeService = "Service";
        public const string ResourceTypeInterface = "Interface";
        public const string ResourceTypePrivLevel = "PrivLevel";
        public const string ResourceTypeAppletHost = "AppletHost";
        public const string ResourceTypeFSACLGrant = "FS_ACL_Grant";
        public const string ResourceTypeFIFOACLGrant = "FIFO_ACL_Grant";
    }
}
