namespace SevenZip
{
    /// <summary>
    /// Numbers match the registry settings read as casts (level 1 = Fast).
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,
        Fast = 1,
        Low = 2,
        Normal = 3,
        High = 4,
        Ultra = 5
    }

    /// <summary>
    /// Numbers match the registry settings read as casts (method 7 = Default).
    /// </summary>
    public enum CompressionMethod
    {
        Copy = 0,
        Deflate = 1,
        Deflate64 = 2,
        BZip2 = 3,
        Lzma = 4,
        Lzma2 = 5,
        Ppmd = 6,
        Default = 7
    }
}
