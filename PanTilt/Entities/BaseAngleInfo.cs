/*
 * Holds one axis angle in degrees with its two-byte wire form, tagged as horizontal or vertical so
 * that validation uses that axis's range. CalAngleByte checks the range and then fills H_AngleByte
 * and L_AngleByte, so those bytes are stale until it runs again after Angle changes.
 */
using Newtonsoft.Json;
using PanTilt.Enums;
using PanTilt.Utils;
using System;

namespace PanTilt.Entities
{
    /// <summary>
    /// 参数
    /// 发送命令角度格式  L角度Low8 H角度High8 R角度reserve8
    /// </summary>
    public class BaseAngleInfo
    {
        /// <summary>
        /// 角度值高字节
        /// </summary>
        public byte H_AngleByte { get; set; }


        /// <summary>
        /// 角度值低字节
        /// </summary>
        public byte L_AngleByte { get; set; }

        /// <summary>
        /// 之前用的是double类型，可实际下位机用的整数,这里的度数为整数度数
        /// </summary>
        public double Angle { get; set; }

        public EnumBaseAngleType EnumAngleType { get; set; }

        /// <summary>
        /// Angle转成字节
        /// </summary>
        /// <returns></returns>
        public bool CalAngleByte()
        {
            if (VerifyAngle() == false)
            {
                throw new ArgumentException("角度超出正常范围");
            }
            (H_AngleByte, L_AngleByte) = AngleHelper.ConvertVerticalAngleToBytes(Angle);
            return true;
        }

        public bool VerifyAngle()
        {
            if (EnumAngleType == EnumBaseAngleType.Horizontal)
            {
                return AngleHelper.HAngleVerify(Angle);
            }
            else
            {
                return AngleHelper.VAngleVerify(Angle);
            }
        }

    }
}
