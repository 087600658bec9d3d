/*
 * Two static wrappers for form-based file upload. GetAlibabaCloudInfo requests upload
 * authorization from "file_signature" and returns the payload through data. The caller then passes
 * the policy, key ID, signature, callback and host from it to FileUploadToAliCloud. That method
 * forwards them to HttpResultHelper.UploadFileToAliyun, which posts the file and fields as a
 * multipart form.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebAPI
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class FileUploadApi
    {
        /// <summary>
        /// 获取阿里云授权信息
        /// {
        ///      "policy":{policy},
        ///      "Signature":{signature},
        ///      "callback":{callback | base64},
        ///      "OSSAccessKeyId":{accessKeyId},
        ///      "host":{host}
        /// }  
        /// </summary>
        public static string GetAlibabaCloudInfo(out string data)
        {
            // No query parameters are sent. The returned string reports the outcome, and the
            // payload comes back in data.
            return HttpResultHelper.Get("file_signature", null, out data);
        }

        /// <summary>
        /// 以Form-based方式上传文件
        /// </summary>
        public static async Task<string> FileUploadToAliCloud(string filePath, string filename, string policy, string accessId, 
                                                              string signature, string callback, string host, string dir)
        {
            return await HttpResultHelper.UploadFileToAliyun(filePath, filename, policy, accessId, signature, callback, host, dir);
        }
    }
}
