/*
 * Singleton front end that drives one pan-tilt head over a serial port. It loads and saves the
 * head configuration, scans ports for heads, connects, and turns motion, preset and reset requests
 * into commands. Init must run first: it stores the config callbacks, loads the config, creates
 * the serial helper, starts a one-second status timer and registers the passive listener that
 * queues angle frames. Every command passes through SendCmdThreadSafe, which lets one command at a
 * time reach SerialPortHelper by taking the IsAvilale gate under lockObject. PositionReset reads
 * the angle queue to learn when the horizontal move has reached zero.
 */
using Newtonsoft.Json.Linq;
using PanTilt.Cmds;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Logs;
using PanTilt.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace PanTilt.Core
{
    public class PanTiltManager : ManagedSingleton<PanTiltManager>
    {
        //串口通信对象
        private SerialPortHelper serialPort;
        #region state

        /// <summary>
        /// Fires every second once Init has run; TimerCellback raises StatusChanged only while
        /// IsActive is true.
        /// </summary>
        private System.Timers.Timer StateVerifyTimer;
        bool IsPortOpen { get; set; }

        /// <summary>
        /// 判断串口是否开启
        /// </summary>
        public bool IsOpen => serialPort?.IsOpen == true;
        /// <summary>
        /// The argument is IsOpen; the event is raised by the status timer and by every Close call.
        /// </summary>
        public event EventHandler<bool> StatusChanged;
        protected virtual void OnStatusChanged(bool isOpen)
        {
            StatusChanged?.Invoke(this, isOpen);
        }

        #endregion

        #region 云台信息
        public AppConfigInfo AppConfig = new AppConfigInfo();
        public PanTiltBaseInfo CurrentPanTiltInfo { get; set; } = new PanTiltBaseInfo();
        /// <summary>
        /// One-based positions of the configured heads, rebuilt by GetPanTiltList; for example,
        /// three heads give 1, 2, 3. RefreshPanTilt and GetPanTilt take a zero-based index instead.
        /// </summary>
        public List<int> PanTiltList = new List<int>();
        /// <summary>
        /// 角度回传数据队列
        /// </summary>
        private ConcurrentQueue<object> angleReturnQueue = new ConcurrentQueue<object>();
        /// <summary>
        /// 发送命令锁
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// 当前是否可以发送命令
        /// </summary>
        private volatile bool IsAvilale = true;
        public void RefreshPanTilt(int index)
        {
            // An index past the end leaves the current head unchanged.
            if(index>= AppConfig.PanTiltBaseInfos.Count)
            {
                return;
            }
            CurrentPanTiltInfo = AppConfig.PanTiltBaseInfos[index];
            // The chosen head's address becomes the default for every command built afterwards
            // without an explicit address.
            CommonParamConstant.SetAdd(CurrentPanTiltInfo.Add);
        }
        /// <summary>
        /// 加入预设点
        /// </summary>
        /// <param name="PresetNunber">预设点编号</param>
        public void AddPreset(byte PresetNunber)
        {
            // The preset is recorded in the current head's info, and the whole config is saved
            // immediately.
            CurrentPanTiltInfo.AddPreset(PresetNunber);
            UpdateConfig();
        }
        /// <summary>
        /// 设置云台速度
        /// </summary>
        /// <param name="speed">速度</param>
        /// <exception cref="Exception">速度超出有效范围</exception>
        public void SetSpeed(double speed)
        {
            // A speed the vertical check accepts sets horizontal to it and vertical to half,
            // rounded to two decimals; for example, 9 gives 9 and 4.5. A speed only the horizontal
            // check accepts also halves for vertical, but caps it at 14; for example, 30 would
            // give 15, stored as 14. Anything else throws before the config is saved.
            if(SpeedHelper.VSpeedVerify(speed))
            {
                CurrentPanTiltInfo.HSpeedInfo.Speed = speed;
                CurrentPanTiltInfo.VSpeedInfo.Speed = Math.Round(speed / 2, 2);
            }
            else if(SpeedHelper.HSpeedVerify(speed))
            {
                CurrentPanTiltInfo.HSpeedInfo.Speed = speed;
                var v_speed = Math.Round(speed / 2, 2);
                CurrentPanTiltInfo.VSpeedInfo.Speed = v_speed >=14? 14 : v_speed;
            }
            else
            {
                throw new Exception("速度超出有效范围");
            }
            UpdateConfig();
        }
        #endregion

        #region 配置加载

        private Action<AppConfigInfo> SaveConfigAction { get; set; }
        private Func<AppConfigInfo> LoadConfigAction { get; set; }

        public void UpdateConfig()
        {
            // A save callback given to Init replaces ConfigManager completely.
            if (SaveConfigAction != null)
            {
                SaveConfigAction?.Invoke(AppConfig);
                return;
            }
            ConfigManager.SaveConfig(AppConfig);       
        }
        public void LoadConfig()
        {
            if (LoadConfigAction != null)
            {
                // A load callback's result replaces AppConfig as is. Without one, AppConfig is
                // replaced only when ConfigManager reports a successful load, so a failed load
                // keeps the current config.
                AppConfig = LoadConfigAction?.Invoke();
                return;
            }
            if (ConfigManager.LoadConfig(out AppConfigInfo local_appconfig))
            {
                AppConfig = local_appconfig;//成功加载到配置文件
            }

        }
        #endregion

        #region 串口获取云台列表
        /// <summary>
        /// 遍历所有串口，查找可连接的云台并加入配置
        /// </summary>
        /// <returns>云台序号列表</returns>
        public async Task<List<int>> GetPanTiltList()
        {
            // Each port name is opened in turn, probed with CommunicateWithDevice, then closed in
            // the finally block, so no port stays open after the scan.
            List<string> ConnectNameList = SerialPort.GetPortNames().ToList(); ;
            foreach (var PortName in ConnectNameList)
            {
                //尝试打开、

                if (await Open(PortName))
                {
                    try
                    {
                        var comunBack = await CommunicateWithDevice();
                        if (comunBack.Item1)//扫出新设备 加入配置
                        {
                            // A head already in the config keeps its stored info but takes the
                            // port it was found on; a new address gets a fresh entry with that
                            // port.
                            if (AppConfig.Contains(comunBack.Item2))
                            {
                                if (AppConfig.GetPanTilt(comunBack.Item2, out PanTiltBaseInfo basePt))
                                {
                                    basePt.PortName = PortName;
                                    AppConfig.Add(basePt);
                                }
                                else
                                {
                                    AppConfig.Add(new PanTiltBaseInfo { Add = (byte)comunBack.Item2, PortName = PortName });
                                }
                            }
                            else
                            {
                                AppConfig.Add(new PanTiltBaseInfo { Add = (byte)comunBack.Item2, PortName = PortName });
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        WriteLog($"与设备通信失败：" + e.Message);
                    }
                    finally
                    {
                        Close();
                    }
                }
            }
            // Generate runs once after all ports are scanned, and PanTiltList then numbers the
            // configured heads from 1; for example, two heads give [1, 2].
            AppConfig.Generate();
            int count = AppConfig.PanTiltBaseInfos.Count;
            PanTiltList =  Enumerable.Range(1, count).ToList();
            return PanTiltList;
        }
        public PanTiltBaseInfo GetPanTilt(int index)
        {
            // An index at or past the end returns null.
            if(AppConfig.PanTiltBaseInfos.Count> index)
            {
                return AppConfig.PanTiltBaseInfos[index];
            }
            return null;
        }
        /// <summary>
        /// 连接成功的云台端口
        /// </summary>
        public string ConnectName
        {
            get;
            internal set;
        }
        /// <summary>
        /// 当前连接状态
        /// </summary>
        public bool IsConnected
        {
            get;
            internal set;
        }
        #endregion
        #region 日志输出
        private Action<string> WriteLogAction
        {
            get;
            set;
        }
        private void WriteLog(string strMsg)
        {
            WriteLogAction?.Invoke(strMsg);
        }
        #endregion

        #region 回调事件


        public delegate void ConnectChangeEvent(string connectName, bool connected);
        public event ConnectChangeEvent ConnectChange;
        internal void OnConnectChange(string connectName, bool connected)
        {
            ConnectChange?.Invoke(connectName, connected);
        }
        public delegate void ClickEvent();
        public event ClickEvent Click;
        internal void OnClick()
        {
            Click?.Invoke();
        }
        #endregion

        #region 串口操作
        /// <summary>
        /// Must be called before Open, Connect or any command, since they use the serial helper
        /// created here. The callbacks are stored before LoadConfig so it can use them.
        /// </summary>
        public void Init(Action<String> writeLog, Action<AppConfigInfo> saveConfigAction, Func<AppConfigInfo> loadConfigAction)
        {
            this.SaveConfigAction = saveConfigAction;
            this.LoadConfigAction = loadConfigAction;

            this.LoadConfig();
            this.serialPort = new SerialPortHelper(writeLog);
            WriteLogAction = writeLog;
            //周期检测
            StateVerifyTimer = new System.Timers.Timer(1000);
            StateVerifyTimer.Elapsed += TimerCellback;
            //启动定时器
            StateVerifyTimer.Start();
            // Runs on the serial receive thread for bytes that arrive while no reply is awaited.
            // Angle frames are queued for PositionReset, at most 100 between resets; preset-status
            // frames are parsed and removed from the buffer but their result is discarded. The
            // listeners are built on each call, so they match the current head's address.
            serialPort.PassiveCmd = (olock, buf) =>
            {
                var ListenPresetPositionStatus = new ListenPresetPositionStatusReturnFeedback();//监听：向控制器发送查询命令后，控制器反馈的预置点状态
                var ListenAngle = new ListenAngleReturnFeedback();//监听：控制器对应开启反馈状态后，控制器周期发送的角度信息
                if (ListenAngle.CheckAndHandle(olock, buf,out BaseAngleInfo angleInfo) && angleReturnQueue.Count < 100)
                {
                    angleReturnQueue.Enqueue(angleInfo);
                }
                ListenPresetPositionStatus.CheckAndHandle(olock, buf, out PresetPositionStatusReturnFeedbackInfo presetPositionStatusReturnFeedbackInfo);
            };
        }
        /// <summary>
        /// 实时查询开启时 周期通知串口状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="e"></param>
        private async void TimerCellback(Object state, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so StatusChanged subscribers receive the
            // call there.
            if (IsActive)
            {
                this.OnStatusChanged(this.IsOpen);
            }
        }
        /// <summary>
        /// 通过串口依次访问云台通道1到3 尝试获取 云台水平角度
        /// </summary>
        /// <returns>true  串口存在，同时 云台反馈，以及反馈的通道号</returns>
        public async Task<(bool, int)> CommunicateWithDevice()
        {
            // Addresses 1, 2 and 3 are tried in order, each with a 2000 ms gate wait and a 500 ms
            // pause after a failure. The first address that answers the horizontal-angle read is
            // returned; if none answers, the result is (false, -1).
            for (int i = 0x01; i <= 0x03; i++)//依次访问通道 只要有一次成功 则返回true
            {

                ReadHAngle readH_Angle = new ReadHAngle(i);
                if ((await SendCmdThreadSafe(readH_Angle, 2000)).Success)
                {
                    return (true, i);
                }
                await Task.Delay(500);
            }
            return (false, -1);
        }
        /// <summary>
        /// 是否开启查询实时
        /// </summary>
        public bool IsActive
        {
            get;set;
        }
        /// <summary>
        /// 打开串口操作
        /// </summary>
        /// <param name="connectName">串口名称</param>
        /// <returns></returns>
        public async Task<bool> Open(string connectName, bool heartbeat = false, int baudRate = 9600,int timeout = 1000)
        {
            return await this.serialPort.Open(connectName, baudRate,timeout);
        }
        /// <summary>
        /// 关闭串口连接
        /// </summary>
        public void Close()
        {
            // The connection state is read before closing, so ConnectChange is raised only when a
            // connected head is dropped; StatusChanged is raised on every call.
            var isConnected = this.IsConnected;
            this.serialPort?.Close();
            this.OnStatusChanged(this.IsOpen);
            IsActive = false;
            if (isConnected)
            {
                IsConnected = false;
                this.OnConnectChange(this.ConnectName, this.IsConnected);
            }

        }

        /// <summary>
        /// 用于连接云台 
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Connect()
        {
            WriteLog($"进入连接 目标串口名称：{CurrentPanTiltInfo.PortName}");
            // When already connected, the method returns false without opening the port again.
            bool bRet = !IsConnected;
            if (bRet)
            {
                bRet = await Open(CurrentPanTiltInfo.PortName);
            }
            if (bRet)
            {
                //尝试通信
                WriteLog($"连接成功");
                await Task.Delay(200);
                //开启实时连接
                IsActive = true;
                // IsActive is set before the probe, so the status timer starts reporting the port
                // from here on.
                ConnectName = CurrentPanTiltInfo.PortName;
                IsConnected = true;
                // The probe result is discarded; the connection is judged only by the read below,
                // which is built with ReadHAngle's default argument.
                await CommunicateWithDevice();
                ReadHAngle readH_Angle = new ReadHAngle();
                Result<double> resultH_Angle = await SendCmdThreadSafe(readH_Angle, 2000);
                if (!resultH_Angle.Success)
                {
                    this.serialPort.Close();
                }
                // On failure, Close resets IsActive and raises no ConnectChange, because
                // IsConnected is already false; on success, ConnectChange reports true.
                IsConnected = resultH_Angle.Success;
                if (!IsConnected)
                {
                    Close();
                }
                else
                {
                    this.OnConnectChange(ConnectName, resultH_Angle.Success);
                }
                return IsConnected;
            }
            return false;
        }

        /// <summary>
        /// 同一时刻保证只存在一个发送命令
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmd"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private async Task<Result<T>> SendCmdThreadSafe<T>(BaseCmd<T> cmd, int timeout = 2000)
        {
            bool gateTaken = false;
            try
            {
                //等待上一个发送命令完全回应
                {
                    using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(timeout)))
                    {
                        // Polls every 50 ms until the gate is free or the timeout elapses. For
                        // example, a timeout of 2000 allows about 40 attempts before a failed
                        // Result is returned with nothing sent.
                        while (!cts.Token.IsCancellationRequested)
                        {
                            lock (lockObject)
                            {
                                if (IsAvilale)
                                {
                                    IsAvilale = false;
                                    gateTaken = true;
                                    break;
                                }
                            }
                            await Task.Delay(50);
                        }
                        if (cts.Token.IsCancellationRequested)
                        {
                            WriteLog($"等待状态更新超时，当前超时时间:{timeout}");
                            return new Result<T>(false);
                        }
                    }
                }
                // RepeatCount 0 makes SendAndWaitForResponse try each package once, with no resend
                // after a timeout.
                cmd.RepeatCount = 0;
                var result = await serialPort?.SendCmd<T>(cmd);
                // The gate stays closed for 400 ms after the reply, which spaces consecutive
                // commands apart.
                await Task.Delay(400);
                return result;

            }
            catch (Exception e)
            {
                // Exceptions from sending are logged and reported as failure; the finally block
                // still reopens the gate.
                WriteLog("SendCmdThreadSafe捕获异常：" + e.Message);
                return new Result<T>(false);
            }
            finally
            {
                // Only the caller that took the gate opens it again.
                if (gateTaken)
                {
                    IsAvilale = true;
                }
            }
        }
        #region 发送指令
        /// <summary>
        /// 控制云台同行速度运行
        /// </summary>
        /// <param name="enumDirection">方向类型 8方向+0方向(停止)</param>
        /// <returns></returns>
        public async Task<bool> MoveInDirection(EnumDirection enumDirection)
        {
            // Uses the current head's stored speeds, not CommonParamConstant's.
            SendMoveWithSpeed sendMoveWithSpeed = new SendMoveWithSpeed(new MoveWithSpeed
            {
                Direction = enumDirection, H_Speed = CurrentPanTiltInfo.HSpeedInfo.Speed, V_Speed = CurrentPanTiltInfo.VSpeedInfo.Speed
            });
            return (await SendCmdThreadSafe(sendMoveWithSpeed, 2000)).Success;
        }
        public async Task<bool> MoveInDirection(MoveWithSpeed moveWithSpeed)
        {
            SendMoveWithSpeed sendMoveWithSpeed = new SendMoveWithSpeed(moveWithSpeed);
            return (await SendCmdThreadSafe(sendMoveWithSpeed, 2000)).Success;
        }

        /// <summary>
        /// 云台运行急停
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Stop()
        {
            SendStop sendStop = new SendStop();
            return (await SendCmdThreadSafe(sendStop, 2000)).Success;
        }
        /// <summary>
        /// 预设点操作
        /// </summary>
        /// <param name="operation">预设点操作信息</param>
        /// <returns>成功与否</returns>
        public async Task<bool> Preset(PresetOperation operation)
        {
            SendPresetOperation sendPreset = new SendPresetOperation(operation);
            return (await SendCmdThreadSafe(sendPreset, 2000)).Success;
        }
        /// <summary>
        /// 重启云台
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Reboot()
        {
            SendReboot sendReboot = new SendReboot();
            return (await SendCmdThreadSafe(sendReboot, 2000)).Success;
        }
        /// <summary>
        /// 位置 归0操作
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PositionReset()
        {
            // The whole sequence runs on a pool thread. It switches feedback on, clears old
            // frames, moves horizontal to 0, waits up to 20 s for a frame reporting 0, then moves
            // vertical to 0.
            return await Task.Run(async () =>
             {
                 //先开角度反馈
                 await OpenAngleReturn(true);
                 // Frames queued before this move don't count.
                 angleReturnQueue.Clear();
                 bool ret1 = await SetHAngle(0);
                 (byte, byte) hByte = AngleHelper.ConvertUnsignedAngleToBytes(0);
                 using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                 {
                     while (!cancellationTokenSource.IsCancellationRequested)
                     {
                         if (angleReturnQueue.TryDequeue(out object response) && response != null)
                         {
                             if (response is BaseAngleInfo angleInfo && angleInfo.H_AngleByte == hByte.Item1 && angleInfo.L_AngleByte == hByte.Item2)
                             {
                                 cancellationTokenSource.Cancel();
                                 break;
                             }

                         }
                     }
                 }
                 // The vertical move is sent after the wait whether or not zero was reported
                 // within 20 s; the result is true only if both moves were acknowledged.
                 bool ret2 = await SetVAngle(0);
                 return ret1 && ret2;
             });
        }
        private async Task<bool> OpenAngleReturn(bool isEnable)
        {
            // Sends the command that starts periodic angle frames, which the passive listener
            // registered in Init then queues.
            SendAngleReturnOn SendAngleReturnOn = new SendAngleReturnOn(true);
            return (await SendCmdThreadSafe(SendAngleReturnOn, 2000)).Success;
        }
        private async Task<bool> SetHAngle(double HAngle)
        {
            // Uses CommonParamConstant's horizontal speed rather than the current head's speed
            // info.
            SendMoveToAngle sendMoveToAngle = new SendMoveToAngle(new MoveToAngle(EnumBaseAngleType.Horizontal, HAngle, CommonParamConstant.H_Speed));
            return (await SendCmdThreadSafe(sendMoveToAngle, 2000)).Success;
        }
        private async Task<bool> SetVAngle(double VAngle)
        {
            SendMoveToAngle sendMoveToAngle = new SendMoveToAngle(new MoveToAngle(EnumBaseAngleType.Vertical, VAngle, CommonParamConstant.V_Speed));
            return (await SendCmdThreadSafe(sendMoveToAngle, 2000)).Success;
        }
        /// <summary>
        /// 设置预设点速度
        /// </summary>
        /// <param name="presetNumber">预设点号</param>
        /// <param name="speed">水平预设点速度（经测试，范围可设置1到16.2）</param>
        /// <returns>true设置成功，false设置失败</returns>
        public async Task<bool> SetPresetSpeed(byte presetNumber, double speed)
        {
            // The same speed is applied to both axes of the preset.
            SendPresetSpeed sendPresetSpeed = new SendPresetSpeed(new PresetConfigInfo { H_Speed = speed, V_Speed = speed, PositionNum = presetNumber });
            return (await SendCmdThreadSafe(sendPresetSpeed, 2000)).Success;
        }
        #endregion
        #endregion
    }
}
