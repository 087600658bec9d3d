/*
 * Defines the contract every pan-tilt serial command follows, and how a reply is found in the
 * shared receive buffer. Subclasses supply packet sizes, timeout, frame check, parsing and the
 * bytes to send. The base class slides a ReceiveLength window across the buffer owned by the
 * serial helper, takes the first window that Check accepts, removes those bytes and hands them to
 * Handle. BaseCmdExtended fixes the common 7-byte send and receive framing, a 500 ms timeout and a
 * single reply package. It also sorts a reply into an echo of the sent bytes, a not-supported
 * frame, a failure frame or ordinary data.
 */
using System.Collections.Generic;
using System.Linq;
using PanTilt.Entities;
using PanTilt.Enums;
namespace PanTilt.Cmds
{
    /// <summary>
    /// 云台控制板命令基类对象，包含指令发送、返回
    /// </summary>
    public abstract class BaseCmd<T>
    {
        /// <summary>
        /// 异步执行 不等待命令执行成功就返回
        /// </summary>
        internal abstract bool Async
        {
            // When true, SerialPortHelper.SendCmd neither checks nor sets its pending-reply flag,
            // so the command can go out while another synchronous reply is still awaited.
            get;
        }
        /// <summary>
        /// 命令执行需要接收几组数据
        /// </summary>
        internal abstract int ReceivePackageCount
        {
            // SendAndWaitForResponse counts successful CheckAndHandle calls and advances to the
            // next send package only after this many replies have been matched.
            get;
        }
        /// <summary>
        /// 识别包长
        /// </summary>
        internal abstract int ReceiveLength
        {
            // Width of the window FindAndRemove slides over the receive buffer; zero means no
            // reply is expected and CheckAndHandle succeeds at once.
            get;
        }
        /// <summary>
        /// 发送命令长度
        /// </summary>
        internal abstract int SendLength
        {
            get;
        }
        /// <summary>
        /// 超时
        /// </summary>
        internal abstract int Timeout
        {
            // Milliseconds SendAndWaitForResponse keeps polling for a reply after each write
            // before it retries or gives up.
            get;
        }
        /// <summary>
        /// 指令重复次数
        /// </summary>
        internal virtual int RepeatCount { get; set; } = 1;

        /// <summary>
        /// 检测是否为合法回复
        /// </summary>
        /// <param name="buf">接收到数据</param>
        internal abstract bool Check( List<byte> buf);
        /// <summary>
        /// 对返回数据进行解析
        /// </summary>
        /// <param name="buf">接收到的数据</param>
        /// <returns>返回信息</returns>
        internal abstract T Handle(List<byte> buf);

        /// <summary>
        /// 得到指令，仅仅用于构造命令 ，发送1-2次的时候调用
        /// </summary>
        /// <returns>待发送命令</returns>
        internal abstract List<byte[]> Send();
        /// <summary>
       /// 校验前期收到的响应数据 （回复正确 回复错误 回复失败 回复数据截断）
       ///  
        /// </summary>
        /// <param name="responseBuf">接收到的数据</param>
        /// <param name="sendLength">发送数据长度</param>
        /// <param name="receiveLength">预期回复数据长度</param>
        /// <returns>合法数据/错误数据/普通数据</returns>
        public abstract EnumDeviceResponseResult PreHandleResponse(List<byte> responseBuf, int sendLength, int receiveLength);

