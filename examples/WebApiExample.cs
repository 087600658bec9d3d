/*
 * Takes an account through the web API: it requests a registration code, reads that code from a
 * file, registers, logs in and reads the profile. It then uploads a temporary text file using a
 * signature fetched from the server and downloads the file back by its returned URL. Each API call
 * returns an error text, with null meaning success, as the "ok" fallbacks show.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebAPI;
using WebAPI.Tables;

namespace Examples
{
    /// <summary>
    /// WebAPI: registers an account with the code from the outbox (FIGSPEC_OUTBOX), logs in, reads the
    /// profile, uploads a file and downloads it back.
    /// </summary>
    internal static class WebApiExample
    {
        public static int Run()
        {
            GlobalApi.Platform = "6";
            // The tick count makes the address unique on each run, so registration never meets an
            // existing account.
            string mail = "user" + DateTime.Now.Ticks + "@example.com", password = "secret1";
            Console.WriteLine("verification code: " + (UserApi.GetMailVerificationCodeForRegister(mail, "FigSpec") ?? "sent"));
            // The code file is named exactly after the mail address, inside FIGSPEC_OUTBOX or else
            // the current folder; a missing file throws here.
            string code = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("FIGSPEC_OUTBOX") ?? ".", mail));
            Console.WriteLine($"register {mail} with code {code}: " + (UserApi.PostRegister(mail, code, password, "Example User", "") ?? "ok"));
            Console.WriteLine("login: " + (UserApi.PostLogin(mail, password, out User user) ?? "ok, token " + user.token));

            string error = UserApi.GetProfile(out User profile);
            Console.WriteLine("profile: " + (error ?? $"uid {profile.uid}, name {profile.name}, email {profile.email}, origin {profile.origin}"));

            string folder = Path.GetTempPath(), name = "figspec-example.txt";
            File.WriteAllText(Path.Combine(folder, name), "FigSpec upload example " + DateTime.Now.ToString("O"));
            error = FileUploadApi.GetAlibabaCloudInfo(out string data);
            if (error != null) { Console.WriteLine("upload signature: " + error); return 1; }
            var oss = JsonConvert.DeserializeObject<OssSignatureData>(data);
            // Result blocks until the upload task ends; null means the upload failed.
            string uploaded = FileUploadApi.FileUploadToAliCloud(folder, name, oss.Policy, oss.accessId, oss.Signature, oss.callback, oss.Host, oss.Dir).Result;
            Console.WriteLine("uploaded: " + (uploaded ?? "failed"));
            if (uploaded == null) return 1;

            // The upload reply is JSON whose url field is where the file can be fetched.
            HttpTool.Download((string)JObject.Parse(uploaded)["url"], out MemoryStream download);
            // Both sizes are printed so the downloaded length can be compared with the local file.
            Console.WriteLine(download == null ? "download failed" : $"downloaded {download.Length} bytes (local file {new FileInfo(Path.Combine(folder, name)).Length} bytes)");
            return download == null ? 1 : 0;
        }
    }
}
