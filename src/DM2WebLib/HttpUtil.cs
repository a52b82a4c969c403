/*
 * Sends GET and POST requests through one static HttpClient and turns every outcome into an
 * HttpResp. HttpReq carries the URL, query and header collections, body, content type, timeout in
 * milliseconds and logging switches. Send applies them, reads the whole body, and records a
 * non-success status or any thrown error as the response's exception. The Get, Post and PingCheck
 * helpers build an HttpReq, call Send and reduce its HttpResp to a body, an error string or a
 * bool.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>
    /// Plain HTTP calls on one shared HttpClient. HttpGet and HttpPostString never throw and never
    /// return null: a failure gives its status (0 when no reply came) and the exception.
    /// </summary>
    public static class HttpUtil
    {
        public enum NetworkClientType
        {
            None,
            CvOAuthHttp
        }

        public class HttpReq
        {
            public string inputUrl;
            /// <summary>
            /// In milliseconds; 0 or less means the 100000 ms default.
            /// </summary>
            public int timeOut;
            public bool logReq;
            public bool logResp;
            /// <summary>
            /// When set, a failure is logged as one message at level 1 instead of the full
            /// exception.
            /// </summary>
            public bool supressExceptionStack;
            public string clientName;
            public NetworkClientType networkClientType;
            public NameValueCollection headerParams;
            public NameValueCollection urlParams;
            public string contentType;
            public string bodyData;
        }

        public class HttpResp
        {
            public HttpStatusCode statusCode;
            public string responseString;
            public Exception exception;
        }

        private const int DEFAULT_TIMEOUT_MS = 100000;
        private const int DEFAULT_PING_TIMEOUT_MS = 10000;
        /// <summary>
        /// Cookies are off so that one caller's cookies never reach another's request on this
        /// shared client. Pooled connections are renewed every two minutes, so DNS changes are
        /// picked up. The client timeout is infinite because each call sets its own limit through a
        /// cancellation token.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
            PooledConnectionLifetime = TimeSpan.FromMinutes(2)
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        public static int GetDefaultPingTimeOut
        {
            get { return DEFAULT_PING_TIMEOUT_MS; }
        }

        /// <summary>
        /// Joins a and b with exactly one "/"; b may start with "/", be empty or carry a query. Nothing is encoded.
        /// </summary>
        public static string CombineUrl(string a, string b)
        {
            if (string.IsNullOrEmpty(b))
            {
                return a;
            }
            if (string.IsNullOrEmpty(a))
            {
                return b;
            }
            return a.TrimEnd('/') + "/" + b.TrimStart('/');
        }

        public static HttpResp HttpGet(HttpReq req)
        {
            return Send(HttpMethod.Get, req);
        }

        public static HttpResp HttpPostString(HttpReq req)
        {
            return Send(HttpMethod.Post, req);
        }

        /// <summary>
        /// GETs url with the query q; returns the body, or sets err on failure.
        /// </summary>
        public static string Get(string url, NameValueCollection q, ref string err)
        {
            HttpResp resp = HttpGet(new HttpReq { inputUrl = url, urlParams = q });
            // err is only written on failure, so a caller should clear it first. On an error
            // status the reply body is still returned.
            return Result(resp, ref err);
        }

        /// <summary>
        /// POSTs body as contentType to url; returns the body, or sets err on failure.
        /// </summary>
        public static string Post(string url, string body, string contentType, ref string err, bool logReq, bool logResp)
        {
            HttpResp resp = HttpPostString(new HttpReq { inputUrl = url, bodyData = body, contentType = contentType, logReq = logReq, logResp = logResp });
            return Result(resp, ref err);
        }

        /// <summary>
        /// True when a GET of url answers 200.
        /// </summary>
        public static bool PingCheck(string url)
        {
            // Any other status, 204 included, or no reply counts as down. The 10 s limit keeps an
            // unreachable host from holding the caller for the 100 s default.
            return HttpGet(new HttpReq { inputUrl = url, timeOut = DEFAULT_PING_TIMEOUT_MS, supressExceptionStack = true }).statusCode == HttpStatusCode.OK;
        }

        private static string Result(HttpResp resp, ref string err)
        {
            if (resp.exception != null)
            {
                err = resp.exception.Message;
            }
            return resp.responseString;
        }

        private static HttpResp Send(HttpMethod method, HttpReq req)
        {
            const string function = "HttpUtil:Send";
            HttpResp resp = new HttpResp();
            // Captured before the try so the catch can still name the URL. With req null, the next
            // line throws and is reported like any other failure.
            string url = req?.inputUrl;
            try
            {
                url = AppendQuery(req.inputUrl, req.urlParams);
                // The token source starts counting here, so the limit covers sending, waiting and
                // reading the body.
                using (HttpRequestMessage request = new HttpRequestMessage(method, url))
                using (CancellationTokenSource cts = new CancellationTokenSource(req.timeOut > 0 ? req.timeOut : DEFAULT_TIMEOUT_MS))
                {
                    if (method == HttpMethod.Post)
                    {
                        request.Content = new StringContent(req.bodyData ?? string.Empty, Encoding.UTF8);
                        // Parse throws on a malformed contentType, and the catch turns that into
                        // the response's exception before anything is sent.
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(string.IsNullOrEmpty(req.contentType) ? "application/xml" : req.contentType);
                        // A type without a charset gets one, so "application/json" is sent as
                        // "application/json; charset=utf-8", matching the UTF-8 body.
                        if (request.Content.Headers.ContentType.CharSet == null)
                        {
                            request.Content.Headers.ContentType.CharSet = "utf-8";
                        }
                    }
                    if (req.headerParams != null)
                    {
                        foreach (string name in req.headerParams.AllKeys)
                        {
                            // Every value of a repeated name is added. A name the request headers
                            // do not accept, such as Content-Type, makes TryAddWithoutValidation
                            // return false and is not added.
                            request.Headers.TryAddWithoutValidation(name, req.headerParams.GetValues(name));
                        }
                    }
                    if (req.logReq)
                    {
                        // Logged at level 10, so it appears only when the configured level is 10
                        // or more.
                        LogUtil.getLogger().DebugLvl(function, 10, "{0} [{1}] body [{2}]", method, url, req.bodyData);
                    }
                    // ResponseContentRead buffers the whole body before returning, and the same
                    // token bounds both the send and the read.
                    using (HttpResponseMessage response = s_client.Send(request, HttpCompletionOption.ResponseContentRead, cts.Token))
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream(cts.Token)))
                    {
                        resp.statusCode = response.StatusCode;
                        resp.responseString = reader.ReadToEnd();
                        // A non-success reply keeps its status and body and also gets an exception
                        // carrying the numeric code and reason phrase.
                        if (!response.IsSuccessStatusCode)
                        {
                            resp.exception = new HttpRequestException(string.Format("HTTP {0} [{1}] answered {2} ({3})", method, url, (int)response.StatusCode, response.ReasonPhrase), null, response.StatusCode);
                        }
                    }
                    if (req.logResp)
                    {
                        LogUtil.getLogger().DebugLvl(function, 10, "Reply {0} from [{1}]: [{2}]", (int)resp.statusCode, url, resp.responseString);
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation can only come from this call's token, so it is reported as a
                // TimeoutException wrapping the original.
                Exception ex = e is OperationCanceledException ? new TimeoutException(string.Format("HTTP {0} [{1}] timed out", method, url), e) : e;
                resp.exception = ex;
                // statusCode stays 0 when no reply came. If the failure happened after the status
                // was read, that status is kept.
                if (resp.responseString == null)
                {
                    resp.responseString = string.Empty;
                }
                if (req != null && req.supressExceptionStack)
                {
                    LogUtil.getLogger().DebugLvl(function, 1, "HTTP {0} [{1}] failed: {2}", method, url, ex.Message);
                }
                else
                {
                    LogUtil.getLogger().logException(function, ex);
                }
            }
            if (resp.responseString == null)
            {
                resp.responseString = string.Empty;
            }
            return resp;
        }

        private static string AppendQuery(string url, NameValueCollection urlParams)
        {
            if (urlParams == null || urlParams.Count == 0)
            {
                return url;
            }
            StringBuilder query = new StringBuilder();
            foreach (string name in urlParams.AllKeys)
            {
                // A name with no values still appears once as "name=". A name with two values is
                // repeated, as in "a=1&a=2".
                foreach (string value in urlParams.GetValues(name) ?? new string[] { null })
                {
                    // Names and values are percent-encoded, so q set to "a b" becomes "q=a%20b".
                    query.Append(query.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(name ?? string.Empty)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
                }
            }
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
