/*
 * Owns the serial port and a shared receive buffer, and runs one request-reply exchange at a time.
 * The DataReceived handler appends bytes to receiveDatas under olock. SendCmd writes each package
 * the command supplies, and SendAndWaitForResponse polls the buffer every 10 ms through the
 * command's CheckAndHandle until a matching frame is removed or the timeout passes. The waitReply
 * flag marks a pending synchronous reply: setting it clears the buffer, another synchronous
 * command is refused while it is set, and while it is clear incoming bytes go to PassiveCmd
 * instead. Open must succeed before sending.
 */
using PanTilt.Cmds;
using PanTilt.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PanTilt.Core
{
    /// <summary>
    /// 串口指令通信工具类
    /// 
    /// </summary>
    internal class SerialPortHelper
    {
        /// <summary>
        /// 日志信息输出
        /// </summary>
        private Action<string> WriteLogAction;
        /// <summary>
        /// 波特率默认9600
        /// </summary>
        public int BaudRate { get; set; } = 9600;

        /// <summary>
        /// 数据位默认8
        /// </summary>
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// 串口资源对象
        /// </summary>
        SerialPort serialPort;

        /// <summary>
        /// 接收缓存
        /// </summary>
        List<byte> receiveDatas = new List<byte>();

        /// <summary>
        /// 串口操作锁，由于Thread.SpinLock自旋锁开销较大比Mounitor重量级锁（系统内核中间件中）没有好处 所以使用Mounitor重量级锁
        /// </summary>
        private readonly object olock = new object();

        /// <summary>
        /// 记录距上次接收数据的时长，超过3秒未收到数据则清空接收缓存
        /// </summary>
        private readonly Stopwatch stopwatch_DataReceived = new Stopwatch();
        /// <summary>
        /// 是否等待回应
        /// </summary>
        private bool _waitReply;
        internal SerialPortHelper(Action<string> writeLog)
        {
            WriteLogAction = writeLog;
        }
        public void WriteLog(string msg)
        {
            WriteLogAction?.Invoke(msg);
        }
        public Parity Parity
        {
            get;
            set;
        }

        
        public bool IsOpen => (serialPort?.IsOpen) == true;
        public DateTime LastSendTime
        {
            get;
            set;
        }
        /// <summary>
        /// Setting it true empties the buffer under olock and stamps LastSendTime, so leftover
        /// bytes from earlier traffic cannot be taken as this command's reply. Setting it false
        /// leaves the buffer as it is.
        /// </summary>
        bool waitReply
        {
            get
            {
                return _waitReply;
            }
            set
            {
                if (value)
                {
                    lock (olock)
                    {
                        receiveDatas.Clear();
                    }
                    LastSendTime = DateTime.Now;
                }
                _waitReply = value;
            }
        }
        /// <summary>
        /// Called from the receive handler with the lock and buffer whenever no reply is awaited;
        /// the manager registers its angle and preset listeners here.
        /// </summary>
        internal Action<object, List<byte>> PassiveCmd;
        /// <summary>
        /// 通过指定的串口名称打开串口
        /// </summary>
        /// <param name="portName">要打开的串口名称</param>
        internal async Task<bool> Open(string portName,int baudRate, int timeout = 1000)
        {
            //创建取消任务令牌
            CancellationTokenSource cts = new CancellationTokenSource();
            // The open runs on the pool so a hanging driver cannot block past the timeout. The
            // cancel token stops a task that has not started, and closes a port opened too late.
            Task<bool> task = Task.Run(() =>
            {
                try
                {
                    lock (olock)
                    {
                        receiveDatas.Clear();
                    }
                    this.BaudRate = baudRate;
                    // The 500 ms write timeout bounds each Write in SendAndWaitForResponse, where
                    // a TimeoutException is caught and turned into failure.
                    serialPort = new SerialPort(portName, BaudRate, Parity, DataBits)
                    {
                        ReadTimeout = 500,
                        WriteTimeout = 500
                    };

                    SerialPort opening = serialPort;
                    opening.Open();
                    if (cts.IsCancellationRequested)
                    {
                        // The caller was already told the open failed.
                        opening.Close();
                        return false;
                    }
                    // The handler is attached only after the open is confirmed, so a port closed
                    // for opening late never feeds the buffer.
                    opening.DataReceived += SerialPort_DataReceived;
                    return true;

                }
                catch (Exception e)
                {
                    WriteLog("打开串口失败：" + e.Message);
                    return false;
                }

            }, cts.Token);
            // Whichever finishes first decides the result. For example, with timeout 1000, a
            // driver that needs 1500 ms to open yields false here, and the late task then closes
            // its own port.
            if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
            {
                return task.Result;
            }
            cts.Cancel();//取消任务执行
            // Releases whatever port object the task has assigned so far.
            this.Close();
            return false;

        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        internal void Close()
        {

            try
            {
                if (serialPort != null)
                {
                    serialPort?.Close();
                    serialPort?.Dispose();
                    // Clearing the flag lets the next synchronous command pass the pending-reply
                    // check.
                    waitReply = false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to close the serial port", e);
            }
        }

        /// <summary>
        /// 发送指令并读取返回结果
        /// </summary>
        /// <param name="cmd">要发送的指令</param>
        /// <returns>执行结果：是否成功及解析出的返回值</returns>
        internal async Task<Result<T>> SendCmd<T>(BaseCmd<T> cmd)
        {
            // A synchronous command sent while another reply is pending fails at once without
            // writing anything.
            if (!cmd.Async && waitReply)
            {
                return await Task.Run(() => new Result<T>(false));
            }
            if (serialPort?.IsOpen != true)
            {
                // A port found closed is released and the call fails.
                this.Close();
                return await Task.Run(() => new Result<T>(false));
            }
            if (!cmd.Async)
            {
                waitReply = true;
            }
            return await Task.Run(() =>
            {
                int sendPackagesIndex = 0;
                List<byte[]> sendPackages = cmd.Send();
                T result = default(T);

                // Packages go out in order, and SendAndWaitForResponse advances sendPackagesIndex
                // only after the expected replies arrive; for example, two packages need two
                // successful rounds.
                while (serialPort?.IsOpen == true && sendPackagesIndex < sendPackages.Count)
                {
                    if (!SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, sendPackages, ref sendPackagesIndex, out result))
                    {
                        if (!cmd.Async)
                        {
                            waitReply = false;
                        }
                        return new Result<T>(false, result);
                    }
                }
                // Synchronous commands, and SendStop in either mode, release the pending-reply
                // flag on success.
                if(!cmd.Async||cmd is SendStop)
                {
                    waitReply = false;
                }
                return new Result<T>(true, result);

            });

        }
        /// <summary>
        /// 发送指令等待返回 同一时刻保证只有一个指令，支持静默命令和非静默命令
        /// 保证发送完整数据，只有接收到完整目标指令才返回
        /// </summary>
        /// <typeparam name="T">返回的值得类型</typeparam>
        /// <param name="cmd">发送的指令</param>
        /// <param name="timeout">响应结果的超时时间</param>
        /// <param name="repeatCount">发送次数</param>
        /// <param name="sendPackages">发送指令包（一次发送多包）</param>
        /// <param name="sendPackagesIndex">当前发送包的序号</param>
        /// <param name="result">执行返回值</param>
        /// <returns></returns>

        private bool SendAndWaitForResponse<T>(BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
        {

            WriteLog("进入发送逻辑");
            if (serialPort == null || !serialPort.IsOpen)
            {
                WriteLog("串口异常 无法发送");
                this.Close();
                result = default(T);
                return false;
            }

            try
            {
                //发送指令
                byte[] sendBytes = sendPackages[sendPackagesIndex];
                // One package per call; the index moves on only after a matched reply, so a resend
                // writes the same package again.
                serialPort.Write(sendBytes, 0, sendBytes.Length);
                WriteLog("发送：" + BitConverter.ToString(sendBytes));

            }
            catch (TimeoutException e)
            {
                WriteLog("超时异常:" + e.Message);
                //超时
                result = default;
                return false;
            }
            catch (Exception e)
            {
                WriteLog("串口发送异常:" + e.Message);
                //其他异常  
                result = default;
                return false;
            }

            //等待设备回复
            DateTime startTime = DateTime.Now;
            int index = 0;
            try
            {
                //首先循环超时时间以内 
                while (true)
                {
                    // Each poll gives the receive thread time to append; CheckAndHandle takes
                    // olock itself for the search.
                    System.Threading.Thread.Sleep(10);
                    if (cmd.CheckAndHandle(olock, this.receiveDatas, out result))
                    {
                        index++;
                        // With ReceivePackageCount 1, the first matched frame completes the
                        // current package.
                        if (index >= cmd.ReceivePackageCount)
                        {
                            //完整发送1包 继续第二包
                            sendPackagesIndex++;
                            //返回执行结果
                            return true;
                        }
                    }

                    if (serialPort?.IsOpen != true)
                    {
                        break;
                    }
                    // Time is measured from the end of the write; for BaseCmdExtended's 500 ms
                    // this allows roughly 50 polls.
                    if ((DateTime.Now - startTime).TotalMilliseconds >= timeout)
                    {
                        break;
                    }
                }
            }
            catch
            {
                result = default(T);
                return false;
            }
            // Each retry rewrites the current package and waits the full timeout again; a
            // RepeatCount of 1 or 0 means no retry.
            if (repeatCount > 1//允许发送两次及以上
                )
            {
                //继续发送
                return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);
            }
            else
            {
                // result is the default left by the last unmatched CheckAndHandle call.
                return false;
            }

        }
        /// <summary>
        /// 串口接收数据逻辑方法
        /// </summary>
        /// <param name="sender">数据发送对象</param>
        /// <param name="e">串口操作返回的事件参数信息</param>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var serialPort = (SerialPort)sender;
            // Only bytes the driver has already buffered are read; a closed port reads nothing.
            var readCount = serialPort.IsOpen ? serialPort.BytesToRead : 0;
            if (readCount > 0)
            {
                var receiveBytes = new byte[readCount];
                readCount = serialPort.Read(receiveBytes, 0, readCount);
                Array.Resize(ref receiveBytes, readCount);
                lock (olock)
                {
                    // The stopwatch is first started below, so the first batch never clears; after
                    // that, a gap of over 3 s drops the stale buffer before appending.
                    if (stopwatch_DataReceived.ElapsedMilliseconds > 3000)
                    {
                        //如果3秒没控制回复 认为上条指令无回复
                        this.receiveDatas.Clear();
                    }
                    stopwatch_DataReceived.Restart();
                    WriteLog("接收：" + BitConverter.ToString(receiveBytes));
                    receiveDatas.AddRange(receiveBytes);
                }

                // Passive listeners run on this receive thread, only while no synchronous reply is
                // awaited, and search the same buffer under the same lock.
                if (!waitReply)
                {
                    PassiveCmd?.Invoke(olock, receiveDatas);

                }

            }

        }


    }
}