        /// <summary>
        /// 检测是否为合法回复并解析数据
        /// </summary>
        /// <param name="buf">串口接收到的原始数据</param>
        /// <param name="result">返回值</param>
        /// <returns>是否为合法回复</returns>
        internal bool CheckAndHandle(object olock, List<byte> buf, out T result)
        {
            result = default(T);
            // With no reply expected the command counts as matched straight away, so Handle must
            // accept a null buffer here.
            if (ReceiveLength == 0)//无返回
            {
                result = Handle(null);
                return true;
            }
            // Any exception from the search or from Handle is swallowed; the call then reports
            // false and result stays default.
            try
            {
                // The matched bytes are removed from the buffer, so neither a later poll nor a
                // passive listener can match the same reply twice.
                List<byte> targetBuf = FindAndRemove(olock, buf);
                if (targetBuf != null  && targetBuf.Count >0)
                {
                    result = Handle(targetBuf);
                    return true;
                }
            }
            catch
            {

            }
            return false;

        }
        /// <summary>
        /// 找到合法数据并移除
        /// </summary>
        /// <param name="olock"></param>
        /// <param name="buf"></param>
        /// <returns></returns>
        private List<byte> FindAndRemove(object olock, List<byte> buf)
        {
            // An empty buffer returns null without taking the lock.
            if (buf.Count == 0)
            {
                return null;
            }
            int findIndex = -1;
            List<byte> targetBuf = null;
            // This is the lock SerialPortHelper holds while appending received bytes, so the
            // receive thread cannot change the buffer between the scan and the removal.
            lock (olock)
            {
                //查找目标数据下标
                for (int i = 0; i <= buf.Count - ReceiveLength; i++)
                {
                    // Each candidate is a copy of ReceiveLength bytes starting at i. For example,
                    // with 10 buffered bytes and ReceiveLength 7, offsets 0 to 3 are tried and the
                    // first accepted one wins. With fewer than ReceiveLength bytes buffered, no
                    // offset is tried.
                    List<byte> bufTarget = buf.Skip(i).Take(ReceiveLength).ToList();
                    if (Check(bufTarget))
                    {
                        targetBuf = bufTarget;
                        findIndex = i;
                        break;
                    }
                }
                //移除
                if (findIndex != -1)
                {
                    // Only the matched frame is removed; bytes before it, such as partial or
                    // unrelated frames, stay in the buffer for later searches.
                    buf.RemoveRange(findIndex, ReceiveLength);
                }
            }
            return targetBuf;
        }
    }
    /// <summary>
    /// 扩展基类 专门用于实际通信指令
    /// </summary>
    public abstract class BaseCmdExtended<T>:BaseCmd<T>
    {
       
        /// <summary>
        /// 发送的数据
        /// </summary>
        internal List<byte> SendBuf
        {
            get;
            set;
        }
        /// <summary>
        /// Commands built on this class are always sent synchronously and hold the serial helper's
        /// pending-reply flag until answered.
        /// </summary>
        internal override bool Async=>false;

       
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 7;

        internal override int SendLength => 7;
      
        internal override int Timeout => 500;
        /// <summary>
        /// -2 means no address was passed, so the head address currently stored in
        /// CommonParamConstant is used; any other value, such as 3, is used as given.
        /// </summary>
        public BaseCmdExtended(int add = -2)
        {
            Add = add == -2 ? CommonParamConstant.Add : add;
        }
        /// <summary>
        /// 当前云台轴对应编号
        /// </summary>
        internal int Add
        {
            get;
            set;
        }
        /// <summary>
        /// 校验前期收到的响应数据 （回复正确 回复错误 回复失败 回复数据截断）
        /// </summary>
        /// <param name="responseBuf">接收到的数据</param>
        /// <param name="sendLength">发送数据长度</param>
        /// <param name="receiveLength">预期回复数据长度</param>
        /// <returns>合法数据/错误数据/普通数据</returns>
        public override EnumDeviceResponseResult PreHandleResponse(List<byte> responseBuf, int sendLength = 7, int receiveLength = 7)
        {
            //未知数据
            if (responseBuf == null || responseBuf.Count < receiveLength)
            {
                // With the default receiveLength of 7, this guard ensures bytes 0 to 6 exist for
                // the comparisons below.
                return EnumDeviceResponseResult.Default;
            }

            //原发送命令
            if (SendBuf != null)
            {
                // Echo check: a reply whose first seven bytes equal the sent command is classed
                // Right. A sent buffer shorter than sendLength skips this check.
                if (SendBuf?.Count >= sendLength)//避免截断错误
                {
                    bool isRight = true;
                    for (int i = 0; i < 7; i++)
                    {
                        isRight = isRight && (SendBuf[i] == responseBuf[i]);
                    }
                    if (isRight)
                    {
                        return EnumDeviceResponseResult.Right;
                    }
                }
            }
            //版本不支持
            if (responseBuf[0] == 0xFF
                && responseBuf[2] == 0xFF
                && responseBuf[3] == 0xFF
                && responseBuf[4] == 0xFF
                && responseBuf[5] == 0xFF
                )
            {
                // Byte 0 and bytes 2 to 5 are all 0xFF; byte 1 is not examined.
                return EnumDeviceResponseResult.Wrong;
            }
            //失败
            if (responseBuf[0] == 0xFF
                && responseBuf[2] == 0xEE
                && responseBuf[3] == 0xEE
                && responseBuf[4] == 0xEE
                && responseBuf[5] == 0xEE
                )
            {
                // Same layout as above but with 0xEE in bytes 2 to 5, which is classed Fail.
                return EnumDeviceResponseResult.Fail;
            }
            // Anything else, including ordinary data frames, is Default, which
            // ListenAngleReturnFeedback.Handle still goes on to parse.
            return EnumDeviceResponseResult.Default;
        }
    }
}
