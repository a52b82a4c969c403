/*
 * Selects how export results are fetched: default, select, cursor or streamed.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum ExportType
    {
        Default = 0,
        Select = 1,
        SelectCursor = 2,
        Stream = 3
    }
}
