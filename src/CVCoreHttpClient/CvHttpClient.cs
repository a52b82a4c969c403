/*
 * Static helpers that each build a new HttpConnect, always with an empty first argument and
 * "application/xml", make one Get or Post on it and return the string that call returns.
 */
using System.Collections.Specialized;

namespace CVCoreHttpClient
{
    class CvHttpClient
    {
        public static string Get(string url, bool isSecured = false)
        {
            HttpConnect httpConnect = new HttpConnect(string.Empty, isSecured, null, "application/xml");
            return httpConnect.Get(url);
        }

        public static string Post(string url, string data, bool isSecured = false)
        {
            HttpConnect httpConnect = new HttpConnect(string.Empty, isSecured, null, "application/xml");
            return httpConnect.Post(url, data, null);
        }

        public static string Post(string url, string data, NameValueCollection nameValueHeader)
        {
            // This overload fixes isSecured to false and gives the header collection to the
            // constructor, while the third argument to Post stays null.
            HttpConnect httpConnect = new HttpConnect(string.Empty,false,nameValueHeader, "application/xml");
            return httpConnect.Post(url, data, null);
        }
    }
}
