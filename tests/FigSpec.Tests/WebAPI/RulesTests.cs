/*
 * Checks, by assertion, how shared HTTP helpers behave. It covers how
 * HttpResultHelper.ResultHandle turns a reply's error_code into returned text, how HttpTool and
 * HttpCommon fold HTTP statuses into a few error_code values, what SystemApi.GetCheckUpdate does
 * when data is null, and how BulidQuery builds a query string. The network tests run against a
 * local HttpListener from Serve, whose reply is driven by the request path. Sharing the "WebAPI"
 * collection makes xUnit run these tests one at a time with the other tests that use the static
 * callback and environment variable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Globalization;
using Newtonsoft.Json.Linq;
using WebAPI;
using WebAPI.Tables;
using Xunit;

namespace FigSpec.Tests.WebAPI
{
    /// <summary>The rules the WebAPI jobs rest on: reply handling, HTTP error buckets, queries.</summary>
    [Collection("WebAPI")]
    public class RulesTests
    {
        [Fact]
        public void ResultHandle_turns_each_kind_of_error_code_into_its_text()
        {
            // The static expiry callback is cleared first so a handler left by another test cannot
            // fire here.
            ApiCallback.InterfaceExpirationCallback = null;
            // Code 0 counts as success, so null comes back even though data holds a value.
            Assert.Null(HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 0, data: {a: 1}}")));
            // A numeric code with no text of its own comes back as its digits.
            Assert.Equal("7001", HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 7001}")));
            Assert.Equal(MultiLanguage.ToMultiLanguage(504), HttpResultHelper.ResultHandle(JObject.Parse("{'error_code' : 'null'}")));
            // For validation with data, each field's messages are joined with no separator in
            // order: x gives "a" and "b.", y gives "c.", so "ab.c."; message is then ignored.
            Assert.Equal("ab.c.", HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 'validation', message: 'm', data: {x: ['a', 'b.'], y: ['c.']}}")));
            // With no data to draw on, the message field is returned instead.
            Assert.Equal("m", HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 'validation', message: 'm'}")));

            string expired = MultiLanguage.ToMultiLanguage(1002), told = null;
            // With no callback set, code 1002 still yields its text and nothing is called.
            Assert.Equal(expired, HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 1002}")));
            ApiCallback.InterfaceExpirationCallback = text => told = text;
            try
            {
                // Once a callback is set, the same text is returned and also handed to the
                // callback.
                Assert.Equal(expired, HttpResultHelper.ResultHandle(JObject.Parse("{error_code: 1002}")));
                Assert.Equal(expired, told);
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave the callback set for
                // later tests.
                ApiCallback.InterfaceExpirationCallback = null;
            }
        }

        /// <summary>
        /// Starts a server on this machine that answers a numeric path with that status and no
        /// body, and any other path with a success whose data is JSON null; returns its url.
        /// </summary>
        private static string Serve(out HttpListener listener)
        {
            // Port 0 makes the OS pick a free loopback port; the socket is stopped at once so
            // HttpListener can bind that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            // The lambda uses the local copy because C# does not allow an out parameter to be
            // captured in a lambda.
            var server = listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                // Stop makes IsListening false; a pending GetContext then throws, the catch
                // swallows it and the loop ends.
                while (server.IsListening)
                {
                    try
                    {
                        var context = server.GetContext();
                        // "/404" trims to "404" and is answered with status 404 and an empty body;
                        // "/" or any non-numeric path gets a 200 with the JSON body.
                        if (int.TryParse(context.Request.Url.AbsolutePath.Trim('/'), out int status))
                            context.Response.StatusCode = status;
                        else
                            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"error_code\": 0, \"data\": null}"));
                        context.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        [Fact]
        public void Http_errors_are_bucketed_into_300_400_429_and_500()
        {
            string url = Serve(out var listener);
            try
            {
                // Casting the token to string lets numeric and string codes be compared the same
                // way.
                string Code(string reply) => (string)JObject.Parse(reply)["error_code"];
                // Each status maps to its bucket: 302 gives "300", 404 gives "400", 429 stays
                // "429" and 503 gives "500", across all four HttpTool verbs.
                Assert.Equal("300", Code(HttpTool.Get(url + "302", "", "6")));
                Assert.Equal("400", Code(HttpTool.Put(url + "404", "{}", "6")));
                Assert.Equal("429", Code(HttpTool.Post(url + "429", "{}", "6")));
                Assert.Equal("500", Code(HttpTool.Delete(url + "503", "{}", "6")));
                Assert.Equal("300", Code(HttpCommon.HttpPost(url + "307", "{}")));
                Assert.Equal("500", Code(HttpCommon.HttpPost(url + "500", "{}")));

                // A success other than 200 is read once, and a null body is sent as an empty one;
                // with no reply body the sentinel comes back.
                var created = Task.Run(() => HttpTool.Post(url + "201", "{}", "6"));
                // The five-second limit makes a request sent in a loop fail the test instead of
                // hanging it.
                Assert.True(created.Wait(5000), "the POST was sent again and again");
                Assert.Equal("null", Code(created.Result));
                // Delete and Put with a null body must not throw on a 204.
                Assert.Equal("null", Code(HttpTool.Delete(url + "204", null, "6")));
                Assert.Equal("null", Code(HttpTool.Put(url + "204", null, "6")));
            }
            finally
            {
                // Stopping the listener ends the serving thread's loop.
                listener.Stop();
            }
        }

        [Fact]
        public void CheckUpdate_with_null_data_keeps_the_empty_version()
        {
            // The old value of FIGSPEC_API_URL is kept so the finally block can restore it for
            // other tests.
            string url = Serve(out var listener);
            string server = Environment.GetEnvironmentVariable("FIGSPEC_API_URL");
            Environment.SetEnvironmentVariable("FIGSPEC_API_URL", url);
            try
            {
                // The local server answers with null data, yet the call reports no error and still
                // hands back a Versions object.
                Assert.Null(SystemApi.GetCheckUpdate(6, 1, out Versions version));
                Assert.NotNull(version);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FIGSPEC_API_URL", server);
                listener.Stop();
            }
        }

        [Fact]
        public void BulidQuery_joins_the_filters_and_always_orders()
        {
            // With null filters only the default ordering is written.
            HttpResultHelper.BulidQuery(out string where, null);
            Assert.Equal("_order_by=created_at:desc@id:desc", where);
            var filters = new List<string> { "a=1", "b=2" };
            // Filters are joined with & and the order clause comes last.
            HttpResultHelper.BulidQuery(out where, filters, "id:asc");
            Assert.Equal("a=1&b=2&_order_by=id:asc", where);
            // The caller's list still has two items, so the order clause is not added to it.
            Assert.Equal(2, filters.Count);
        }
    }
}
