namespace ResourceCore
{
    /// <summary>
    /// The permission bits of an access right.
    /// </summary>
    public enum AccessControlFlags
    {
        ExactReadables = 0x1,
        ExactWritables = 0x2,
        SubtreeReadables = 0x4,
        SubtreeWritables = 0x8,
    }
}
