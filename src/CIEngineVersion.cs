/// <summary>
/// String constants that label search engine versions by name and release.
/// </summary>
public struct CIEngineVersion
{
    public const string SOLR1 = "Solr 1.0";
    public const string SOLR11 = "Solr 1.1";
    public const string CJK43 = "CJKSolr 4.3";
    public const string ANALYTICS1 = "Analytics 1.0";
    public const string DOWNLOADCENTER1 = "DC 1.0";
}
