namespace PanTilt.Enums {
    /// <summary>
    /// 设备响应数据的预判结果（BaseCmdExtended.PreHandleResponse）
    /// </summary>
    public enum EnumDeviceResponseResult {
        /// <summary>
        /// 普通数据（非回显，非错误）
        /// </summary>
        Default,

        /// <summary>
        /// 回复正确（原命令回显）
        /// </summary>
        Right,

        /// <summary>
        /// 版本不支持（FF xx FF FF FF FF）
        /// </summary>
        Wrong,

        /// <summary>
        /// 执行失败（FF xx EE EE EE EE）
        /// </summary>
        Fail
    }
}
