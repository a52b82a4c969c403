/*
 * Lists four preview content modes; Ignore, being first, is the enum's default value.
 */
namespace com.pelvevel.biz.search
{
    public enum PreviewContentMode
    {
        Ignore,
        XML,
        HTML,
        REDACTION
    }
}
