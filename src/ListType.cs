namespace ResourceCore
{
    /// <summary>
    /// An enum used to specify the ListType of the GetListOfIds() methods.
    /// </summary>
    public enum ListType
    {
        /// <summary>
        /// Selects which kind of ids GetListOfIds() returns.
        /// </summary>
        Applet,
        Group,
        Privilege,
        Module,
    }
}
