using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Net.Security;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;

namespace WebAPI
{
    /// <summary>
    /// Do HTTP Request
    /// </summary>
    public class HttpTool
    {
        #region Http request
        /// <summary>
        /// A single shared HttpClient serves the uploads, so sockets are not opened anew for each
        /// call.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Set ServicePointManager
        /// </summary>
        private static void SetServicePointManager()
        {
            // These settings are process-wide and are reapplied before every request. They also
            // affect every other WebRequest in the process.
            ServicePointManager.Expect100Continue = true; // Http 100 request support
            ServicePointManager.CheckCertificateRevocationList = true; // Certificate revocation supported
            ServicePointManager.DefaultConnectionLimit = 100; // Increase the number of connected Http requests          
            // Assigning the value replaces the whole protocol set, so only TLS 1.2 is allowed
            // afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // To change the Protocol to TLS1.2
            // Any SSL policy error rejects the connection.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, error) => { return error == SslPolicyErrors.None; }; // Only certificates without policy errors are accepted
        }

        /// <summary>
        /// HTTP Post request, request params include JSON format";", register the server.
        /// </summary>
        /// <param name="url">Interface address</param>
        /// <param name="postData">The JSON parameters you want to submit should be converted to a string “” by “” double quotes</param>
        /// <param name="platform">The platform you are using, IOS, Android, Windows, Linux, Mac, Web, Webos</param>
        /// <param name="lang">Language ,Set to zh_CN or en_US</param>
        /// <param name="authorization_token">Authorization token</param>
        /// <param name="origin">The organization/access source that you are using, if not please send null</param>
        /// <param name="device_Code">Device Code</param>
        /// <returns></returns>
        public static string Post(string url, string postData, string platform, string lang = null, string authorization_token = null, string origin = null, int device_Code = 0)
        {
            SetServicePointManager();

            string result = string.Empty;
            // The loop runs once: any status that does not throw (a 2xx such as 201 or 204 too)
            // is read as the reply.
            while (true)
            {
                try
                {
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.Method = "POST";

                    request.ContentType = "application/json";
                    request.Timeout = 25000;
                    // Headers.Add runs even when the token is null; before login, token and lang
                    // may be null.
                    request.Headers.Add("Authorization", authorization_token);
                    // The header value is "platform,lang"; with a null lang it ends in a bare
                    // comma.
                    request.Headers.Add("X-Device-Type", platform + "," + lang);
                    if (origin != null)
                        request.Headers.Add("X-Origin", origin);
                    if (device_Code > 0)
                        request.Headers.Add("X-Device", device_Code.ToString());

                    using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(postData);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        result = streamReader.ReadToEnd();
                }
                catch (Exception ex)
                {
                    // HttpWebRequest throws on 4xx and 5xx, so status codes reach the caller
                    // through the exception message.
                    HttpExceptionHandling(ex, ref result);
                }
                break;
            }

            // An empty body or an unmapped failure yields the sentinel {'error_code' : 'null'}. It
            // is single-quoted, so it relies on a lenient JSON parser such as JObject.Parse.
            return string.IsNullOrEmpty(result) ? @"{'error_code' : 'null'}" : result;
        }

        /// <summary>
        /// HTTP Get request , request params include Key-Value, the body is empty.
        /// </summary>
        /// <param name="URL">Interface address</param>
        /// <param name="parameters">The Key-Value parameters you want to submit</param>
        /// <param name="platform">The platform you are using, IOS, Android, Windows, Linux, Mac, Web, Webos</param>
        /// <param name="lang">Language ,Set to zh_CN or en_US</param>
        /// <param name="authorization_token">Authorization token</param>
        /// <param name="origin">The organization/access source that you are using, if not please send null</param>
        /// <param name="device_Code">Device Code</param>
        public static string Get(string URL, string parameters, string platform, string lang = null, string authorization_token = null, string origin = null, int device_Code = 0)
        {
            SetServicePointManager();

            Stream stream = null;
            StreamReader streamReader = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            Encoding encoding = Encoding.UTF8;
            // The sentinel is preset, so an exception that HttpExceptionHandling does not map
            // still returns it.
            string result = @"{'error_code' : 'null'}";
            try
            {
                // "?" is always appended, even when parameters is empty or null.
                request = (HttpWebRequest)WebRequest.Create(URL + "?" + parameters);
                CookieContainer cookies = new CookieContainer();
                request.CookieContainer = cookies;
                request.AllowAutoRedirect = true;
                request.Method = "GET";
                request.Timeout = 25000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Authorization", authorization_token);
                request.Headers.Add("X-Device-Type", platform + "," + lang);
                if (origin != null)
                    request.Headers.Add("X-Origin", origin);
                if (device_Code > 0)
                    request.Headers.Add("X-Device", device_Code.ToString());

                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                streamReader = new StreamReader(stream, encoding);
                result = streamReader.ReadToEnd().Trim();
            }
            catch (Exception ex)
            {
                HttpExceptionHandling(ex, ref result);
            }
            finally
            {
                streamReader?.Close();
                response?.Close();
            }

            return string.IsNullOrEmpty(result) ? @"{'error_code' : 'null'}" : result;
        }

