/*
 * Names the extractor call modes, of which only Synchronous is defined.
 */
namespace DM2WebLib
{
    public enum ExtractorServiceCallMode
    {
        Synchronous
    }
}
