namespace PanTilt.Enums {
    /// <summary>
    /// 预置位状态回传反馈类型枚举
    /// </summary>
    public enum EnumPresetPositionStatusReturnFeedbackType : byte {
        /// <summary>
        /// 预置位状态回传设置反馈
        /// </summary>
        P_E_Return = 6,

        /// <summary>
        /// 预置位到达目的地（扫描中）状态回传设置回馈
        /// </summary>
        P_L_Return = 7,

        /// <summary>
        /// 预置位扫描暂停状态回传设置回馈
        /// </summary>
        P_T_Return = 8,
    }
}
