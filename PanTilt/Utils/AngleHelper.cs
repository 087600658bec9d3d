/*
 * Checks axis angle ranges and converts angles to and from two-byte values in hundredths of a
 * degree. Horizontal angles must lie in 0 to 360 and vertical angles in -60 to 60, with both ends
 * included. The signed pair of methods treats the bytes as a 16-bit two's-complement number, while
 * the unsigned pair reads them as 0 to 65535. The same bytes can therefore give different angles:
 * 0xFB, 0x1E reads as -12.5 signed but 642.86 unsigned.
 */
using System;

namespace PanTilt.Utils
{
    public class AngleHelper
    {
        public const double MaxHAngle = 360d;

        public const double MinHAngle = 0d;

        public const double MaxVAngle = 60d;

        public const double MinVAngle = -60d;

        /// <summary>
        /// ^ AnleVerify
        /// </summary>
        /// <param name="hAngle"></param>
        /// <returns></returns>
        internal static bool HAngleVerify(double hAngle)
        {
            return hAngle <= MaxHAngle && hAngle >= MinHAngle;
        }

        /// <summary>
        /// ^ AnleVerify
        /// </summary>
        /// <param name="vAngle"></param>
        /// <returns></returns>
        internal static bool VAngleVerify(double vAngle)
        {
            return vAngle <= MaxVAngle && vAngle >= MinVAngle;
        }

        /// <summary>
        /// 将两个字节转换为垂直角度
        /// </summary>
        /// <param name="vHAngle"></param>
        /// <param name="vLAngle"></param>
        /// <returns></returns>
        public static double ConvertBytesToVerticalAngle(byte vHAngle, byte vLAngle)
        {
            // 将两个字节合并为一个无符号短整型，高8位在高位，低8位在低位
            ushort combinedValue = (ushort)((vHAngle << 8) | vLAngle);

            // 将取值范围限制在-32768到32767之间
            short signedValue = combinedValue > 32767 ? (short)(combinedValue - 65536) : (short)combinedValue;

            // 将取值缩小到小数点后两位
            return (double)signedValue / 100;
        }


        public static (byte vHAngle, byte vLAngle) ConvertVerticalAngleToBytes(double actualAngle)
        {
            // Rounding to the nearest hundredth comes before the cast. A negative value is shifted
            // by 65536 to get its two's-complement bit pattern, so -0.01 becomes 65535, split into
            // 0xFF and 0xFF.
            int temp = (int)Math.Round(actualAngle * 100);
            ushort value = temp >= 0 ? (ushort)temp : (ushort)(65536 + temp); // 将浮点数放大100倍并转换为整数
            byte vHAngle = (byte)(value >> 8);    // 将整数转换为两个字节的数组
            byte vLAngle = (byte)(value & 0xFF);
            return (vHAngle, vLAngle);
        }

        /// <summary>
        /// 将两字节值转无符号角度
        /// </summary>
        /// <param name="HByte"></param>
        /// <param name="LByte"></param>
        /// <returns></returns>
        public static double ConvertUnsignedBytesToAngle(byte HByte, byte LByte)
        {
            // For example, 0x8C, 0xA0 is 140*256+160 = 36000, which divided by 100 gives 360.
            return Math.Round((HByte * 256 + LByte) / 100.0, 2);
        }

        /// <summary>
        /// 将无符号角度转两字节值
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static (byte, byte) ConvertUnsignedAngleToBytes(double angle)
        {
            // For example, 360 gives 36000, so H is 140 and L is 160. The angle must stay within 0
            // to 655.35 for the value to fit in two bytes.
            int value = (int)Math.Round(angle * 100, 0);
            byte HByte = (byte)(value / 256);
            byte LByte = (byte)(value % 256);
            return (HByte, LByte);
        }
    }
}
