/*
 * Pairs a horizontal and a vertical angle with their axis types already set. Also defines a
 * per-axis speed that is checked against that axis's limits and then packed into a single byte.
 */
using PanTilt.Utils;
using System;
using PanTilt.Cmds;
using PanTilt.Enums;
using PanTilt;
using System.IO.Ports;

namespace PanTilt.Entities
{
    /// <summary>
    /// 水平和垂直角度结构体
    /// </summary>
    public class BaseAnglePair
    {
        public BaseAngleInfo HorAngle = new BaseAngleInfo() { EnumAngleType = EnumBaseAngleType.Horizontal };
        public BaseAngleInfo VertAngle = new BaseAngleInfo() { EnumAngleType = EnumBaseAngleType.Vertical };
    }

    public class BaseSpeedInfo
    {
        /// <summary>
        /// 速度字节
        /// </summary>
        public byte SpeedByte { get; set; }

        public double Speed { get; set; }

        public EnumBaseAngleType EnumAngleType { get; set; }

        public bool CalSpeedByte()
        {
            if (VerifySpeed() == false)
            {
                throw new ArgumentException("速度超出正常范围");
            }
            // Speed is divided by 6, scaled by 10 and rounded, so 15 gives 25 and 0.12 gives 0. An
            // out-of-range speed throws instead of returning false, so the result is true or an
            // exception.
            SpeedByte = SpeedHelper.SpeedConvert(Speed);
            return true;
        }

        public bool VerifySpeed()
        {
            if (EnumAngleType == EnumBaseAngleType.Horizontal)
            {
                return SpeedHelper.HSpeedVerify(Speed);
            }
            else
            {
                return SpeedHelper.VSpeedVerify(Speed);
            }
        }

    }
}
