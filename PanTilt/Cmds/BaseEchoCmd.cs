using System.Collections.Generic;
using PanTilt.Enums;
using PanTilt.Utils;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 7字节 Pelco-D 控制指令基类：FF 地址 cmd1 cmd2 data1 data2 校验和（CmdHelper.Sum），
    /// 云台原样回显已接受的指令作为应答（PreHandleResponse 判为 Right）
    /// </summary>
    public abstract class BaseEchoCmd : BaseCmdExtended<bool>
    {
        public BaseEchoCmd(int add = -2) : base(add)
        {
        }

        /// <summary>
        /// 构造一帧并记为 SendBuf
        /// </summary>
        internal List<byte[]> Frame(byte cmd1, byte cmd2, byte data1, byte data2)
        {
            byte[] frame = { 0xFF, (byte)Add, cmd1, cmd2, data1, data2, 0x00 };
            frame[6] = CmdHelper.Sum(frame);
            SendBuf = new List<byte>(frame);
            return new List<byte[]> { frame };
        }

        /// <summary>
        /// 仅接受原命令的回显
        /// </summary>
        internal override bool Check(List<byte> buf)
        {
            return PreHandleResponse(buf, SendLength, ReceiveLength) == EnumDeviceResponseResult.Right;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }
    }
}
