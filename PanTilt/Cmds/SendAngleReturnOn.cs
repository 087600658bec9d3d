using System.Collections.Generic;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 角度回传开关：FF 地址 C5 00 00 开(1)/关(0) sum；开启后云台周期发送 FF 地址 C5 02 H L sum
    /// </summary>
    public class SendAngleReturnOn : BaseEchoCmd
    {
        private readonly bool isOn;

        public SendAngleReturnOn(bool on, int add = -2) : base(add)
        {
            isOn = on;
        }

        internal override List<byte[]> Send()
        {
            return Frame(0xC5, 0x00, 0x00, (byte)(isOn ? 1 : 0));
        }
    }
}
