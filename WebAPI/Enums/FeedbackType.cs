namespace WebAPI.Enums
{
    /// <summary>
    /// 提交类型（错误提交、业务提交、需求提交（其他的））
    /// </summary>
    public enum FeedbackTypeEnum
    {
        /// <summary>
        /// Values are implicitly 0, 1, 2 by order; reordering changes them.
        /// </summary>
        错误提交,
        业务提交,
        需求提交
    }

    /// <summary>
    /// 复现概率
    /// </summary>
    public enum RecurrenceTypeEnum
    {
        一定复现,
        偶尔复现
    }
}
