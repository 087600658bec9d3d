using System.Collections.Generic;
using System.Globalization;

namespace Globalization
{
    /// <summary>
    /// 多语言：错误码和界面文字按当前界面语言（CurrentUICulture）给出中文或英文。
    /// 没有文字的错误码原样返回数字（HttpResultHelper 靠它比较 "6002"）。
    /// </summary>
    public static class MultiLanguage
    {
        /// <summary>错误码 → 中文文字</summary>
        private static readonly Dictionary<int, string> CodeTexts = new Dictionary<int, string>
        {
            { 300, "请求被重定向" },
            { 400, "请求缺少参数" },
            { 429, "请求过于频繁" },
            { 500, "网络传输异常" },
            { 504, "返回结果为空" },
            { 1002, "登录已过期，请重新登录" },
        };

        /// <summary>中文文字 → 英文文字</summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "请求被重定向", "The request was redirected" },
            { "请求缺少参数", "The request is missing parameters" },
            { "请求过于频繁", "Too many requests" },
            { "网络传输异常", "Network transmission exception" },
            { "返回结果为空", "The result is empty" },
            { "登录已过期，请重新登录", "The login has expired, please log in again" },
            { "文件不存在", "The file does not exist" },
            { "相机", "Camera" },
        };

        /// <summary>当前界面语言："zh_CN" 或 "en_US"</summary>
        public static string GetStrLanguage()
        {
            return CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? "zh_CN" : "en_US";
        }

        /// <summary>文字在当前语言下的写法；没有译文的原样返回</summary>
        public static string ToMultiLanguage(this string text)
        {
            if (GetStrLanguage() == "en_US" && text != null && English.TryGetValue(text, out string english))
                return english;
            return text;
        }

        /// <summary>错误码在当前语言下的文字；没有文字的返回错误码本身</summary>
        public static string ToMultiLanguage(int code)
        {
            return CodeTexts.TryGetValue(code, out string text) ? text.ToMultiLanguage() : code.ToString();
        }
    }
}
