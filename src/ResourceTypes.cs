namespace ResourceCore
{
    /// <summary>
    /// The type codes of ModRsc resources.
    /// </summary>
    public enum ResourceTypes
    {
        BREW_STRING = 0x0001,
        BREW_IMAGE = 0x0006,
        BREW_BINARY = 0x5000,
    }
}
