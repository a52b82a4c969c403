namespace DM2ContentIndexingMsg
{
    /// <summary>
    /// Where and in which format search results are exported (the Export operation's "writer"
    /// query parameter): csv = CSV, RAW = the index server's raw rows, json / json_clientTime =
    /// JSON (times in UTC / in the client's zone). SCREEN and DOWNLOADSAVE, which SearchImpl sends
    /// for its formatted output in csv format, are csv.
    /// </summary>
    public enum CVExportSearchWriter
    {
        csv = 1,
        SCREEN = csv,
        DOWNLOADSAVE = csv,
        RAW = 3,
        json = 4,
        json_clientTime = 5
    }
}
