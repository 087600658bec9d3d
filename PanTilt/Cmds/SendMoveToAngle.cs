using System.Collections.Generic;
using PanTilt.Entities;
using PanTilt.Enums;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 转到绝对角度：cmd1 速度字节，cmd2 水平 0x4B / 垂直 0x4D，data1 data2 角度（0.01°，有符号）
    /// </summary>
    public class SendMoveToAngle : BaseEchoCmd
    {
        private readonly MoveToAngle moveToAngle;

        public SendMoveToAngle(MoveToAngle angle, int add = -2) : base(add)
        {
            moveToAngle = angle;
        }

        internal override List<byte[]> Send()
        {
            moveToAngle.CalByteData();
            byte cmd2 = moveToAngle.EnumAngleType == EnumBaseAngleType.Horizontal ? (byte)0x4B : (byte)0x4D;
            return Frame(moveToAngle.SpeedINfo.SpeedByte, cmd2, moveToAngle.AngleInfo.H_AngleByte, moveToAngle.AngleInfo.L_AngleByte);
        }
    }
}
