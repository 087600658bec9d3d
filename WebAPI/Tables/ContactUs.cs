using System.Collections.Generic;
using WebAPI.Enums;

namespace WebAPI.Tables
{
    /// <summary>
    /// Feedback form record. The bug fields and the requirement fields share one type, picked by
    /// FeedbackType.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class ContactUs
    {
        /// <summary>
        /// 反馈类型
        /// </summary>
        public FeedbackTypeEnum FeedbackType { get; set; }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 手机-邮箱
        /// </summary>
        public string UserContactInfo { get; set; }
        /// <summary>
        /// 日志地址
        /// </summary>
        public string LogAddress { get; set; }
        /// <summary>
        /// 出现频率 1:偶现，2：必现
        /// </summary>
        public RecurrenceTypeEnum RecurrenceType { get; set; }
        /// <summary>
        /// 必现操作步骤
        /// </summary>
        public string RepeatStep { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public List<string> FileName { get; set; }

        /// <summary>
        /// 需求标题
        /// </summary>
        public string RequirementHeading { get; set; }
        /// <summary>
        /// 功能描述
        /// </summary>
        public string FunctionDescription { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 使用场合
        /// </summary>
        public string UsageScenario { get; set; }
        /// <summary>
        /// 拟开发产品
        /// </summary>
        public string IntendedProduct { get; set; }
        /// <summary>
        /// 经营的领域
        /// </summary>
        public string BusinessScope { get; set; }
        /// <summary>
        /// 需求规范
        /// </summary>
        public string RequirementSpecification { get; set; }
    }
}
