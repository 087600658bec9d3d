using PanTilt.Cmds;
using PanTilt.Core;
using PanTilt.Entities;
using Singlechips.Cmds;
using Singlechips.Entities;
using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Singlechips
{
    /// <summary>
    /// 按键单击
    /// </summary>
    public delegate void ClickEvent();
    /// <summary>
    /// 串口连接状态变化
    /// </summary>
    public delegate void ConnectChangeEvent(string connectName, bool connected);
    /// <summary>
    /// 推扫完成
    /// </summary>
    public delegate void MeasureCompleteEvent(EnumGrabCompleteStatus status);

    /// <summary>
    /// FS2X 单片机（控制电路板）：串口指令见 Singlechips.Cmds，推扫完成和按键单击由单片机主动上报
    /// </summary>
    public class Singlechip
    {
        #region events
        public event ClickEvent Click;
        public event ConnectChangeEvent ConnectChange;
        public event MeasureCompleteEvent MeasureComplete;
        #endregion

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate { get; set; } = 115200;
        /// <summary>
        /// 当前串口名称
        /// </summary>
        public string PortName { get; private set; }
        /// <summary>
        /// 电路板信息，打开时读取
        /// </summary>
        public SinglechipInfo Info { get; private set; }
        public bool IsConnected => serialPort?.IsOpen == true && Info != null;

        SerialPortHelper serialPort;
        /// <summary>
        /// 串口监测：串口消失（拔出）或被关闭时通知连接断开
        /// </summary>
        Timer watcher;
        readonly SinglechipReadCmd<EnumGrabCompleteStatus> listenMeasureComplete = new SinglechipReadCmd<EnumGrabCompleteStatus>(EnumSinglechipCmd.MeasureComplete, 1, d => (EnumGrabCompleteStatus)d[0]);
        readonly SinglechipReadCmd<bool> listenClick = new SinglechipReadCmd<bool>(EnumSinglechipCmd.Click, 0, d => true);

        /// <summary>
        /// 打开串口并读取电路板信息，无回复时关闭串口返回 false
        /// </summary>
        public async Task<bool> Open(string portName)
        {
            Close();
            Info = null;
            serialPort = new SerialPortHelper(null) { PassiveCmd = OnPassiveCmd };
            if (!await serialPort.Open(portName, BaudRate, 3000))
            {
                return false;
            }
            var ret = await serialPort.SendCmd(new ReadDeviceInfo());
            if (!ret.Success)
            {
                serialPort.Close();
                return false;
            }
            Info = ret.Value;
            PortName = portName;
            watcher = new Timer(Watch, null, 500, 500);
            ConnectChange?.Invoke(portName, true);
            return true;
        }

        public void Close()
        {
            Interlocked.Exchange(ref watcher, null)?.Dispose();
            serialPort?.Close();
        }

        void Watch(object state)
        {
            if (serialPort?.IsOpen == true && SerialPort.GetPortNames().Contains(PortName))
            {
                return;
            }
            var w = Interlocked.Exchange(ref watcher, null);
            if (w != null)
            {
                w.Dispose();
                serialPort?.Close();
                ConnectChange?.Invoke(PortName, false);
            }
        }

        /// <summary>
        /// 主动上报：推扫完成、按键单击（事件在线程池中触发，处理函数可继续发送指令）
        /// </summary>
        void OnPassiveCmd(object olock, List<byte> buf)
        {
            while (listenMeasureComplete.CheckAndHandle(olock, buf, out EnumGrabCompleteStatus status))
            {
                Task.Run(() => MeasureComplete?.Invoke(status));
            }
            while (listenClick.CheckAndHandle(olock, buf, out _))
            {
                Task.Run(() => Click?.Invoke());
            }
        }

        Task<Result<T>> SendCmd<T>(BaseCmd<T> cmd)
        {
            return serialPort == null ? Task.FromResult(new Result<T>(false)) : serialPort.SendCmd(cmd);
        }

        async Task<bool> Send(EnumSinglechipCmd cmd, params byte[] data)
        {
            var ret = await SendCmd(new SinglechipSendCmd(cmd, data));
            return ret.Success && ret.Value;
        }

        #region reads
        public Task<Result<WaveLengthInfo>> ReadWaveLength()
        {
            return SendCmd(new ReadWaveLength());
        }
        public Task<Result<CaliberInfo>> ReadCaliberInfo()
        {
            return SendCmd(new SinglechipReadCmd<CaliberInfo>(EnumSinglechipCmd.ReadCaliberInfo, 8,
                d => new CaliberInfo { Motor_MaxSpeed = BitConverter.ToInt32(d, 0), Pitch = BitConverter.ToSingle(d, 4) }));
        }
        public Task<Result<EnumConnectionType>> ReadConnectionType()
        {
            return SendCmd(new SinglechipReadCmd<EnumConnectionType>(EnumSinglechipCmd.ReadConnectionType, 1, d => (EnumConnectionType)d[0]));
        }
        public Task<Result<EnumMotorMode>> ReadMotorMode()
        {
            return SendCmd(new SinglechipReadCmd<EnumMotorMode>(EnumSinglechipCmd.ReadMotorMode, 1, d => (EnumMotorMode)d[0]));
        }
        /// <summary>
        /// 激光测距 mm
        /// </summary>
        public Task<Result<float>> ReadLaserDistance()
        {
            return SendCmd(new SinglechipReadCmd<float>(EnumSinglechipCmd.ReadLaserDistance, 4, d => BitConverter.ToSingle(d, 0)));
        }
        /// <summary>
        /// 是否支持镜头参数（电动对焦、光圈）
        /// </summary>
        public async Task<bool> ReadLensParameters()
        {
            var ret = await SendCmd(new SinglechipReadCmd<bool>(EnumSinglechipCmd.ReadLensParameters, 1, d => d[0] == 1));
            return ret.Success && ret.Value;
        }
        #endregion

        #region sends
        public Task<bool> SendMotorMode(EnumMotorMode mode) => Send(EnumSinglechipCmd.SendMotorMode, (byte)mode);
        public Task<bool> SendConnectionType(EnumConnectionType type) => Send(EnumSinglechipCmd.SendConnectionType, (byte)type);
        public Task<bool> SendRestart() => Send(EnumSinglechipCmd.SendRestart);
        public Task<bool> SendReset() => Send(EnumSinglechipCmd.SendReset);
        public Task<bool> SendStop() => Send(EnumSinglechipCmd.SendStop);
        public Task<bool> SendMeasure() => Send(EnumSinglechipCmd.SendMeasure);
        public Task<bool> SendGrabParams(StructGrabParams grabParams) => Send(EnumSinglechipCmd.SendGrabParams,
            BitConverter.GetBytes(grabParams.AcquisitionFrameRate).Concat(BitConverter.GetBytes(grabParams.SpatialPixel)).Append(grabParams.SpatialBinning).ToArray());
        public Task<bool> SendLensCenterPosition() => Send(EnumSinglechipCmd.SendLensCenterPosition);
        public Task<bool> SendPreviewPosition() => Send(EnumSinglechipCmd.SendPreviewPosition);
        public Task<bool> SendLensFocusIncrease(short value) => Send(EnumSinglechipCmd.SendLensFocusIncrease, BitConverter.GetBytes(value));
        public Task<bool> SendLensFocusReduction(short value) => Send(EnumSinglechipCmd.SendLensFocusReduction, BitConverter.GetBytes(value));
        public Task<bool> SendLensFocusMax() => Send(EnumSinglechipCmd.SendLensFocusMax);
        public Task<bool> SendLensFocusMin() => Send(EnumSinglechipCmd.SendLensFocusMin);
        public Task<bool> SendLensApertureIncrease(byte value) => Send(EnumSinglechipCmd.SendLensApertureIncrease, value);
        public Task<bool> SendLensApertureReduction(byte value) => Send(EnumSinglechipCmd.SendLensApertureReduction, value);
        public Task<bool> SendLensApertureMax() => Send(EnumSinglechipCmd.SendLensApertureMax);
        public Task<bool> SendLaserAutofocus() => Send(EnumSinglechipCmd.SendLaserAutofocus);
        #endregion
    }
}
