/*
 * Groups one preset's number, angle, dwell time and horizontal and vertical speeds as plain
 * settable values.
 */
namespace PanTilt.Entities
{
    public class PresetConfigInfo
    {
        public byte PositionNum { get; set; }
        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();
        public double StayTime { get; set; }
        public double H_Speed { get; set; }
        public double V_Speed { get; set; }
    }
}
