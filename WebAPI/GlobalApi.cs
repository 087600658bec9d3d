using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebAPI
{
    public class GlobalApi
    {
        public static bool IsDebug = false;

        /// <summary>
        /// The environment variable FIGSPEC_API_URL points it at another server; otherwise IsDebug
        /// picks the test host over the production host. All URLs end in a slash so relative
        /// paths can be appended directly.
        /// </summary>
        internal static string ServerUrl => System.Environment.GetEnvironmentVariable("FIGSPEC_API_URL") ?? (IsDebug ? "https://test.colormeter.syvitro.com/" : "https://colormeter.syvitro.com/");

        internal static string UserToken { get; set; }

        internal static string Origin { get; set; }

        public static string Platform { get; set; }
    }
}
