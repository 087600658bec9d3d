/*
 * Parses the 7-byte frames a controller sends on its own once angle feedback is switched on; it is
 * used only as a passive listener, so Send returns null. Check accepts a frame addressed to this
 * head with command byte 0xC5, a return-type byte known to EnumAngleReturnType, and
 * CmdHelper.Sum's checksum in the last byte. Handle turns a horizontal-angle frame into a
 * BaseAngleInfo holding the raw high and low angle bytes.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;

namespace PanTilt.Cmds
{


    /// <summary>
    /// 监听角度回传（控制器对应开启反馈状态后 周期回复角度信息)
    /// </summary>
    public class ListenAngleReturnFeedback : BaseCmdExtended<BaseAngleInfo>
    {
        public ListenAngleReturnFeedback(int Add = -2) : base(Add)
        { }
        /// <summary>
        /// 7字节响应回复数据验证
        /// </summary>
        /// <param name="buf"></param>

        /// <returns></returns>
        internal override bool Check(List<byte> buf)
        {

           
            //开头校验
            return buf.Count >= ReceiveLength
                    && buf[0] == 0xFF
                    && buf[1] == Add
                    && buf[2] == 0xC5
                    && CmdHelper.IsTargetEnum<EnumAngleReturnType>(buf[3])
                    //末尾校验和
                    && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray())
                    
            ;
        }

        /// <summary>
        /// Returns null for any return type other than horizontal angle, and for frames
        /// PreHandleResponse classes Wrong or Fail.
        /// </summary>
        internal override BaseAngleInfo Handle(List<byte> buf)
        {
            EnumDeviceResponseResult response = PreHandleResponse(buf, SendLength, ReceiveLength);
            if (response == EnumDeviceResponseResult.Right || response == EnumDeviceResponseResult.Default)
            {

                byte ReturnType = buf[3];
                BaseAngleInfo baseAngleInfo = new BaseAngleInfo();
                #region 开启设备角度回传反馈状态后的角度信息回传
                if (ReturnType == (byte)EnumAngleReturnType.HorizontalAngle)
                {
                    baseAngleInfo.EnumAngleType = EnumBaseAngleType.Horizontal;
                    baseAngleInfo.H_AngleByte = buf[4];
                    baseAngleInfo.L_AngleByte = buf[5];
                    return baseAngleInfo;//装载水平角度数据
                }
                #endregion
            }
            return null;


        }

        /// <summary>
        /// Nothing is sent; matching frames are picked up through SerialPortHelper.PassiveCmd,
        /// where the manager creates this listener.
        /// </summary>
        internal override List<byte[]> Send()
        {
            return null;
        }


    }
}