        /// <summary>
        /// HTTP Put request , request params include JSON format ";", the body is empty.
        /// </summary>
        /// <param name="url">Interface address</param>
        /// <param name="data">The JSON parameters you want to submit should be converted to a string “” by “” double quotes</param>
        /// <param name="platform">The platform you are using, IOS, Android, Windows, Linux, Mac, Web, Webos</param>
        /// <param name="lang">Language ,Set to zh_CN or en_US</param>
        /// <param name="authorization_token">Authorization token</param>
        /// <param name="origin">The organization/access source that you are using, if not please send null</param>
        /// <param name="device_Code">Device Code</param>
        public static string Put(string url, string data, string platform, string lang = null, string authorization_token = null, string origin = null, int device_Code = 0)
        {
            SetServicePointManager();

            // A null data sends an empty body.
            byte[] bs = data == null ? null : Encoding.GetEncoding("UTF-8").GetBytes(data);
            Encoding encoding = Encoding.UTF8;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Timeout = 25000;
            // Redirects are not followed, so a 3xx reaches HttpExceptionHandling as error 300.
            request.AllowAutoRedirect = false;

            request.ContentType = "application/json";
            request.Headers.Add("Authorization", authorization_token);
            request.Headers.Add("X-Device-Type", platform + "," + lang);
            if (origin != null)
                request.Headers.Add("X-Origin", origin);
            if (device_Code > 0)
                request.Headers.Add("X-Device", device_Code.ToString());

            string result = @"{'error_code' : 'null'}";
            try
            {
                if (bs != null)
                {
                    request.ContentLength = bs.Length;
                    Stream reqStream = request.GetRequestStream();
                    reqStream.Write(bs, 0, bs.Length);
                    reqStream.Close();
                }
                else
                {
                    request.ContentLength = 0;
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Stream stream = response.GetResponseStream();
                    StreamReader streamReader = new StreamReader(stream, encoding);
                    result = streamReader.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandling(ex, ref result);
            }

            return string.IsNullOrEmpty(result) ? @"{'error_code' : 'null'}" : result;
        }

        /// <summary>
        /// HTTP Delete request , request params include JSON format ";", the body is empty.
        /// </summary>
        /// <param name="url">Interface address</param>
        /// <param name="data">The JSON parameters you want to submit should be converted to a string “” by “” double quotes</param>
        /// <param name="platform">The platform you are using, IOS, Android, Windows, Linux, Mac, Web, Webos</param>
        /// <param name="lang">Language ,Set to zh_CN or en_US</param>
        /// <param name="authorization_token">Authorization token</param>
        /// <param name="origin">The organization/access source that you are using, if not please send null</param>
        /// <param name="device_Code">Device Code</param>
        public static string Delete(string url, string data, string platform, string lang = null, string authorization_token = null, string origin = null, int device_Code = 0)
        {
            SetServicePointManager();

            StreamReader streamReader = null;
            byte[] bs = data == null ? null : Encoding.GetEncoding("UTF-8").GetBytes(data);
            Encoding encoding = Encoding.UTF8;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "DELETE";
            request.Timeout = 25000;
            request.AllowAutoRedirect = false;

            request.ContentType = "application/json";
            request.Headers.Add("Authorization", authorization_token);
            request.Headers.Add("X-Device-Type", platform + "," + lang);
            if (origin != null)
                request.Headers.Add("X-Origin", origin);
            if (device_Code > 0)
                request.Headers.Add("X-Device", device_Code.ToString());

            string result = @"{'error_code' : 'null'}";
            try
            {
                if (bs != null)
                {
                    request.ContentLength = bs.Length;
                    Stream reqStream = request.GetRequestStream();
                    reqStream.Write(bs, 0, bs.Length);
                    reqStream.Close();
                }
                else
                {
                    request.ContentLength = 0;
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Stream stream = response.GetResponseStream();
                    streamReader = new StreamReader(stream, encoding);
                    result = streamReader.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandling(ex, ref result);
            }

            return string.IsNullOrEmpty(result) ? @"{'error_code' : 'null'}" : result;
        }

        /// <summary>
        /// Upload File
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="filename">file name</param>
        /// <param name="policy"></param>
        /// <param name="accessId"></param>
        /// <param name="signature"></param>
        /// <param name="callback"></param>
        /// <param name="host"></param>
        /// <param name="dir"></param>
        /// <returns>Success return upload url</returns>
        public static async Task<string> UploadFileToAliyun(string filePath, string filename, string policy, string accessId,
                                                            string signature, string callback, string host, string dir)
        {
            string result = @"{'error_code' : 'null'}";
            // The file is opened before the try, so a missing file throws to the caller instead of
            // returning an error code.
            StreamContent fileStreamContent = new StreamContent(File.OpenRead(Path.Combine(filePath, filename)));
            try
            {
                // Disposing the form disposes its parts, and so closes the file.
                using MultipartFormDataContent multipartForm = new MultipartFormDataContent(Guid.NewGuid().ToString())
                {
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(accessId)), "\"OSSAccessKeyId\"" },
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(dir + filename)), "\"Key\"" },
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(policy)), "\"Policy\"" },
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(callback)), "\"callback\"" },
                    { new ByteArrayContent(Encoding.UTF8.GetBytes("200")), "\"Success_action_status\"" },  //成功后返回状态200
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(signature)), "\"Signature\"" },
                    { fileStreamContent, "\"file\"" , "\"" + Path.GetFileName(Path.Combine(filePath, filename)) + "\"" }
                };
                // Some servers reject a quoted boundary, so the quotes are stripped after the
                // content is built.
                var boundary = multipartForm.Headers.ContentType.Parameters.First(o => o.Name == "boundary");
                boundary.Value = boundary.Value.Replace("\"", string.Empty); //Remove the double quotes around the boundary:
                // Clearing filename* leaves only the plain filename parameter in the file part.
                fileStreamContent.Headers.ContentDisposition.FileNameStar = null; //Remove the ContentDispositionHeaderValue property FilenameStar and this ensures that just filename is sent:

                using HttpResponseMessage response = await httpClient.PostAsync(host, multipartForm);
                if (!response.IsSuccessStatusCode)
                {
                    // Gateway and request timeouts both map to "504"; other failures return the
                    // status enum name, for example "BadRequest".
                    if (response.StatusCode == HttpStatusCode.GatewayTimeout || response.StatusCode == HttpStatusCode.RequestTimeout)
                    {
                        return "{ 'error_code' : '504'}";
                    }

                    var errorMessage = await response.Content.ReadAsStringAsync();
                    return "{ 'error_code' : '" + response.StatusCode.ToString() + "'}";
                }
                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                HttpExceptionHandling(ex, ref result);
            }

            // Any body without "error_code" collapses to the sentinel, so a successful callback
            // body is never returned as such.
            return result.Contains("error_code") ? result : @"{'error_code' : 'null'}"; //Success return upload url
        }

        #endregion

        #region HTTP File Operation

        public static bool FileExist(string fileUrl)
        {
            SetServicePointManager();

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(fileUrl));
                request.Method = "HEAD";
                // A HEAD request with a one-second timeout: a slow server counts as a missing
                // file.
                request.Timeout = 1000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                Debug.WriteLine($"File Exist URL :{fileUrl}");
                return false;
            }
        }

        /// <summary>
        /// The caller owns the returned stream. The response is not disposed here, so the
        /// connection stays open until the stream is closed.
        /// </summary>
        public static void Download(string url, out Stream stream)
        {
            if (!FileExist(url))
            {
                stream = null;
                return;
            }

            WebResponse response = null;
            try
            {
                var uri = new Uri(url);
                WebRequest request = WebRequest.Create(uri);
                response = request.GetResponse();
                stream = response.GetResponseStream();
            }
            catch (Exception)
            {
                stream = null;
            }
        }

        /// <summary>
        /// The whole body is copied into memory 1 KB at a time and rewound to position 0 for the
        /// reader.
        /// </summary>
        public static void Download(string url, out MemoryStream memoryStream)
        {
            if (!FileExist(url))
            {
                memoryStream = null;
                return;
            }
            WebResponse response = null;
            try
            {
                var uri = new Uri(url);
                WebRequest request = WebRequest.Create(uri);
                response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                memoryStream = new MemoryStream();
                byte[] buffer = new byte[1024];
                int length;
                while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, length);
                }
                memoryStream.Position = 0;
            }
            catch (Exception)
            {
                memoryStream = null;
            }
            finally
            {
                response?.Close();
            }
        }

        public void Download(string url, string fileName, DownloadProgressChangedEventHandler downloadProgressChanged = null,
                                               AsyncCompletedEventHandler downloadFileCompleted = null)
        {
            if (!FileExist(url))
            {
                return;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    FileInfo file = new FileInfo(fileName);
                    if (!Directory.Exists(file.DirectoryName)) Directory.CreateDirectory(file.DirectoryName);
                    // An existing file of the same name is deleted before the download.
                    foreach (var item in Directory.GetFiles(file.DirectoryName, file.Name))
                    {
                        File.Delete(item);
                    }
                    if (downloadProgressChanged != null) client.DownloadProgressChanged += downloadProgressChanged;
                    if (downloadFileCompleted != null) client.DownloadFileCompleted += downloadFileCompleted;
                    // This download is asynchronous. The WebClient is disposed when the using
                    // block ends, which may be before the download finishes.
                    client.DownloadFileAsync(new Uri(url), fileName);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
            }
        }
        #endregion

        #region Network Transmission Exception

        /// <summary>
        /// The HTTP status is taken from the first "(...)" in the exception message, e.g. "(404)
        /// Not Found" gives 404, then 400. A message without a number leaves result unchanged.
        /// </summary>
        private static void HttpExceptionHandling(Exception ex, ref string result)
        {
            string httpExceptionStr = ex.Message;
            int openIndex = httpExceptionStr.IndexOf("(");
            int closeIndex = httpExceptionStr.IndexOf(")");
            if (openIndex > 0 && closeIndex > 0)
            {
                httpExceptionStr = httpExceptionStr.Substring(openIndex + 1, (closeIndex - (openIndex + 1)));
                int httpErrorCode;
                if (int.TryParse(httpExceptionStr, out httpErrorCode))
                {
                    // 429 is checked before the 4xx range so that it is reported as its own code.
                    if (httpErrorCode == 429) //429 Too Many Requests
                    {
                        result = "{'error_code' : '" + (429).ToString() + "'}";
                    }
                    else if (httpErrorCode >= 300 && httpErrorCode < 400) //300 Redirect
                    {
                        result = "{'error_code' : '" + (300).ToString() + "'}";
                    }
                    else if (httpErrorCode >= 400 && httpErrorCode < 500) //400 The request is missing parameters
                    {
                        result = "{'error_code' : '" + (400).ToString() + "'}";
                    }
                    else if (httpErrorCode >= 500)
                    {
                        result = "{'error_code' : '" + (500).ToString() + "'}"; //500 Network transmission exception
                    }
                }
            }
        }
        #endregion

        #region Download Image from URL
        public static Bitmap DownloadImage(string url, bool isThumbnail = true)
        {
            // 去除OSS参数
            int startIndex = url.IndexOf('?');
            if (startIndex > -1)
                url = url.Substring(0, startIndex);

            // Aliyun OSS Resize url add：?x-oss-process=image/resize,w_60
            if (isThumbnail)
                url += "?x-oss-process=image/resize,w_60";

            Download(url, out Stream stream);
            if (stream != null)
            {
                // Image.FromStream needs the stream to stay open for the bitmap's lifetime, so the
                // stream is not closed here.
                return (Bitmap)Image.FromStream(stream);
            }
            return null;
        }
        #endregion
    }
}
