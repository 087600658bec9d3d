namespace PanTilt.Enums {

    /// <summary>
    /// 电源供应的端口号
    /// </summary>
    public enum EnumPowerPosition : byte {

        /// <summary>
        /// 1号电源
        /// </summary>
        PowerNum1 = 3,

        /// <summary>
        /// 2号电源
        /// </summary>
        PowerNum2 = 4
    }
}
