namespace VeltaDex.Image
{
    /// <summary>
    /// NONE is 0, so an unset CompressionType means no compression.
    /// </summary>
    public enum CompressionType
    {
        NONE,
        PACKBITS
    }

    public enum StitchingSortDirection
    {
        Ascending,
        Descending
    }
}
