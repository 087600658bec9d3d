using System;

namespace PanTilt.Utils
{
    /// <summary>
    /// Speeds are in degrees per second. Pan and tilt have separate inclusive ranges.
    /// </summary>
    public class SpeedHelper
    {
        /// <summary>
        /// 速度最大值：37.5°/s
        /// </summary>
        public const double MaxHSpeeed = 37.5;

        /// <summary>
        /// 速度最小值 0.12V/S
        /// </summary>
        public const double MinHSpeeed = 0.12;

        /// <summary>
        /// 速度最大值：15°/s
        /// </summary>
        public const double MaxVSpeeed = 15d;

        /// <summary>
        /// 速度最小值 0.12V/S
        /// </summary>
        public const double MinVSpeeed = 0.12;



        /// <summary>
        /// One byte step is 0.6°/s. For example, 37.5 gives 62.5, which rounds to 62 under banker's
        /// rounding, and 0.12 gives 0.2, which rounds to 0.
        /// </summary>
        public static byte SpeedConvert(double speed)
        {
            return (byte)Math.Round(speed / 6.0 * 10);
        }

        /// <summary>
        /// 速度范围验证
        /// </summary>
        /// <param name="hSpeed"></param>
        /// <returns></returns>
        public static bool HSpeedVerify(double hSpeed)
        {
            return hSpeed <= MaxHSpeeed && hSpeed >= MinHSpeeed;
        }

        /// <summary>
        /// 速度范围验证
        /// </summary>
        /// <param name="vSpeed"></param>
        /// <returns></returns>
        public static bool VSpeedVerify(double vSpeed)
        {
            return vSpeed <= MaxVSpeeed && vSpeed >= MinVSpeeed;
        }
    }
}
