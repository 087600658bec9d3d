/*
 * Holds a preset status feedback type with a preset number split into high and low bytes. The
 * class itself does no combining or checking of these bytes.
 */
using PanTilt.Enums;


namespace PanTilt.Entities
{
    public class PresetPositionStatusReturnFeedbackInfo
    {
        public EnumPresetPositionStatusReturnFeedbackType PresetPositionStatusReturnFeedbackType { get; set; }

        /// <summary>
        /// 预置位号高字节
        /// </summary>
        public byte PP_Num1 { get; set; }

        /// <summary>
        /// 预置位号低字节
        /// </summary>
        public byte PP_Num2 { get; set; }
    }
}
