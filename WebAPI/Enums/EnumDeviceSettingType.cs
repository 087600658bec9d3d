namespace WebAPI.Enums
{
    /// <summary>
    /// Members are implicitly 0, 1, 2; append new kinds to keep existing numbers.
    /// </summary>
    public enum EnumDeviceSettingType
    {
        /// <summary>
        /// 校准信息
        /// </summary>
        CaliberInfo,

        /// <summary>
        /// 波长信息
        /// </summary>
        WaveLengthInfo,
        /// <summary>
        /// 波长信息
        /// </summary>
        FixedWaveLengthInfo
    }
}
