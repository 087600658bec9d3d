using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebAPI
{
    public class GlobalApi
    {
        public static bool IsDebug = false;

        /// <summary>
        /// IsDebug picks the test host over the production host; both URLs end in a slash so
        /// relative paths can be appended directly.
        /// </summary>
        internal static string ServerUrl => IsDebug ? "https://test.colormeter.syvitro.com/" : "https://colormeter.syvitro.com/";

        internal static string UserToken { get; set; }

        internal static string Origin { get; set; }

        public static string Platform { get; set; }
    }
}
