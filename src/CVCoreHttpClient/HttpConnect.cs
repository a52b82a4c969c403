/*
 * Wraps HTTP GET and POST calls to a web service and attaches an auth token to each request. A
 * lazy, lock-guarded static initialization reads the web server URL and client name from the
 * registry, then pings the server with growing waits between retries. Instances built with no base
 * URL fall back to those static values, so their first request can trigger that ping. The
 * constructor takes the token from the current incoming request's headers. For secured use without
 * one, it logs in as a public sharing user and stores the token in a header collection that every
 * request built by GetHttpReq shares.
 */
using DM2DNXWebBusiness.Web;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using com.pelvevel.biz.legacy;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading;
using XmlManagedMsg;
using System.Net.Security;
using System.Collections.Specialized;
using System.Text;
using ContentIndexing = DM2ContentIndexingMsg;
using System.Linq;

namespace CVCoreHttpClient
{
    public class HttpConnect
    {
        private static string _webServerUrl;
        private static string _wsclientName;
        private const string URL_FORMAT = @"http://{0}:81/SearchSvc/CVWebService.svc";
        private static object _lock = new object();
        /// <summary>
        /// Set only after a successful ping; once true, later callers skip the lock, the registry
        /// reads and the ping.
        /// </summary>
        private static bool _initialized = false;
        private const int DEFAULT_PING_RETRY_COUNT = 5;
        private const int DEFAULT_WAIT_INTERVAL_IN_MS = 10000;
        private string _baseUrl;
        NameValueCollection _nameValueHeader;
        private string _contentType;

