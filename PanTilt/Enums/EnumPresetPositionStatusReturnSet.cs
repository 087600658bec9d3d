namespace PanTilt.Enums {

    /// <summary>
    /// 预置位设置状态码
    /// </summary>
    public enum EnumPresetPositionStatusReturnSet : byte {
        /// <summary>
        /// 开启预置位状态回传设置
        /// </summary>
        P_E_on = 0x01,
        /// <summary>
        /// 关闭预置位状态回传设置
        /// </summary>
        P_E_off = 0x00,

        /// <summary>
        /// 开启预置位到达（扫描中）状态回传设置
        /// </summary>
        P_L_on = 0x02,
        /// <summary>
        /// 关闭预置位到达（扫描中）状态回传设置
        /// </summary>
        P_L_off = 0x03,

        /// <summary>
        /// 开启预置位扫描暂停状态回传设置
        /// </summary>
        P_T_on = 0x04,
        /// <summary>
        /// 关闭预置位扫描暂停状态回传设置
        /// </summary>
        P_T_off = 0x05
    }
}
