/*
 * Builds and checks fixed-length request and reply frames for the board's serial protocol. The
 * base class frames the request, validates a reply by header, command code, length byte and
 * checksum, and cuts out the reply data for Parse. SinglechipSendCmd reads a status byte, and
 * SinglechipReadCmd hands the data to a supplied function. Each command sends one frame and
 * expects one reply.
 */
using PanTilt.Cmds;
using PanTilt.Enums;
using PanTilt.Utils;
using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmds
{
    /// <summary>
    /// 单片机指令基类：AA 指令码 长度n 数据(n字节，小端) 校验和（CmdHelper.Sum），
    /// 回复与请求同格式、同指令码，每条指令的回复数据长度固定
    /// </summary>
    public abstract class BaseSinglechipCmd<T> : BaseCmd<T>
    {
        public const byte Header = 0xAA;

        public BaseSinglechipCmd(EnumSinglechipCmd cmd, byte[] data = null)
        {
            Cmd = cmd;
            // Null becomes an empty array, so SendLength and Frame can rely on Data.
            Data = data ?? new byte[0];
        }

        /// <summary>
        /// 指令码
        /// </summary>
        internal EnumSinglechipCmd Cmd { get; }
        /// <summary>
        /// 发送的数据
        /// </summary>
        internal byte[] Data { get; }
        /// <summary>
        /// 回复数据长度
        /// </summary>
        internal abstract int ReplyDataLength { get; }

        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        /// <summary>
        /// Four framing bytes surround the data: header, command code, length and checksum.
        /// ReadDeviceInfo therefore expects 81 + 4 = 85 bytes.
        /// </summary>
        internal override int ReceiveLength => ReplyDataLength + 4;
        internal override int SendLength => Data.Length + 4;
        internal override int Timeout => 1000;

        /// <summary>
        /// 构造一帧
        /// </summary>
        public static byte[] Frame(EnumSinglechipCmd cmd, byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = Header;
            frame[1] = (byte)cmd;
            frame[2] = (byte)data.Length;
            data.CopyTo(frame, 3);
            // The checksum slot is still 0 when CmdHelper.Sum runs over the whole frame. A command
            // 02 with no data becomes AA 02 00 followed by that checksum.
            frame[frame.Length - 1] = CmdHelper.Sum(frame);
            return frame;
        }

        internal override List<byte[]> Send()
        {
            return new List<byte[]> { Frame(Cmd, Data) };
        }

        internal override bool Check(List<byte> buf)
        {
            return PreHandleResponse(buf, SendLength, ReceiveLength) == EnumDeviceResponseResult.Right;
        }

        internal override T Handle(List<byte> buf)
        {
            // Skips the header, command and length bytes and drops the trailing checksum.
            return Parse(buf.Skip(3).Take(ReplyDataLength).ToArray());
        }

        /// <summary>
        /// 解析回复数据
        /// </summary>
        internal abstract T Parse(byte[] data);

        /// <summary>
        /// 同指令码、同长度且校验和正确的帧为合法回复
        /// </summary>
        public override EnumDeviceResponseResult PreHandleResponse(List<byte> responseBuf, int sendLength, int receiveLength)
        {
            // Too few bytes is reported as Default rather than as an error, and bytes beyond
            // receiveLength are not examined.
            if (responseBuf == null || responseBuf.Count < receiveLength)
            {
                return EnumDeviceResponseResult.Default;
            }
            bool right = responseBuf[0] == Header
                && responseBuf[1] == (byte)Cmd
                && responseBuf[2] == ReplyDataLength
                && responseBuf[receiveLength - 1] == CmdHelper.Sum(responseBuf.Take(receiveLength).ToArray());
            return right ? EnumDeviceResponseResult.Right : EnumDeviceResponseResult.Default;
        }
    }

    /// <summary>
    /// 发送指令：回复 AA 指令码 01 状态 校验和，状态 00 为执行成功
    /// </summary>
    public class SinglechipSendCmd : BaseSinglechipCmd<bool>
    {
        public SinglechipSendCmd(EnumSinglechipCmd cmd, params byte[] data) : base(cmd, data)
        {
        }

        internal override int ReplyDataLength => 1;

        internal override bool Parse(byte[] data)
        {
            // Any non-zero status counts as failure.
            return data[0] == 0x00;
        }
    }

    /// <summary>
    /// 读取指令（或主动上报帧的监听）：回复数据长度固定，由 parse 解析
    /// </summary>
    public class SinglechipReadCmd<T> : BaseSinglechipCmd<T>
    {
        private readonly int replyDataLength;
        private readonly Func<byte[], T> parse;

        public SinglechipReadCmd(EnumSinglechipCmd cmd, int replyDataLength, Func<byte[], T> parse) : base(cmd)
        {
            // A reply must carry exactly replyDataLength data bytes, and parse receives that many.
            this.replyDataLength = replyDataLength;
            this.parse = parse;
        }

        internal override int ReplyDataLength => replyDataLength;

        internal override T Parse(byte[] data)
        {
            return parse(data);
        }
    }
}
