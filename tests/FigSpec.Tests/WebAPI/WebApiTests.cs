/*
 * Runs every WebAPI job end to end against the server whose base address is in FIGSPEC_API_URL.
 * Verification codes are read from files named after the recipient in the FIGSPEC_OUTBOX folder,
 * and records the client only reads are seeded through an admin route. Each test builds its own
 * account with a random phone or mail, so tests do not depend on each other's data. After a login,
 * the profile and device calls take no account argument; NewAccount must therefore run before
 * them. Callback-style helpers are bridged with TaskCompletionSource and awaited through Wait.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebAPI;
using WebAPI.Enums;
using WebAPI.Tables;
using Xunit;

namespace FigSpec.Tests.WebAPI
{
    /// <summary>
    /// The WebAPI jobs against the server's stand-in (stubs/run.sh starts it). GlobalApi and
    /// ApiCallback are static, so every WebAPI test runs in this one collection.
    /// </summary>
    [Collection("WebAPI")]
    public class WebApiTests
    {
        /// <summary>
        /// The base address must end in "/", because routes such as "api/admin/" are appended to it
        /// directly.
        /// </summary>
        private static readonly string Api = Environment.GetEnvironmentVariable("FIGSPEC_API_URL");
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// xUnit builds a new instance per test, so platform "6" and a null expiry callback are set
        /// again before each test.
        /// </summary>
        public WebApiTests()
        {
            GlobalApi.Platform = "6";
            ApiCallback.InterfaceExpirationCallback = null;
        }

        /// <summary>
        /// The whole file text is the code, read as if it had arrived by SMS or mail.
        /// </summary>
        private static string Code(string recipient) =>
            File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("FIGSPEC_OUTBOX"), recipient));

        /// <summary>
        /// "13" plus a number in [100000000, 999999999) always gives an 11-digit phone, because the
        /// upper bound is exclusive.
        /// </summary>
        private static string NewPhone() => "13" + Random.Shared.NextInt64(100000000, 999999999);

        private static string NewMail() => Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

        /// <summary>Registers account with the code from the outbox and logs in.</summary>
        private static User NewAccount(string account, string password = "secret1")
        {
            // A "@" picks the mail route and anything else the SMS route; null from either means
            // the code was sent.
            Assert.Null(account.Contains('@') ? UserApi.GetMailVerificationCodeForRegister(account, "FigSpec")
                                               : UserApi.GetSmsVerificationCodeForRegister(account));
            // Registration uses the code just read from the outbox, and the login that follows
            // uses the same password.
            Assert.Null(UserApi.PostRegister(account, Code(account), password, "Tester", "http://head/1.png"));
            Assert.Null(UserApi.PostLogin(account, password, out User user));
            return user;
        }

        /// <summary>Adds a record the part only reads (a version or a device) through the stand-in's admin path.</summary>
        private static JObject Admin(string kind, JObject record)
        {
            // The call blocks on .Result and returns only the reply's data object.
            var reply = Http.PostAsync(Api + "api/admin/" + kind, new StringContent(record.ToString())).Result;
            return (JObject)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["data"];
        }

        /// <summary>Writes a PNG of the given width, uploads it with a fresh signature and returns its url.</summary>
        private static string UploadPng(int width, out string localPath)
        {
            // A fresh temp folder per call lets the file always be named shot.png without
            // clashing.
            string folder = Directory.CreateTempSubdirectory().FullName, name = "shot.png";
            localPath = Path.Combine(folder, name);
            // The height is fixed at 40 and only the width varies, so tests can tell a resized
            // download from the original by width.
            using (var bitmap = new Bitmap(width, 40)) bitmap.Save(localPath, ImageFormat.Png);
            // A new signature is fetched for each upload; its JSON fields are passed one by one to
            // FileUploadToAliCloud.
            Assert.Null(FileUploadApi.GetAlibabaCloudInfo(out string data));
            var oss = JsonConvert.DeserializeObject<OssSignatureData>(data);
            string uploaded = FileUploadApi.FileUploadToAliCloud(folder, name, oss.Policy, oss.accessId, oss.Signature, oss.callback, oss.Host, oss.Dir).Result;
            Assert.NotNull(uploaded);
            return (string)JObject.Parse(uploaded)["url"];
        }

        private static T Wait<T>(TaskCompletionSource<T> done)
        {
            // Waiting up to 20 seconds turns a callback that never arrives into a failed assertion
            // instead of a hung run.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "the callback never came");
            return done.Task.Result;
        }

        [Fact]
        public void Register_by_phone_and_mail_then_login()
        {
            string phone = NewPhone(), mail = NewMail();
            User byPhone = NewAccount(phone);
            Assert.Equal(phone, byPhone.phone);
            Assert.False(string.IsNullOrEmpty(byPhone.token));
            Assert.Equal(mail, NewAccount(mail).email);

            // A wrong password gives "1001"; the out user is still returned, but with no token.
            Assert.Equal("1001", UserApi.PostLogin(phone, "wrong", out User none));
            Assert.Null(none.token);
            // Asking to register a phone that already has an account gives "1003".
            Assert.Equal("1003", UserApi.GetSmsVerificationCodeForRegister(phone));
            Assert.Equal("6001", UserApi.PostRegister(NewPhone(), "000000", "pw", "x", ""));
        }

        [Fact]
        public void Reset_password_by_phone_and_by_email()
        {
            string phone = NewPhone(), mail = NewMail();
            NewAccount(phone);
            Assert.Null(UserApi.GetSmsVerificationCodeForResetPassword(phone));
            // A mismatched confirmation returns the server's message text rather than a numeric
            // code.
            Assert.Equal("The password confirmation does not match.", UserApi.PutResetPasswordByPhone(phone, Code(phone), "new1", "new2"));
            // Another code is requested through the modify-password route, and the reset that
            // follows reads the outbox again.
            Assert.Null(UserApi.GetVerificationCodeForModifyPassword(phone));
            Assert.Null(UserApi.PutResetPasswordByPhone(phone, Code(phone), "new1", "new1"));
            Assert.Null(UserApi.PostLogin(phone, "new1", out _));

            NewAccount(mail);
            Assert.Null(UserApi.GetMailVerificationCodeForResetPassword(mail, "FigSpec"));
            Assert.Equal("6002", UserApi.PutResetPasswordByEmail(mail, "000000", "new3", "new3"));
            Assert.Null(UserApi.PutResetPasswordByEmail(mail, Code(mail), "new3", "new3"));
            // After the reset the old password is refused with "1001".
            Assert.Equal("1001", UserApi.PostLogin(mail, "secret1", out _));
            Assert.Null(UserApi.PostLogin(mail, "new3", out _));
        }

        [Fact]
        public void Profile_get_and_update()
        {
            string phone = NewPhone();
            NewAccount(phone);
            // PutProfile takes no account, so it acts on the account logged in by NewAccount.
            Assert.Null(UserApi.PutProfile("http://head/2.png", "Renamed", "inv-1"));
            Assert.Null(UserApi.GetProfile(out User user));
            // The profile update leaves the phone unchanged.
            Assert.Equal(("Renamed", "http://head/2.png", "inv-1", phone), (user.name, user.head_url, user.invitation_uid, user.phone));
        }

        [Fact]
        public void Change_email_and_bind_phone()
        {
            NewAccount(NewMail());
            string mail = NewMail(), phone = NewPhone();
            Assert.Null(UserApi.GetMailVerificationCodeForResetEmail(mail, "FigSpec"));
            // The new mail is confirmed with the code sent to that new address.
            Assert.Null(UserApi.PutProfileEmail(mail, Code(mail)));
            Assert.Null(UserApi.GetSmsVerificationCodeForBindPhone(phone));
            Assert.Equal("6001", UserApi.PutBindPhone(phone, "000000"));
            Assert.Null(UserApi.PutBindPhone(phone, Code(phone)));
            Assert.Null(UserApi.GetProfile(out User user));
            Assert.Equal((mail, phone), (user.email, user.phone));
            // The bound phone then works as a login name with the account's original password.
            Assert.Null(UserApi.PostLogin(phone, "secret1", out _));
        }

        [Fact]
        public void Check_update_and_compare_the_file_md5_with_the_server_etag()
        {
            NewAccount(NewPhone());
            string url = UploadPng(30, out string local);
            int platform = Random.Shared.Next(1000, 100000);
            Admin("versions", new JObject { { "platform", platform }, { "build", 5 }, { "version", "1.0.5" }, { "download_url", url } });

            // Build 4 is older than the seeded build 5, so the seeded version comes back; asking
            // with build 5 finds nothing newer.
            Assert.Null(SystemApi.GetCheckUpdate(platform, 4, out Versions update));
            Assert.Equal(("1.0.5", 5, url), (update.version, update.build, update.download_url));
            Assert.Null(SystemApi.GetCheckUpdate(platform, 5, out Versions none));
            // With no update, a Versions object is still returned, with a null version.
            Assert.Null(none.version);

            Assert.Null(SystemApi.GetFileMD5(local, out string md5));
            Assert.Null(SystemApi.GetCheckUpdateFileMD5(update.download_url, out string etag));
            // The local file's MD5 must equal the ETag the server gives for the uploaded copy.
            Assert.Equal(md5, etag);
            // A missing local file returns the text that ToMultiLanguage gives for that key, not a
            // code.
            Assert.Equal("文件不存在".ToMultiLanguage(), SystemApi.GetFileMD5(local + ".missing", out _));
        }

        [Fact]
        public void Three_feedback_submissions_are_stored_and_read_back_paged()
        {
            // A unique version tags these rows so the query below finds only them.
            string version = Guid.NewGuid().ToString("N");
            var info = new ContactUs { FeedbackType = FeedbackTypeEnum.错误提交, UserName = "Tester", ErrorDescription = "crash" };
            // The three submission kinds store statuses "1", "2" and "3", which the status:asc
            // order reads back in that order.
            Assert.Null(ContactUsApi.ErrorSubmission(version, "6", "1", info));
            Assert.Null(ContactUsApi.RequirementSubmission(version, "6", "2", info));
            Assert.Null(ContactUsApi.BusinessConnection(version, "6", "3", info));
            // A null version is refused with the server's validation message.
            Assert.Equal("The version field is required.", ContactUsApi.ErrorSubmission(null, "6", "1", info));

            Assert.Null(HttpResultHelper.Get("feedback", new List<string> { "version=" + version }, "status:asc", out string data));
            var rows = JArray.Parse(data);
            Assert.Equal(new[] { "1", "2", "3" }, new[] { (string)rows[0]["status"], (string)rows[1]["status"], (string)rows[2]["status"] });
            // Rows 0 and 1 hold info as a JSON string that has to be parsed again; row 2 holds it
            // as an object.
            Assert.Equal("crash", (string)JObject.Parse((string)rows[0]["info"])["ErrorDescription"]);
            Assert.Null(JObject.Parse((string)rows[1]["info"])["UserContactInfo"]);
            Assert.Equal("crash", (string)rows[2]["info"]["ErrorDescription"]);

            // When no rows match, both the error and the data come back null.
            Assert.Null(HttpResultHelper.Get("feedback", new List<string> { "version=none" }, out string empty));
            Assert.Null(empty);
        }

        [Fact]
        public void Device_search_and_settings_store_and_get()
        {
            NewAccount(NewPhone());
            string sn = "SN" + Guid.NewGuid().ToString("N");
            // Chip and internal numbers are derived from the serial so each can be looked up
            // separately.
            Admin("devices", new JObject { { "chip_sn", "C" + sn }, { "internal_number", "I" + sn }, { "serial_number", sn }, { "device_code", 7 } });

            // The lookup uses the serial number alone; an unknown first argument finds no device
            // and still reports no error.
            Assert.Null(DeviceApi.GetWebDeviceInfo(null, null, sn, out WebDeviceInfo device));
            Assert.Equal(("C" + sn, 7), (device.chip_sn, device.device_code));
            Assert.Null(DeviceApi.GetWebDeviceInfo("nope", null, null, out WebDeviceInfo none));
            Assert.Null(none);

            var setting = new DeviceSettingWaveLengthInfo { Bands = 224, A = 1.5f, FitItems = new List<FitItem> { new FitItem { WaveLength = 400, Pixel = 3 } } };
            // Settings are stored against the device uid and read back below by the internal
            // number.
            Assert.Null(DeviceApi.PostDeviceSetting(device.uid, setting));
            Assert.Null(DeviceApi.GetDeviceSetting(null, "I" + sn, null, EnumDeviceSettingType.WaveLengthInfo, out DeviceSetting read));
            // The enum type selects the subclass, so the read comes back as
            // DeviceSettingWaveLengthInfo.
            var wave = Assert.IsType<DeviceSettingWaveLengthInfo>(read);
            Assert.Equal((224, 1.5f, 400f), (wave.Bands, wave.A, wave.FitItems[0].WaveLength));
            // A type never stored gives no error and a null setting; an unknown device gives
            // "1004".
            Assert.Null(DeviceApi.GetDeviceSetting(null, null, sn, EnumDeviceSettingType.CaliberInfo, out DeviceSetting unset));
            Assert.Null(unset);
            Assert.Equal("1004", DeviceApi.GetDeviceSetting("nope", null, null, EnumDeviceSettingType.CaliberInfo, out _));
        }

        [Fact]
        public void Upload_then_file_exists_download_and_download_image()
        {
            NewAccount(NewPhone());
            string url = UploadPng(120, out string local);

            Assert.True(HttpTool.FileExist(url));
            Assert.False(HttpTool.FileExist(url + ".missing"));
            // The MemoryStream overload returns the exact uploaded bytes; for a missing url the
            // stream is null.
            HttpTool.Download(url, out MemoryStream memory);
            Assert.Equal(File.ReadAllBytes(local), memory.ToArray());
            HttpTool.Download(url + ".missing", out Stream missing);
            Assert.Null(missing);

            // By default the 120-pixel-wide image comes back 60 wide; passing false returns it at
            // full width.
            using (Bitmap thumbnail = HttpTool.DownloadImage(url)) Assert.Equal(60, thumbnail.Width);
            using (Bitmap full = HttpTool.DownloadImage(url, false)) Assert.Equal(120, full.Width);

            Assert.Null(FileUploadApi.GetAlibabaCloudInfo(out string data));
            var oss = JsonConvert.DeserializeObject<OssSignatureData>(data);
            // A wrong signature makes the upload task return null.
            Assert.Null(FileUploadApi.FileUploadToAliCloud(Path.GetDirectoryName(local), "shot.png", oss.Policy, oss.accessId, "wrong", oss.callback, oss.Host, oss.Dir).Result);

            // A download to a file replaces only that file in its folder.
            string copy = Path.Combine(Path.GetDirectoryName(local), "copy.png");
            File.WriteAllText(copy, "old");
            var saved = new TaskCompletionSource<Exception>();
            // The instance download reports through a completion callback whose Error is null on
            // success.
            new HttpTool().Download(url, copy, null, (s, e) => saved.SetResult(e.Error));
            Assert.Null(Wait(saved));
            // The "old" text is gone, and the file now holds the uploaded bytes.
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(copy));
        }

        [Fact]
        public void Async_helpers_and_HttpCommon_calls()
        {
            string phone = NewPhone();
            NewAccount(phone);
            var login = new JObject { { "account", phone }, { "password", "secret1" } }.ToString();

            var posted = new TaskCompletionSource<(string, string)>();
            // The two-argument callback gets a null error and the reply's data as JSON text.
            HttpResultHelper.Post("login", login, (error, data) => posted.SetResult((error, data)));
            var (postError, postData) = Wait(posted);
            Assert.Null(postError);
            Assert.Equal(phone, (string)JObject.Parse(postData)["phone"]);

            string mail = NewMail();
            UserApi.GetMailVerificationCodeForRegister(mail, "FigSpec");
            var wrongCode = new TaskCompletionSource<(string, string)>();
            HttpResultHelper.Post("register", new JObject { { "account", mail }, { "verify_code", "x" }, { "password", "p" } }.ToString(),
                (error, message) => wrongCode.SetResult((error, message)));
            // On failure the second argument carries the server's message instead of data.
            Assert.Equal(("6002", "The verification code is wrong or has expired."), Wait(wrongCode));

            var put = new TaskCompletionSource<string>();
            HttpResultHelper.Put("profile", "{\"name\":\"Async\"}", error => put.SetResult(error));
            Assert.Null(Wait(put));
            var got = new TaskCompletionSource<(string, string)>();
            HttpResultHelper.Get("profile", null, (error, data) => got.SetResult((error, data)));
            Assert.Equal("Async", (string)JObject.Parse(Wait(got).Item2)["name"]);
            var noData = new TaskCompletionSource<(string, string)>();
            // Platform 100000 has no versions, so the callback gets null for both the error and
            // the data.
            HttpResultHelper.Get("checkUpdate/100000/1/", null, (error, data) => noData.SetResult((error, data)));
            Assert.Equal((null, null), Wait(noData));

            string version = Guid.NewGuid().ToString("N");
            var feedback = new TaskCompletionSource<string>();
            HttpResultHelper.Post("feedback", new JObject { { "version", version }, { "platform_id", "6" }, { "status", "1" }, { "info", "{}" } }.ToString(),
                error => feedback.SetResult(error));
            Assert.Null(Wait(feedback));
            var paged = new TaskCompletionSource<(string, int, string)>();
            // The three-argument Get form splits a paged reply into its count and its row array.
            HttpResultHelper.Get("feedback", new List<string> { "version=" + version }, (error, count, rows) => paged.SetResult((error, count, rows)));
            var (pagedError, count, rowsJson) = Wait(paged);
            Assert.Equal((null, 1), (pagedError, count));
            string uid = (string)JArray.Parse(rowsJson)[0]["uid"];
            var deleted = new TaskCompletionSource<string>();
            HttpResultHelper.Delete("feedback", new JObject { { "uid", uid } }.ToString(), error => deleted.SetResult(error));
            Assert.Null(Wait(deleted));
            // Deleting the same uid again returns "1004" through the synchronous Delete, which
            // gives back the raw JSON.
            Assert.Equal(1004, (int)JObject.Parse(HttpResultHelper.Delete("feedback", new JObject { { "uid", uid } }.ToString()))["error_code"]);

            Assert.Equal(0, (int)JObject.Parse(HttpCommon.HttpPost(Api + "api/login", login))["error_code"]);
            // The test expects 1002 here even just after login, so this HttpGet does not send the
            // login token.
            Assert.Equal(1002, (int)JObject.Parse(HttpCommon.HttpGet(Api + "api/profile"))["error_code"]);
            var asyncGet = new TaskCompletionSource<string>();
            HttpCommon.HttpGetAsync(Api + "api/feedback", "version=" + version, (s, e) => asyncGet.SetResult(e.Result), null, "6");
            // The row was deleted above, so the count for this version is 0.
            Assert.Equal(0, (int)JObject.Parse(Wait(asyncGet))["data"]["count"]);
            var download = new TaskCompletionSource<object>();
            // The download is given an empty local path, and the callback's Error is expected to
            // be null.
            HttpCommon.HttpDownloadFileAsync(Api + "api/profile", "", (s, e) => download.SetResult(e.Error), null, "6");
            Assert.Null(Wait(download));
        }

        [Fact]
        public void An_unknown_token_gives_1002_and_calls_the_expiry_callback()
        {
            string expired = MultiLanguage.ToMultiLanguage(1002);
            // A token the server does not know makes every authorised call fail with code 1002.
            GlobalApi.UserToken = "stale";
            // With no callback set, only the text comes back; once a callback is set, it receives
            // the same text too.
            Assert.Equal(expired, UserApi.GetProfile(out _));
            string told = null;
            ApiCallback.InterfaceExpirationCallback = text => told = text;
            Assert.Equal(expired, UserApi.PutProfile("", "x", ""));
            Assert.Equal(expired, told);
        }
    }
}
