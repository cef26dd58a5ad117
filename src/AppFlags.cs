namespace ResourceCore
{
    /// <summary>
    /// The applet type flags of an Applet table's flags field.
    /// </summary>
    public enum AppFlags
    {
        HiddenFlag = 0x0001,
        UtilityFlag = 0x0008,
        GameFlag = 0x0010,
        PIMFlag = 0x0020,
        WebFlag = 0x0040,
    }
}
