using System.Collections.Generic;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 停止转动：FF 地址 00 00 00 00 sum
    /// </summary>
    public class SendStop : BaseEchoCmd
    {
        public SendStop(int add = -2) : base(add)
        {
        }

        internal override List<byte[]> Send()
        {
            return Frame(0x00, 0x00, 0x00, 0x00);
        }
    }
}
