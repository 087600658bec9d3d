/*
 * Sends requests to the server's api/ path and normalizes the replies. Each public call prefixes
 * GlobalApi.ServerUrl plus "api/" and passes the platform, current language, user token and origin
 * from GlobalApi and MultiLanguage. It then parses the reply as JSON and runs it through
 * ResultHandle, which returns null for success and localized or server-built text otherwise;
 * callers pull out the reply's data only on success. Synchronous methods go through HttpTool.
 * Asynchronous ones go through HttpCommon and report through an Action, using "300" for an empty
 * reply and the exception message for a transport error.
 */
using Globalization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace WebAPI
{
    public class HttpResultHelper
    {
        /// <summary>
        /// 接口返回值处理，返回真正的结果，将错误码转化成文本信息
        /// </summary>
        /// <param name="jObject"></param>
        /// <returns></returns>
        public static string ResultHandle(JObject jObject)
        {
            // Every caller here relies on this contract: null means success (code 0), and anything
            // else is text for the user. A numeric code such as 0 arrives here as the string "0".
            string error_code = jObject["error_code"].ToString();
            // Both a JSON null and the literal text 'null', which HttpCommon uses as its fallback
            // body, map to the 504 text.
            if (string.IsNullOrEmpty(error_code) || error_code == "null")
                //{"error_code":"null","data":null,"message":"result_null"}
                return MultiLanguage.ToMultiLanguage(504);
            if (int.TryParse(error_code, out int errcode))
            {
                // Code 1002 also notifies the registered expiration callback with the same
                // localized text; without a callback it falls through to the plain nonzero branch
                // below.
                if (errcode == 1002 && WebAPI.ApiCallback.InterfaceExpirationCallback != null)
                {
                    var val = MultiLanguage.ToMultiLanguage(errcode);

                    WebAPI.ApiCallback.InterfaceExpirationCallback(val);
                    return val;
                }

                // A code of zero skips this branch and returns null below, signalling success.
                if (errcode != 0)
                {
                    return MultiLanguage.ToMultiLanguage(errcode);
                }
            }
            else
            {
                // For a non-numeric code, the message is built from data, which is read as an
                // object whose properties each hold an array of values.
                if (error_code != "0")
                {
                    //返回信息
                    var strValue = new StringBuilder();
                    if (jObject["data"] != null)
                    {
                        // For data {"email":["bad"],"name":["short"]} the text is "badshort": the
                        // values are concatenated with no separator.
                        foreach (var item in jObject["data"])
                        {
                            var children = (JProperty)item;
                            foreach (JValue child in children.Value.Children())
                            {
                                strValue.Append(child.Value);
                            }
                        }
                    }

                    // Falls back to message when data gave nothing, and to the code itself when
                    // there is no message either.
                    if (string.IsNullOrEmpty(strValue.ToString())) strValue.Append(jObject["message"]?.ToString() ?? error_code);
                    return strValue.ToString();
                }
            }

            // Reached for a code of 0, meaning success.
            return null;
        }

        /// <summary>
        /// Copies the filters and always appends an _order_by pair, so where is never empty. For
        /// example, ["page=1","size=20"] with no order gives
        /// "page=1&amp;size=20&amp;_order_by=created_at:desc@id:desc". A null list counts as empty,
        /// and each filter must already be key=value text.
        /// </summary>
        public static void BulidQuery(out string where, List<string> qWhere, string qOrderBy = null)
        {
            where = string.Empty;
            qWhere = qWhere ?? new List<string>();
            List<string> queryList = new List<string>();
            foreach (var item in qWhere)
                queryList.Add(item);

            // A given qOrderBy is used as is after "_order_by=", in the same field:direction form,
            // joined by @, as the default.
            if (string.IsNullOrEmpty(qOrderBy))
                // _order_by=METHOD:id
                queryList.Add("_order_by=created_at:desc@id:desc");
            else
                queryList.Add("_order_by=" + qOrderBy);

            if (queryList.Count > 0)
                where = string.Join("&", queryList.ToArray());
        }

        /// <summary>
        /// Uploads through HttpTool and returns the reply's data text on success; on any error code
        /// it returns null and the error text is dropped.
        /// </summary>
        public static async Task<string> UploadFileToAliyun(string filePath, string filename,
            string policy, string accessId, string signature, string callback, string host,string dir)
        {
            string result = await HttpTool.UploadFileToAliyun(filePath, filename, policy, accessId, signature, callback, host, dir);
            var postResult = JObject.Parse(result);
            var res = ResultHandle(postResult);
            if (string.IsNullOrEmpty(res) && postResult["data"] != null)
            {
                return postResult["data"].ToString();
            }

            return null;
        }

        /// <summary>
        /// url is a relative path placed after ServerUrl + "api/"; the reply must be JSON or
        /// JObject.Parse throws. Returns ResultHandle's null or text.
        /// </summary>
        public static string Post(string url, string data)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Post(url, data, GlobalApi.Platform, MultiLanguage.GetStrLanguage(),GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            return ResultHandle(obj);
        }

        /// <summary>
        /// Sends the same request; content gets the data text only when ResultHandle reports
        /// success and data exists, otherwise null.
        /// </summary>
        public static string Post(string url, string data, out string content)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Post(url, data, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            var res = ResultHandle(obj);
            if (string.IsNullOrEmpty(res) && obj["data"] != null)
                content = obj["data"].ToString();
            else
                content = null;
            return res;
        }

        /// <summary>
        /// Async POST where action receives (code or text, data). An empty reply gives ("300",
        /// null); a transport error gives (exception message, null).
        /// </summary>
        public static void Post(string url, string data, Action<string,string> action)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpPostAsync(url, data,
                (s, e) =>
                {
                    // No error and no bytes counts as an empty reply and is reported with the same
                    // 300 class that HttpExceptionHandling uses.
                    if (e.Error == null && e.Result == null)
                    {
                        action?.Invoke("300", null);
                    }
                    else
                    {
                        if (e.Error == null)
                        {
                            // The async replies are decoded as UTF-8, as the synchronous calls are.
                            var obj = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                            var val = HttpResultHelper.ResultHandle(obj);
                            // When the handled text is exactly "6002", the second argument is the
                            // reply's message, or empty when it is absent, instead of data.
                            if (val == "6002")
                            {
                                //邮箱验证异常
                                var msg = string.Empty;
                                if (obj.Property("message") != null)
                                    msg = obj["message"].ToString();

                                action?.Invoke(val, msg);
                            }
                            else
                            {
                                // data is passed even when val holds error text, so val must be
                                // checked for null before data is used.
                                action?.Invoke(val, obj["data"] == null ? null : obj["data"].ToString());
                            }
                        }
                        else
                        {
                            action?.Invoke(e.Error.Message, null);
                        }
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin,0, null, HttpMethod.POST);
        }

        /// <summary>
        /// Single-argument variant: action gets null on success, otherwise the error text, "300" or
        /// the exception message; data is not passed.
        /// </summary>
        public static void Post(string url, string data, Action<string> action)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpPostAsync(url, data,
                (s, e) =>
                {
                    if (e.Error == null && e.Result == null)
                    {
                        action?.Invoke("300");
                    }
                    else if (e.Error == null)
                    {
                        var obj = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                        var val = HttpResultHelper.ResultHandle(obj);
                        action?.Invoke(val);
                    }
                    else
                    {
                        action?.Invoke(e.Error.Message);
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin, 0, null, HttpMethod.POST);
        }

        /// <summary>
        /// Unlike Post and Put, this returns HttpTool's reply without ResultHandle, so callers get
        /// the JSON text rather than null-or-text.
        /// </summary>
        public static string Delete(string url, string data)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            return HttpTool.Delete(url, data, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
        }

        /// <summary>
        /// Sent through HttpPostAsync with the DELETE verb, so data travels as a JSON body;
        /// outcomes are reported as in the single-argument async Post.
        /// </summary>
        public static void Delete(string url, string data, Action<string> action)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpPostAsync(url, data,
                (s, e) =>
                {
                    if (e.Error == null && e.Result == null)
                    {
                        action?.Invoke("300");
                    }
                    else
                    {
                        if (e.Error == null)
                        {
                            var obj = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                            var val= HttpResultHelper.ResultHandle(obj);
                            action?.Invoke(val);
                        }
                        else
                        {
                            action?.Invoke(e.Error.Message);
                        }
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin, 0, null, HttpMethod.DELETE);
        }

        /// <summary>
        /// Synchronous PUT that returns ResultHandle's null on success or the error text; the
        /// reply's data is not returned.
        /// </summary>
        public static string Put(string url, string parameters)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Put(url, parameters, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            result = HttpResultHelper.ResultHandle(obj);
            return result;
        }
        /// <summary>
        /// Async PUT through HttpPostAsync with the PUT verb; the callback values match the
        /// single-argument async Post.
        /// </summary>
        public static void Put(string url, string data, Action<string> action)
        {
            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpPostAsync(url, data,
                (s, e) =>
                {
                    if (e.Error == null && e.Result == null)
                    {
                        action?.Invoke("300");
                    }
                    else
                    {
                        if (e.Error == null)
                        {
                            var obj = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                            var val = HttpResultHelper.ResultHandle(obj);
                            action?.Invoke(val);
                        }
                        else
                        {
                            action?.Invoke(e.Error.Message);
                        }
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin, 0, null, HttpMethod.PUT);
        }

        /// <summary>
        ///     执行http Get命令
        /// </summary>
        /// <param name="url">url 地址</param>
        /// <param name="data">url 上传参数body</param>
        /// <returns></returns>
        public static string Get(string url, string data)
        {
            // data goes to HttpTool.Get unchanged, so it must already be query text, unlike the
            // overloads below that build it with BulidQuery.
            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Get(url, data, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            return ResultHandle(obj);
        }

        /// <summary>
        ///     执行http Get命令
        /// </summary>
        /// <param name="url">url 地址</param>
        /// <param name="qWhere">url 上传参数body</param>
        /// <param name="qOrderby">url 上传参数body排序</param>
        /// <param name="data">返回结果</param>
        /// <returns></returns>
        public static string Get(string url, List<string> qWhere, string qOrderby, out string data)
        {
            // data starts as an empty string, so on an error code it stays empty rather than null.
            data = string.Empty;
            BulidQuery(out string sendData, qWhere, qOrderby);

            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Get(url, sendData, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            result = ResultHandle(obj);
            if (string.IsNullOrEmpty(result))
            {
                // Paged replies carry data.count and data.data. With
                // {"data":{"count":3,"data":[...]}} the inner list text is returned, and with
                // count 0 data becomes null. Other replies return the whole data text.
                if (obj.Property("data") != null
                    && obj.SelectToken("data.['count']") != null)
                {
                    var count = string.IsNullOrEmpty(result) ? Convert.ToInt32(obj["data"]["count"]) : 0;
                    data = count > 0 ? obj["data"]["data"].ToString() : null;
                }
                else
                {
                    if (obj.Property("data") != null)
                        data = obj["data"].ToString();
                }
            }

            return result;
        }

        /// <summary>
        ///     执行http Get命令
        /// </summary>
        /// <param name="url">url 地址</param>
        /// <param name="qWhere">url 上传参数body</param>
        /// <param name="data">返回结果</param>
        /// <returns></returns>
        public static string Get(string url, List<string> qWhere, out string data)
        {
            // Same as the overload above, but with the default created_at then id descending
            // order.
            data = string.Empty;
            BulidQuery(out string sendData, qWhere);

            url = GlobalApi.ServerUrl + "api/" + url;
            var result = HttpTool.Get(url, sendData, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.UserToken, GlobalApi.Origin);
            var obj = JObject.Parse(result);
            result = ResultHandle(obj);
            if (string.IsNullOrEmpty(result))
            {
                if (obj.Property("data") != null 
                    && obj.SelectToken("data.['count']") != null)
                {
                    var count = string.IsNullOrEmpty(result) ? Convert.ToInt32(obj["data"]["count"]) : 0;
                    data = count > 0 ? obj["data"]["data"].ToString() : null;
                }
                else
                {
                    if (obj.Property("data") != null)
                    data = obj["data"].ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Async GET with a built query: action gets (null, data text) on success, ("300", null) on
        /// an empty reply, or (error text, null).
        /// </summary>
        public static void Get(string url, List<string> qWhere, Action<string,string> action, string qOrderBy =null)
        {
            BulidQuery(out string sendData, qWhere, qOrderBy);

            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpGetAsync(url, sendData,
                (s, e) =>
                {
                    // HttpGetAsync yields a string, so both an empty string and null count as an
                    // empty reply.
                    if (e.Error == null && string.IsNullOrEmpty(e.Result))
                    {
                        action?.Invoke("300", null);
                    }
                    else
                    {
                        if (e.Error == null)
                        {
                            var obj = JObject.Parse(e.Result);
                            var result = HttpResultHelper.ResultHandle(obj);
                            var val = string.IsNullOrEmpty(result) ? obj["data"]?.ToString() : null;
                            action?.Invoke(result, val);
                        }
                        else
                        {
                            action?.Invoke(e.Error.Message, null);
                        }
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin, 0,null);
        }

        /// <summary>
        /// Like the overload above, but it also reports a row count: data.count for paged replies,
        /// or the element count when data is a bare array.
        /// </summary>
        public static void Get(string url, List<string> qWhere, Action<string, int, string> action, string qOrderBy = null, bool isShowLoadingForm = true)
        {
            BulidQuery(out string sendData, qWhere, qOrderBy);

            url = GlobalApi.ServerUrl + "api/" + url;
            HttpCommon.HttpGetAsync(url, sendData,
                (s, e) =>
                {
                    if (e.Error == null && string.IsNullOrEmpty(e.Result))
                    {
                        action?.Invoke("300",0, null);
                    }
                    else
                    {
                        if (e.Error == null)
                        {
                            var obj = JObject.Parse(e.Result);
                            var result = HttpResultHelper.ResultHandle(obj);
                            string resultstr = null;
                            var count = 0;
                            if (string.IsNullOrEmpty(result))
                            {
                                if (obj.Property("data") != null
                                    && obj.SelectToken("data.['count']") != null)
                                {
                                    count = string.IsNullOrEmpty(result) ? Convert.ToInt32(obj["data"]["count"]) : 0;
                                    resultstr = count > 0 ? obj["data"]["data"].ToString() : null;
                                }
                                else
                                {
                                    // Without count, data must be a JSON array; for example, two
                                    // elements give count 2 and that array's text.
                                    if (obj.Property("data") != null)
                                    {
                                        var array = (JArray)obj["data"];
                                        count = array.Count;
                                        resultstr = array.ToString();
                                    }
                                }


                            }
                            // On an error code, count is 0 and resultstr is null, with result
                            // holding the text.
                            action?.Invoke(result,count, resultstr);
                        }
                        else
                        {
                            action?.Invoke(e.Error.Message,0, null);
                        }
                    }
                }, GlobalApi.UserToken, GlobalApi.Platform, MultiLanguage.GetStrLanguage(), GlobalApi.Origin, 0, null);
        }
    }
}
