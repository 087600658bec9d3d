namespace PanTilt.Enums {
    /// <summary>
    /// 电源操作枚举
    /// </summary>
    public enum EnumPowerOperate : byte {
        /// <summary>
        /// 控制对应位置（1或2对应的电源供应端口）开启
        /// </summary>
        Open = 9,

        /// <summary>
        /// 控制对应位置（1或2对应的电源供应端口）关闭
        /// </summary>
        close = 11
    }
}
