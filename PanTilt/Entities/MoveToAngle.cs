/*
 * Describes a move of one axis to an angle at a given speed. The constructor copies the axis type
 * into both the speed part and the angle part, so each is checked against the same axis limits.
 */
using PanTilt.Enums;

namespace PanTilt.Entities
{
    /// <summary>
    /// 角度指示
    /// </summary>
    public class MoveToAngle
    {
        public MoveToAngle(EnumBaseAngleType enumBaseAngleType, double angle, double speed)
        {
            EnumAngleType = enumBaseAngleType;
            SpeedINfo.EnumAngleType = enumBaseAngleType;
            AngleInfo.EnumAngleType = enumBaseAngleType;
            SpeedINfo.Speed = speed;
            AngleInfo.Angle = angle;
        }

        public BaseSpeedInfo SpeedINfo { get; set; } = new BaseSpeedInfo();

        /// <summary>
        /// 角度
        /// </summary>
        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();

        public EnumBaseAngleType EnumAngleType { get; set; }

        public bool Verify()
        {
            // The single & runs both checks even when the speed check has already failed.
            return SpeedINfo.VerifySpeed() & AngleInfo.VerifyAngle();
        }

        public bool CalByteData()
        {
            // Since both Cal methods throw on bad values, this returns true or throws, and the
            // angle is packed only after the speed.
            return SpeedINfo.CalSpeedByte() && AngleInfo.CalAngleByte();
        }
    }

}
