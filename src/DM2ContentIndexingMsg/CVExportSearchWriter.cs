namespace DM2ContentIndexingMsg
{
    /// <summary>
    /// Where and in which format search results are exported (the Export operation's "writer"
    /// query parameter): SCREEN = log only, csv = CSV file, DOWNLOADSAVE = CSV download, RAW = the
    /// index server's raw stream, json / json_clientTime = JSON (times in UTC / in the client's zone).
    /// </summary>
    public enum CVExportSearchWriter
    {
        SCREEN = 0,
        csv = 1,
        DOWNLOADSAVE = 2,
        RAW = 3,
        json = 4,
        json_clientTime = 5
    }
}
