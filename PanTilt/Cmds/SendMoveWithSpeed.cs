using System.Collections.Generic;
using PanTilt.Entities;
using PanTilt.Utils;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 按方向和速度转动：cmd2 为 EnumDirection 位（0 即停止），data1 水平速度字节，data2 垂直速度字节
    /// </summary>
    public class SendMoveWithSpeed : BaseEchoCmd
    {
        private readonly MoveWithSpeed move;

        public SendMoveWithSpeed(MoveWithSpeed moveWithSpeed, int add = -2) : base(add)
        {
            move = moveWithSpeed;
        }

        internal override List<byte[]> Send()
        {
            return Frame(0x00, (byte)move.Direction, SpeedHelper.SpeedConvert(move.H_Speed), SpeedHelper.SpeedConvert(move.V_Speed));
        }
    }
}
