namespace ResourceCore
{
    /// <summary>
    /// Characters and entry types used while parsing resource scripts. The entry type names hold
    /// no table keyword, as tables are matched by keyword with Contains.
    /// </summary>
    public static class ParserConst
    {
        public const char CharWhiteSpace = ' ';
        public const char Comma = ',';
        public const char SemiColon = ';';
        public const char EqualSign = '=';
        public const string EmptyString = "";
        public const string LineCommentStart = "--";
        public const string UndefinedString = "Undefined";
        public const string MultiLineComment = "MultiLineComment";
        public const string LocalDeclaration = "LocalDeclaration";
    }
}
