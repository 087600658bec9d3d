namespace PanTilt.Enums {

    /// <summary>
    /// 预置位设置、移除与调用的枚举
    /// </summary>
    public enum EnumPresetOperationType : byte {
        /// <summary>
        /// 预置位设置
        /// </summary>
        PresetSetting = 3,

        /// <summary>
        /// 预置位调用
        /// </summary>
        PresetCalling = 7,

        /// <summary>
        /// 预置位移除
        /// </summary>
        PresetRemove = 5
    }
}
