/*
 * Holds an upload signature whose six fields match the parameters of
 * HttpResultHelper.UploadFileToAliyun.
 */
namespace WebAPI.Tables
{
    public class OssSignatureData
    {
        public string Policy { get; set; }
        public string accessId { get; set; }
        public string Signature { get; set; }
        public string callback { get; set; }
        public string Host { get; set; }
        public string Dir { get; set; }
    }
}
