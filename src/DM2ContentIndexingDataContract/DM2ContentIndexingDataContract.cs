/*
 * Re-exposes two message types here as empty subclasses that add nothing.
 */
namespace DM2ContentIndexingDataContract
{
    public class CVSearchFilter: DM2ContentIndexingMsg.CVSearchFilter
    {
    }
    public class FieldValue : DM2ContentIndexingMsg.FieldValue
    {
    }
}
