namespace DM2ContentIndexingMsg
{
    /// <summary>
    /// What an export holds: plain results, results with their statistics, or a statistics report.
    /// </summary>
    public enum CVExportSearchType
    {
        SEARCH = 0,
        SEARCHWITHSTATS = 1,
        Statistics_Report = 2
    }
}
