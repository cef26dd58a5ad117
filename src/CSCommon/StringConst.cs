namespace CSCommon
{
    /// <summary>
    /// Characters shared by the text helpers.
    /// </summary>
    public static class StringConst
    {
        /// <summary>
        /// The space character.
        /// </summary>
        public const char CHAR_WHITESPACE = ' ';
    }
}
