/*
 * Builds the Pelco-D reset frame through Frame, and success means the pan-tilt echoes that frame
 * back unchanged.
 */
using System.Collections.Generic;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 重启云台（Pelco-D 远程复位）：FF 地址 00 0F 00 00 sum
    /// </summary>
    public class SendReboot : BaseEchoCmd
    {
        public SendReboot(int add = -2) : base(add)
        {
        }

        internal override List<byte[]> Send()
        {
            return Frame(0x00, 0x0F, 0x00, 0x00);
        }
    }
}
