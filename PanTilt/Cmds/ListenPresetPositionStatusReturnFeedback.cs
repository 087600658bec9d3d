/*
 * Recognises the preset-status frames a pan-tilt controller sends unprompted and turns each into a
 * PresetPositionStatusReturnFeedbackInfo. Check accepts a frame only when it is long enough,
 * starts with 0xFF, the head's address and 0x9F, carries a known status type and ends with the
 * checksum. Handle then reads the type and two preset numbers. It is used as a passive listener on
 * the serial receive path, so Send builds nothing.
 */
using System.Collections.Generic;
using PanTilt.Enums;
using PanTilt.Entities;
using PanTilt.Utils;

/*******************************************
 * 查询预置点状态的回应帧
 * 
 *******************************************/
namespace PanTilt.Cmds
{
    /// <summary>
    /// 监听预设点状态回传（控制器对应开启反馈状态后 周期回复预设点状态信息)
    /// </summary>
    public class ListenPresetPositionStatusReturnFeedback : BaseCmdExtended<PresetPositionStatusReturnFeedbackInfo>
    {
        public ListenPresetPositionStatusReturnFeedback(int Add = -2) : base(Add)
        {
        }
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
                    && buf[2] == 0x9F
                    && CmdHelper.IsTargetEnum<EnumPresetPositionStatusReturnFeedbackType>(buf[3])
                    //末尾校验和
                    && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray())

            ;
        }

        internal override PresetPositionStatusReturnFeedbackInfo Handle(List<byte> buf)
        {
            EnumDeviceResponseResult response = PreHandleResponse(buf, SendLength, ReceiveLength);
            // Right and Default both count as acceptance; any other result gives null.
            if (response == EnumDeviceResponseResult.Right || response == EnumDeviceResponseResult.Default)
            {
                // Bytes 4 and 5 are copied as raw preset numbers without range checks.
                return new PresetPositionStatusReturnFeedbackInfo
                {
                    PresetPositionStatusReturnFeedbackType = (EnumPresetPositionStatusReturnFeedbackType)buf[3],
                    PP_Num1 = buf[4],
                    PP_Num2 = buf[5]
                };
            }
            return null;
        }

        internal override List<byte[]> Send()
        {

            // Returns no packages, so this listener must never go through SendCmd, which reads the
            // package count.
            return null;
        }
    }
}
