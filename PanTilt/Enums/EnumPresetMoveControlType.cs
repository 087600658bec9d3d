namespace PanTilt.Enums {
    /// <summary>
    /// 预置位移动控制类型枚举
    /// </summary>
    public enum EnumPresetMoveControlType : byte {
        /// <summary>
        /// 启动预置位扫描
        /// </summary>
        Start = 1,

        /// <summary>
        /// 暂停预置位扫描
        /// </summary>
        Pause = 2,

        /// <summary>
        /// 恢复预置位扫描
        /// </summary>
        Continue = 3,

        /// <summary>
        /// 关闭预置位扫描
        /// </summary>
        Close = 4
    }
}