        public static bool IsInitialized()
        {
            if (!_initialized)
            {
                lock (_lock)
                {
                    // Checked again inside the lock so that threads which waited on the lock do
                    // not repeat the registry reads and the ping.
                    if (!_initialized)
                    {
                        string methodName = "HttpConnect:IsInitialized";
                        _webServerUrl = CVRegistryWrapper.GetWebserverURL();
                        if (string.IsNullOrEmpty(_webServerUrl))
                        {
                            // With no configured URL, the CS host name is put into URL_FORMAT
                            // instead.
                            string csHostName = CVRegistryWrapper.GetCSHostName();
                            _webServerUrl = string.Format(URL_FORMAT, csHostName);
                            if (string.IsNullOrEmpty(_webServerUrl))
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Webserverurl name not found under registry Indexgateway\\sWebServerURL");
                            }
                        }

                        _wsclientName = CVRegistryWrapper.GetWebserverClientName();
                        if (string.IsNullOrWhiteSpace(_wsclientName))
                        {
                            string csclientName = CVRegistryWrapper.readRegistry("CommServe", "sCSCLIENTNAME");
                            if (string.IsNullOrWhiteSpace(csclientName))
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Webserver client name not found.");
                            }
                            else
                            {
                                // The fallback client name joins the CS host name and the CS
                                // client name with "*" separators and fixed trailing fields.
                                _wsclientName = CVRegistryWrapper.GetCSHostName() + "*" + csclientName + "*8400*0";
                            }
                        }
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Using Webserver url [" + _webServerUrl + "] and client name " + _wsclientName);
                        var httpReq = new HttpReq
                        {
                            inputUrl = _webServerUrl,
                            timeOut = HttpUtil.GetDefaultPingTimeOut,
                            logResp = false,
                            logReq = false,
                            supressExceptionStack = true,
                            clientName = _wsclientName,
                            networkClientType = NetworkClientType.CvOAuthHttp
                        };

                        HttpResp httpResp = null;

                        int pingRetryCount = 1;
                        // httpResp starts null, so the first pass always runs, and the loop makes
                        // at most DEFAULT_PING_RETRY_COUNT (5) attempts.
                        while (httpResp?.statusCode != HttpStatusCode.OK && pingRetryCount <= DEFAULT_PING_RETRY_COUNT)
                        {
                            httpResp = HttpUtil.HttpGet(httpReq);
                            if (httpResp.statusCode != HttpStatusCode.OK)
                            {
                                if (pingRetryCount < DEFAULT_PING_RETRY_COUNT)
                                {
                                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, $"Ping to webserver failed, will wait for {(pingRetryCount * DEFAULT_WAIT_INTERVAL_IN_MS) / 1000} seconds before retrying.");
                                    // Response logging is switched on only before the final
                                    // attempt (when the counter is 4), so only the last failure's
                                    // response is logged.
                                    httpReq.logResp = pingRetryCount == (DEFAULT_PING_RETRY_COUNT - 1);
                                    // The wait grows linearly: 10, 20, 30 and 40 seconds after
                                    // failures 1 to 4, with no wait after the fifth, which is up
                                    // to 100 seconds in total.
                                    Thread.Sleep(pingRetryCount * DEFAULT_WAIT_INTERVAL_IN_MS);
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Ping to webserver " + _webServerUrl + " failed");
                                }
                            }
                            pingRetryCount++;
                        }

                        if (httpResp?.statusCode == HttpStatusCode.OK)
                        {
                            _initialized = true;
                            GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Webserver [" + _webServerUrl + "] connectivity is successful");
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Webserver [" + _webServerUrl + "] connectivity failed");
                            // A failed ping throws instead of returning false, and _initialized
                            // stays false, so the next caller runs the whole ping sequence again.
                            throw new Exception("Could not connect to webserver, please recheck the connectivity..");
                        }
                    }
                }
            }
            // Reached only when _initialized is true, so this method returns true or throws.
            return _initialized;
        }

        public static string WebserverURL
        {
            get
            {
                // Because IsInitialized throws on failure, the first read of this property can
                // block through the ping retries and then throw rather than return null.
                if (!IsInitialized())
                {
                    return null;
                }
                return _webServerUrl;
            }
        }
        public static string WebServerClientName
        {
            get
            {
                if (!IsInitialized())
                {
                    return null;
                }
                return _wsclientName;
            }
        }

        public HttpConnect(string baseUrl, bool isSecured = false, NameValueCollection nameValueHeader = null, string contentType = "application/xml")
        {
            string methodName = "HttpConnect:HttpConnect";
            try
            {
                _baseUrl = baseUrl;
                _nameValueHeader = nameValueHeader ?? new NameValueCollection();

                // A token from the caller's incoming request is forwarded as-is and takes
                // precedence over the public-user login.
                var currentToken = GetCurrentToken();

                // When isSecured is false, a missing token is accepted and requests go out without
                // auth headers.
                if (string.IsNullOrEmpty(currentToken) & isSecured)
                {
                    currentToken = GetPublicUserToken();
                    if (string.IsNullOrWhiteSpace(currentToken))
                    {
                        throw new Exception("Token is null, secure api wont work.");
                    }
                }

                if (!string.IsNullOrEmpty(currentToken))
                {
                    // The same token is sent under both header names that GetCurrentToken reads,
                    // so a downstream service can pick up either one.
                    _nameValueHeader.Add("Cookie2", currentToken);
                    _nameValueHeader.Add("Authtoken", currentToken);
                }

                _contentType = contentType;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Error processing url {0}", baseUrl);
                GlobalInitializer.getLogger().logException(methodName, ex);
                // The exception is logged here and then rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Logs in as the public sharing user through this instance's own Post, so it uses the same
        /// base URL and header collection. It returns null on any failure, because exceptions are
        /// logged and swallowed.
        /// </summary>
        private string GetPublicUserToken()
        {
            string methodName = "HttpConnect:GetPublicUserToken";
            string publicUserToken = null;
            try
            {
                var checkReq = new ContentIndexing.CheckCredentialReq()
                {
                    username = "_+_PublicSharingUser_",
                    password = Convert.ToBase64String(Encoding.UTF8.GetBytes(CVRegistryWrapper.GetCSGUID())),
                    mode = ContentIndexing.SiteMode.CvOAuth
                };
                string data = XMLEncoder.encode(checkReq);

                var httpReq = GetHttpReq();
                // Logging of both request and response is switched off so the credential body and
                // the returned token are not written to the log.
                httpReq.logReq = httpReq.logResp = false;
                var res = Post("Login", data, httpReq);
                if (!string.IsNullOrWhiteSpace(res))
                {
                    var checkCredResp = new ContentIndexing.CheckCredentialResp();
                    // ReadXml fills the existing response object from the XML, and token stays
                    // null if the element is absent.
                    XMLDecoder.ReadXml(res, checkCredResp);
                    publicUserToken = checkCredResp?.token;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
            }
            return publicUserToken;
        }

        public static string GetCurrentToken()
        {
            string jwtToken = null;
            try
            {
                // Each part is checked for null so that calls made outside an HTTP request return
                // null instead of throwing.
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Headers != null)
                {
                    Microsoft.Extensions.Primitives.StringValues tokenHeader;
                    // The Authtoken header is preferred, and Cookie2 is only consulted when
                    // Authtoken is absent. Only the first value of a multi-valued header is used.
                    if (HttpContext.Current.Request.Headers.TryGetValue("Authtoken", out tokenHeader) || HttpContext.Current.Request.Headers.TryGetValue("Cookie2", out tokenHeader))
                    {
                        jwtToken = tokenHeader.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("HttpConnect::GetCurrentToken", ex);
            }

            return jwtToken;
        }

        public string Get(string path)
        {
            string methodName = "HttpConnect:Get";

            var httpReq = GetHttpReq();

            // path is appended to the base URL, for example "Login" on the base gives the full
            // endpoint that is called.
            httpReq.inputUrl = HttpUtil.CombineUrl(httpReq.inputUrl, path);
            GlobalInitializer.getLogger().DebugLvl(methodName, 10, "Calling URL {0}", httpReq.inputUrl);

            var httpResp = HttpUtil.HttpGet(httpReq);
            if (httpResp.statusCode != HttpStatusCode.OK)
            {
                // Any non-OK status, redirects included, becomes an exception, preferring the one
                // HttpUtil captured and otherwise a generic one naming the URL and status.
                throw httpResp.exception ?? new Exception($"HTTP call to [{httpReq.inputUrl}] failed with status:[{httpResp.statusCode}] and no explicit exception information");
            }
            return httpResp.responseString;
        }

        public string Post(string path, string data, HttpReq _httpReq = null)
        {
            string methodName = "HttpConnect:Post";

            // A caller-supplied request is mutated in place: its URL gets the path appended and
            // its body is replaced, so it should not be reused for another call.
            var httpReq = _httpReq == null ? GetHttpReq() : _httpReq;

            httpReq.inputUrl = HttpUtil.CombineUrl(httpReq.inputUrl, path);
            GlobalInitializer.getLogger().DebugLvl(methodName, 10, "Calling URL {0}", httpReq.inputUrl);
            httpReq.bodyData = data;

            var httpResp = HttpUtil.HttpPostString(httpReq);
            if (httpResp.statusCode != HttpStatusCode.OK)
            {
                throw httpResp.exception ?? new Exception($"HTTP call to [{httpReq.inputUrl}] failed with status:[{httpResp.statusCode}] and no explicit exception information");
            }
            return httpResp.responseString;
        }

        private HttpReq GetHttpReq()
        {
            var httpReq = new HttpReq
            {
                logResp = false,
                logReq = false,
                headerParams = _nameValueHeader,
                contentType = _contentType,
            };
            // With no base URL, the statically initialized web server URL, client name and OAuth
            // client type are used, which runs the ping on first use.
            if (string.IsNullOrEmpty(_baseUrl))
            {
                httpReq.inputUrl = WebserverURL;
                httpReq.clientName = WebServerClientName;
                httpReq.networkClientType = NetworkClientType.CvOAuthHttp;
            }
            else
            {
                httpReq.inputUrl = _baseUrl;
            }
            return httpReq;
        }
    }
}
