/*
 * Version-check helpers. GetCheckUpdate queries the server's checkUpdate endpoint for a platform
 * and build and fills a Versions record. GetCheckUpdateFileMD5 asks for a file tag through
 * getFileEtag, and GetFileMD5 computes a local file's MD5. Like HttpResultHelper, each returns
 * null on success and text otherwise.
 */
using Globalization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using WebAPI.Tables;

namespace WebAPI
{
	/// <summary>
	/// 平台管理
	/// </summary>
    public class SystemApi
    {
		public static string GetCheckUpdate(int platform,int build,out Versions version)
		{
			version = new Versions();
			// For example, platform 4 and build 120 give ServerUrl + "api/checkUpdate/4/120/".
			var url = WebAPI.GlobalApi.ServerUrl + string.Format("api/checkUpdate/{0}/{1}/", platform, build);
			string result = HttpTool.Get(url, string.Empty, WebAPI.GlobalApi.Platform, MultiLanguage.GetStrLanguage(), WebAPI.GlobalApi.UserToken, GlobalApi.Origin);
			// version is never null: an empty reply skips parsing and returns the empty string
			// with a blank Versions.
			if (!string.IsNullOrEmpty(result))
			{
				var obj = JObject.Parse(result);
				result = HttpResultHelper.ResultHandle(obj);
				if (string.IsNullOrEmpty(result))
				{
					// A data of JSON null leaves the empty version.
					if (obj["data"]?.Type == JTokenType.Object)
						version = Newtonsoft.Json.JsonConvert.DeserializeObject<Versions>(obj["data"].ToString(),new Newtonsoft.Json.JsonSerializerSettings
						{
							MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
							NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore,//NullValueHandling.Ignore 忽略空值，返回对象 
						});
				}
			}

			return result;
		}

		public static string GetCheckUpdateFileMD5(string download_url, out string data)
		{
			return HttpResultHelper.Get("getFileEtag", new List<string> { "path=" + download_url },out data);
		}

		#region 软件升级文件md5校验
		/// <summary>
		/// 获取文件的MD5码
		/// </summary>
		/// <param name="filePath">文件路径</param>
		/// <returns></returns>
		public static string GetFileMD5(string filePath, out string md5)
		{
			md5 = string.Empty;
			// Returns localized text for a missing file and null on success, following the same
			// null-means-success rule as the API methods.
			if (!File.Exists(filePath)) return MultiLanguage.ToMultiLanguage("文件不存在");
			using (MD5 md5Hash = MD5.Create())
			{
				using (FileStream fileStream = File.OpenRead(filePath))
				{
					//开始加密
					byte[] hash = md5Hash.ComputeHash(fileStream);
					// BitConverter gives dash-separated pairs such as "A1-B2"; removing the dashes
					// and lowercasing yields 32 lowercase hex characters.
					md5= BitConverter.ToString(hash).Replace("-", "").ToLower();
				}
			}

			return null;
		}
		#endregion
	}
}
