namespace ResourceCore
{
    /// <summary>
    /// The type codes of module items.
    /// </summary>
    public enum ResType
    {
        Applet = 0x5002,
    }
}
