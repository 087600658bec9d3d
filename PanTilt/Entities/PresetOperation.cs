/*
 * Pairs a preset operation type with the preset number it applies to.
 */
using PanTilt.Enums;

namespace PanTilt.Entities
{
    public class PresetOperation
    {
        public EnumPresetOperationType PresetOperationType { get; set; }

        public byte PositionNum { get; set; }
    }
}
