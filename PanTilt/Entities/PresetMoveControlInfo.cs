/*
 * Carries a preset move control type with two preset-number bytes, as plain values with no checks
 * or conversion.
 */
using PanTilt.Enums;

namespace PanTilt.Entities
{
    /// <summary>
    /// 预置位移动控制
    /// </summary>
    public class PresetMoveControlInfo
    {
        public EnumPresetMoveControlType PresetMoveControlTypeItem { get; set; }

        public byte PP_Num1 { get; set; }
        public byte PP_Num2 { get; set; }
    }
}
