namespace com.pelvevel.biz.export
{
    public static class ExportConstants
    {
        /// <summary>
        /// Rows a report file holds before the writer starts the next file (not in streamed mode).
        /// </summary>
        public const int MaxCsvLines = 1000000;
    }
}
