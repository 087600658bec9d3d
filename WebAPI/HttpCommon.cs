/*
 * Wraps WebClient for HTTP calls. The synchronous GET and POST return the reply text. The async
 * GET, download and POST/PUT/DELETE variants return at once and hand the reply to a completion
 * handler the caller supplies. Synchronous failures are not thrown: they become a small error_code
 * JSON string, with the status class read from the exception message by HttpExceptionHandling. The
 * async calls share one header scheme: Authorization, X-Device-Type (platform and language joined
 * by a comma), and optional X-Origin and X-Device. The only shared state is the encoding provider
 * registered in the static constructor.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;

namespace WebAPI
{
    public class HttpCommon
    {
        // GB2312 (HttpPost) comes from the code-page provider, registered once here.
        static HttpCommon() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        /// <summary>
        /// HTTP GET
        /// </summary>
        public static string HttpGet(string url, Encoding encode = null)
        {
            var result = "";
            try
            {
                // The client's Encoding decodes the downloaded text; when encode is null it is
                // UTF-8.
                var client = new WebClient { Encoding = encode ?? Encoding.UTF8 };
                result = client.DownloadString(url);
            }
            catch (Exception ex)
            {
                // On failure an error_code body is returned, as HttpPost does.
                result = "{'error_code' : 'null'}";
                // HttpExceptionHandling overwrites result only when it finds a status code of 300
                // or above, so any other failure keeps the 'null' body.
                HttpExceptionHandling(ex, ref result);
            }

            return result;
        }
        /// <summary>
        ///     异步GET方式从服务端获取数据
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="parameters">参数.</param>
        /// <param name="callBackDownStringCompleted">回调函数.</param>
        /// <param name="token">USER ToKen.</param>
        public static void HttpGetAsync(string url, string parameters,
            DownloadStringCompletedEventHandler callBackDownStringCompleted, string authorization_token, string platform,
            string lang = null,string origin = null, int device_Code = 0, Encoding encode = null)
        {
            var client = new WebClient { Encoding = encode ?? Encoding.UTF8 };

            // The token is sent as given, with no scheme prefix added here.
            client.Headers.Add(HttpRequestHeader.Authorization, authorization_token);
            // lang may be null, in which case the value is the platform followed by a bare comma;
            // for example, platform "win" gives "win,".
            client.Headers.Add("X-Device-Type", platform + "," + lang);
            if (origin != null)
                client.Headers.Add("X-Origin", origin);
            // A zero or negative device code sends no X-Device header; every async caller in
            // HttpResultHelper passes 0.
            if (device_Code > 0)
                client.Headers.Add("X-Device", device_Code.ToString());

            // The handler is attached before the download starts, so a fast completion is still
            // delivered; with no handler the reply is dropped.
            if (callBackDownStringCompleted != null)
                client.DownloadStringCompleted += callBackDownStringCompleted;
            // parameters is appended as given after '?', so it must already be query text such as
            // HttpResultHelper.BulidQuery builds; an empty string leaves a trailing '?'.
            client.DownloadStringAsync(new Uri(url + "?" + parameters));
        }

        /// <summary>
        /// Sends the same headers as HttpGetAsync and forwards the completion event to
        /// asyncCompleted.
        /// </summary>
        public static void HttpDownloadFileAsync(string url, string parameters,
           AsyncCompletedEventHandler asyncCompleted, string authorization_token, string platform,
           string lang = null, string origin = null, int device_Code = 0, Encoding encode = null)
        {
            var client = new WebClient { Encoding = encode ?? Encoding.UTF8 };

            client.Headers.Add(HttpRequestHeader.Authorization, authorization_token);
            client.Headers.Add("X-Device-Type", platform + "," + lang);
            if (origin != null)
                client.Headers.Add("X-Origin", origin);
            if (device_Code > 0)
                client.Headers.Add("X-Device", device_Code.ToString());

            if (asyncCompleted != null)
                client.DownloadStringCompleted += (s, e) => asyncCompleted(s, e);
            // This starts a string download; asyncCompleted gets its DownloadStringCompletedEventArgs.
            client.DownloadStringAsync(new Uri(url + "?" + parameters));
        }
        /// <summary>
        ///     post starts.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="postData">Post data.</param>
        /// <param name="encode">Encode.</param>
        /// <returns></returns>
        public static string HttpPost(string url, string postData = "", Encoding encode = null)
        {
            // This starting value is kept when an exception carries no mappable status;
            // ResultHandle turns 'null' into its 504 text.
            var result = "{'error_code' : 'null'}";
            try
            {
                var clientEnc = new WebClient { Encoding = encode ?? Encoding.UTF8 };
                // The body is always UTF-8 whatever encode is; encode only sets the client's
                // string encoding.
                var sendData = Encoding.UTF8.GetBytes(postData);

                clientEnc.Headers.Add("Content-Type", "application/json");
                // Carries the body's byte count in invariant digits; for postData "{}" the value
                // is "2".
                clientEnc.Headers.Add("ContentLength",
                    sendData.Length.ToString(CultureInfo.InvariantCulture)
                    );
                var recivedData = clientEnc.UploadData(url, "POST", sendData);
                // The reply bytes are decoded as GB2312, not with encode, which relies on the
                // provider registered in the static constructor.
                result = Encoding.GetEncoding("GB2312").GetString(recivedData);
            }
            catch (Exception ex)
            {
                HttpExceptionHandling(ex, ref result);
            }

            return result;
        }

        /// <summary>
        ///     异步POST方式给服务端传参并获取数据
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="postData">参数JSON字符串</param>
        /// <param name="callBackUploadDataCompleted">回调函数.</param>
        /// <param name="token">USER ToKen.</param>
        public static void HttpPostAsync(string url, string postData,
            UploadDataCompletedEventHandler callBackUploadDataCompleted, string authorization_token,string platform,
            string lang = null,string origin = null,int device_Code = 0, Encoding encode = null, HttpMethod method = HttpMethod.POST)
        {
            var client = new WebClient { Encoding = encode ?? Encoding.UTF8 };
            // A null or empty postData becomes a zero-byte body.
            var sendData = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(postData) ? "" : postData);
            client.Headers.Add("Content-Type", "application/json");
            client.Headers.Add("Authorization", authorization_token);
            client.Headers.Add("X-Device-Type", platform+","+lang);
            if(origin != null)
                client.Headers.Add("X-Origin", origin);
            if (device_Code > 0)
                client.Headers.Add("X-Device", device_Code.ToString());
            client.Headers.Add("ContentLength",
                    sendData.Length.ToString(CultureInfo.InvariantCulture)
                    );
            if (callBackUploadDataCompleted != null)
                client.UploadDataCompleted += callBackUploadDataCompleted;
            // method.ToString() yields the enum name, so HttpMethod.DELETE is sent as the verb
            // "DELETE"; the handler receives the raw reply bytes.
            client.UploadDataAsync(new Uri(url), method.ToString(), sendData);
        }

        /// <summary>
        /// Reads the first parenthesized number in the message (for example, "(404)" gives 404) and
        /// collapses it into a class: 429 is kept, 3xx becomes 300, 4xx becomes 400, and 500 and
        /// above becomes 500.
        /// </summary>
        private static void HttpExceptionHandling(Exception ex,ref string result)
        {
            var msg = ex.Message;
            var pos_Start = msg.IndexOf("(");
            var pos_End = msg.IndexOf(")");
            // Both parentheses must be found and '(' must not be the first character; otherwise
            // result is left unchanged.
            if(pos_Start > 0 && pos_End > 0)
            {
                msg = msg.Substring(pos_Start + 1, pos_End - pos_Start - 1);
                if (int.TryParse(msg, out int code))
                {
                    // 429 is tested before the 4xx range so it keeps its own code; codes below
                    // 300, or non-numeric text in the parentheses, leave result unchanged.
                    if (code == 429)
                        result = "{'error_code' : '" + 429 + "'}";
                    else if (code >= 300 && code < 400)
                        result = "{'error_code' : '" + 300 + "'}";
                    else if (code >= 400 && code < 500)
                        result = "{'error_code' : '" + 400 + "'}";
                    else if (code >= 500)
                        result = "{'error_code' : '" + 500 + "'}";
                }
            }
        }
    }
}
