/*
 * Combines a line-scan camera and a serial controller board into one device object and coordinates
 * the two. The constructor forwards events from both. While an auto-exposure run is active, it
 * diverts camera frames into a private queue and mutes the grab and parameter events. The working
 * mode sets the camera trigger and also the motor mode and connection type sent to the board. In
 * the triggered modes, StartGrab sends grab parameters to the board, starts the camera, then sends
 * stop and measure, and a successful measure-complete from the board stops the camera.
 * AutoExposure free-runs the camera, samples the queued frames and scales exposure toward a target
 * signal.
 */
using Cameras;
using Cameras.Parms;
using Singlechips.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FS2XCameras
{
    /// <summary>
    /// Extends the base camera info with the serial port, version strings and motor data. MaxSpeed
    /// and Pitch are internal, so only this assembly can set them, and StartGrab reads them to cap
    /// the frame rate.
    /// </summary>
    public class FS2XCameraInfo : Cameras.CameraInfo
    {
        #region ports
        public string PortName { get; set; }
        #endregion

        #region version
        public string SoftwareVersion { get; set; }  //软件版本
        public string HardwareVersion { get; set; }
        #endregion

        #region motor
        internal int MaxSpeed { get; set; }  //电机最大速度 步/秒
        internal float Pitch { get; set; }  //推扫位移导轨螺距 mm
        #endregion
    }

    /// <summary>
    /// Controller board requests are asynchronous. Each one is wrapped in Task.Run and blocked on
    /// with GetAwaiter().GetResult(), so every public method here returns only after the board
    /// replies or fails.
    /// </summary>
    public class FS2XCamera
    {
        #region events
        public event GrabedDataEvent GrabedData;
        public event ConnectionLostEvent ConnectionLost;
        public event CameraOpenedEvent CameraOpened;
        public event CameraClosedEvent CameraClosed;
        public event GrabStartedEvent GrabStarted;
        public event GrabStoppedEvent GrabStopped;
        public event ParamChangedEvent ParamChanged;
        public event Singlechips.ClickEvent Click;
        #endregion

        #region properties
        /// <summary>
        /// True only when both references are set, the board reports connected and the camera
        /// reports open. A closed camera on a connected board counts as not open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (camera != null && singlechip != null)
                {
                    return singlechip.IsConnected && camera.IsOpen;
                }
                return false;
            }
        }
        /// <summary>
        /// Reflects the camera's grab state only, not whether the board is still running a
        /// measurement.
        /// </summary>
        public bool IsGrab 
        {
            get {
                if (camera != null)
                {
                    return camera.IsGrab;
                }
                return false;
            }
        }
        /// <summary>
        /// The constructor stores the caller's object itself, after writing the camera's connection
        /// method, sensor serial and sensor type into it. Changes made through this property are
        /// therefore seen by the caller too.
        /// </summary>
        public FS2XCameraInfo Info { get; set; }
        #endregion

        #region grab data list
        /// <summary>
        /// Filled by the camera's frame handler only while calcAutoExposure is true. AutoExposure
        /// replaces it with a new queue at the start of each round, so older frames are dropped.
        /// </summary>
        ConcurrentQueue<GrabData> grabDataQueue = new ConcurrentQueue<GrabData>();
        #endregion
        #region fields
        internal Camera camera;
        internal Singlechips.Singlechip singlechip;
        /// <summary>
        /// Cached mode. SetWorkingMode updates it only after the board accepts the change, and
        /// GetWorkingMode overwrites it with what the board reports.
        /// </summary>
        internal EnumWorkingMode workingMode;
        /// <summary>
        /// When true, frames go to grabDataQueue instead of GrabedData, and the GrabStarted,
        /// GrabStopped and ParamChanged events are not raised. AutoExposure sets it and clears it
        /// in its finally block.
        /// </summary>
        bool calcAutoExposure;
        #endregion

        #region private method
        /// <summary>
        /// Set by StartGrab. Cleared by StartGrab's finally block, by StopGrab and by a successful
        /// MeasureComplete from the board.
        /// </summary>
        bool grabFlag;

        /// <summary>
        /// 根据工作模式设置相机默认触发模式
        /// </summary>
        /// <param name="mode">工作模式</param>
        void SetTriggerModeByWorkingMode(EnumWorkingMode mode)
        {
            // Up to 3 attempts. In the triggered modes, success needs both the SetTriggerMode and
            // the SetTriggerActivation call, and the result is never reported to the caller.
            int num = 3;
            do
            {
                bool success;
                // Computer-cam and standalone put the camera on hardware trigger with a rising
                // edge, and computer-scan free-runs with the trigger off. An unknown mode fails
                // every attempt, so all three tries are spent without touching the camera.
                switch (mode)
                {
                    case EnumWorkingMode.CAM_COMPUTER_CAM:
                        {
                            success = camera.SetTriggerMode(EnumTriggerMode.TriggerModeOn);
                            success = success && camera.SetTriggerActivation(EnumTriggerActivation.RisingEdge);
                            break;
                        }
                    case EnumWorkingMode.CAM_COMPUTER_SCAN:
                        {
                            success = camera.SetTriggerMode(EnumTriggerMode.TriggerModeOff);
                            break;
                        }
                    case EnumWorkingMode.CAM_STANDALONE:
                        {
                            success = camera.SetTriggerMode(EnumTriggerMode.TriggerModeOn);
                            success = success && camera.SetTriggerActivation(EnumTriggerActivation.RisingEdge);
                            break;
                        }
                    default:
                        {
                            success = false;
                            break;
                        }
                }
                if (success)
                {
                    break;
                }
            } while (--num > 0);
        }

        /// <summary>
        /// 根据工作模式设置单片机模式
        /// </summary>
        /// <param name="mode">工作模式</param>
        bool SetMotorModeByWorkingMode(EnumWorkingMode mode)
        {
            // Only computer-scan selects the Motor mode, and both other modes send Ionly. The
            // board's reply is returned as is, and an unknown mode returns false without sending
            // anything.
            switch (mode)
            {
                case EnumWorkingMode.CAM_COMPUTER_CAM:
                    return Task.Run(() => singlechip.SendMotorMode(Singlechips.EnumMotorMode.Ionly)).GetAwaiter().GetResult();

                case EnumWorkingMode.CAM_COMPUTER_SCAN:
                    {
                        return Task.Run(() => singlechip.SendMotorMode(Singlechips.EnumMotorMode.Motor)).GetAwaiter().GetResult();
                    }
                case EnumWorkingMode.CAM_STANDALONE:
                    {
                        return Task.Run(() => singlechip.SendMotorMode(Singlechips.EnumMotorMode.Ionly)).GetAwaiter().GetResult();
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// 根据工作模式设置单片机串口模式
        /// </summary>
        /// <param name="mode">工作模式</param>
        bool SetConnectionTypeByWorkingMode(EnumWorkingMode mode)
        {
            // Both computer modes send the CAM connection type and standalone sends Standalone. An
            // unknown mode returns false without contacting the board.
            switch (mode)
            {
                case EnumWorkingMode.CAM_COMPUTER_CAM:
                    {
                        return Task.Run(() => singlechip.SendConnectionType(Singlechips.EnumConnectionType.CAM)).GetAwaiter().GetResult();
                    }
                case EnumWorkingMode.CAM_COMPUTER_SCAN:
                    {
                        return Task.Run(() => singlechip.SendConnectionType(Singlechips.EnumConnectionType.CAM)).GetAwaiter().GetResult();
                    }
                case EnumWorkingMode.CAM_STANDALONE:
                    {
                        return Task.Run(() => singlechip.SendConnectionType(Singlechips.EnumConnectionType.Standalone)).GetAwaiter().GetResult();
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取各采样点最大信号
        /// </summary>
        unsafe ushort[] GetSamplesMaxSignal(GrabData grabData)
        {
            // Values is read band by band: band j holds Samples consecutive elements starting at
            // element j*Samples, and each sample keeps its largest band value. Example with
            // Samples=3 and Bands=2: values [1,5,2, 4,0,9] give results [4,5,9]. Samples=0 returns
            // an empty array.
            ushort[] results = new ushort[grabData.Samples];
            fixed (byte* pValues = grabData.Values)
            {
                // Reused for every sample. With Bands=0 the sequence is empty and Max throws
                // InvalidOperationException.
                ushort[] bandValues = new ushort[grabData.Bands];
                // Octet reads one byte per element. Any other format reads 16-bit elements, so the
                // same element index is twice as far in bytes.
                if (grabData.PixelFormat == EnumPixelFormat.Octet)
                {
                    for (int i = 0; i < grabData.Samples; i++)
                    {
                        for (int j = 0; j < grabData.Bands; j++)
                        {
                            bandValues[j] = *(pValues + i + j * grabData.Samples);
                        }
                        results[i] = bandValues.Max();
                    }
                }
                else
                {
                    for (int i = 0; i < grabData.Samples; i++)
                    {
                        for (int j = 0; j < grabData.Bands; j++)
                        {
                            bandValues[j] = *((ushort*)pValues + i + j * grabData.Samples);
                        }
                        results[i] = bandValues.Max();
                    }
                }
            }
            return results;
        }
        #endregion

        /// <summary>
        /// Does not open or connect anything itself; it only wires the supplied camera and board
        /// together. Mode changes here are not sent to the hardware, so workingMode is only assumed
        /// until SetWorkingMode or GetWorkingMode is called.
        /// </summary>
        public FS2XCamera(EnumWorkingMode workingMode, FS2XCameraInfo Info, Singlechips.Singlechip singlechip, Camera camera)
        {
            this.workingMode = workingMode;
            this.singlechip = singlechip;
            this.camera = camera;
            Info.ConnectionMethod = camera.Info.ConnectionMethod;
            Info.SensorSN = camera.Info.SensorSN;
            Info.SensorType = camera.Info.SensorType;
            this.Info = Info;

            #region 转发相机事件
            // Frames go either to the auto-exposure queue or to subscribers, never to both.
            camera.GrabedData += (grabData) =>
            {
                if (calcAutoExposure)
                {
                    grabDataQueue.Enqueue(grabData);
                }
                else
                {
                    GrabedData?.Invoke(grabData);
                }
            };
            camera.CameraOpened += () => { CameraOpened?.Invoke(); };
            camera.CameraClosed += () => { CameraClosed?.Invoke(); };
            camera.GrabStarted += () => { if (!calcAutoExposure) GrabStarted?.Invoke(); };
            camera.GrabStopped += () => { if (!calcAutoExposure) GrabStopped?.Invoke(); };
            camera.ParamChanged += (paramType) => { if (!calcAutoExposure) ParamChanged?.Invoke(paramType); };
            camera.ConnectionLost += () => { ConnectionLost?.Invoke(); };
            #endregion
            #region 转发单片机事件
            singlechip.Click += () => { Click?.Invoke(); };
            // A board disconnect is reported as CameraClosed even if the camera itself stays open.
            // A reconnect raises nothing.
            singlechip.ConnectChange += (connectName, connected) =>
            {
                if (!connected)
                {
                    CameraClosed?.Invoke();
                }
            };
            // Only a Success status ends the grab: it stops the camera if it is grabbing and
            // clears grabFlag. Other statuses leave the camera running.
            singlechip.MeasureComplete += (status) =>
            {
                if (status == Singlechips.Enums.EnumGrabCompleteStatus.Success)
                {
                    if (camera?.IsGrab ?? false)
                    {
                        camera.StopGrab();
                    }
                    grabFlag = false;
                }
            };
            #endregion
        }

        /// <summary>
        /// Any exception from opening the camera or setting the trigger closes both the board and
        /// the camera before rethrowing. A trigger setting that only returns false does not throw,
        /// so it causes no cleanup.
        /// </summary>
        public void OpenCamera(params Cameras.IBaseParam[] parms)
        {
            try
            {
                camera.OpenCamera(parms);
                SetTriggerModeByWorkingMode(workingMode);
            }
            catch
            {
                Dispose();
                throw;
            }
        }
        public void CloseCamera()
        {
            camera.CloseCamera();
        }
        /// <summary>
        /// frameRate is in frames per second as sent to the board. lines becomes SpatialPixel, and
        /// sampleBinning becomes a byte, so values above 255 wrap (256 becomes 0).
        /// </summary>
        public void StartGrab(float frameRate, int lines, int sampleBinning, bool limitMaxFrameRate = false)
        {
            // Only zero is rejected. Negative values pass this check. The check runs before
            // grabFlag is touched.
            if (frameRate == 0 || lines == 0 || sampleBinning == 0)
            {
                throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.FILE_INVALID));
            }

            // grabFlag is cleared again when this method ends, also when it throws. It only stops
            // a second call that overlaps one still in progress.
            if (grabFlag)
            {
                return;
            }
            grabFlag = true;

            try
            {
                // In these modes the board drives the scan and the camera waits for hardware
                // triggers.
                if (workingMode == EnumWorkingMode.CAM_STANDALONE || workingMode == EnumWorkingMode.CAM_COMPUTER_CAM)
                {//单机模式和电脑-相机模式都发送参数启动推扫
                    // Example with MaxSpeed=2000, Pitch=5, PixelSize=10 and sampleBinning=2:
                    // 2000*5/200*1000/(10*2) = 2500, so a requested rate of 3000 is reduced to
                    // 2500. A PixelSize of 0 skips the cap.
                    if (limitMaxFrameRate && Info.PixelSize != 0)
                    {//限制相机最大采集速度
                        //电机最大移动速度 = 电机最大速度 * 螺距 / 200 * 1000 / 像素大小 / 像素合并
                        float autoGrabMaxSpeed = Info.MaxSpeed * Info.Pitch / 200 * 1000 / (Info.PixelSize * sampleBinning);
                        frameRate = Math.Min(autoGrabMaxSpeed, frameRate);
                    }
                    // The extra line only changes the SpatialPixel value sent to the board. The
                    // caller's lines count is not otherwise used.
                    if (camera.Info.SensorType == Cameras.EnumSensorType.M8)
                    {//M8多发波，添加一行
                        lines += 1;
                    }
                    bool checkSendGrabParams = Task.Run(() => singlechip.SendGrabParams(new StructGrabParams()
                    {
                        AcquisitionFrameRate = frameRate,
                        SpatialPixel = lines,
                        SpatialBinning = (byte)sampleBinning
                    })).GetAwaiter().GetResult();

                    // The camera has not been started at this point, so failing here leaves
                    // nothing to stop.
                    if (!checkSendGrabParams)
                    {
                        throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.READ_DATA));
                    }
                    // The order matters. Parameters go to the board first, then the camera is
                    // armed at the same rate and starts grabbing, and only then is the board told
                    // to stop and then measure. Measure is sent only if stop succeeded, and either
                    // failure stops the camera before throwing.
                    camera.SetAcquisitionFrameRate(frameRate);
                    camera.StartGrab();
                    bool checkSendStartStop = Task.Run(() => singlechip.SendStop()).GetAwaiter().GetResult();
                    bool checkSendStartMeasure = checkSendStartStop && Task.Run(() => singlechip.SendMeasure()).GetAwaiter().GetResult();

                    if (!checkSendStartStop || !checkSendStartMeasure)
                    {
                        camera.StopGrab();
                        throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.SEND_COMMAND_FAILED));
                    }
                }
                else if (workingMode == EnumWorkingMode.CAM_COMPUTER_SCAN)
                {//电脑-推扫模式
                    camera.StartGrab();
                }
            }
            finally
            {
                grabFlag = false;
            }
        }
        /// <summary>
        /// Stops the camera first, then tells the board to stop. The board's reply is ignored and
        /// grabFlag is cleared either way.
        /// </summary>
        public void StopGrab()
        {
            camera.StopGrab();
            Task.Run(() => singlechip.SendStop()).GetAwaiter().GetResult();
            grabFlag = false;
        }
        /// <summary>
        /// Closes the board connection before the camera. OpenCamera calls this on failure, so both
        /// are closed even when only the camera failed.
        /// </summary>
        public void Dispose()
        {
            singlechip.Close();
            camera.CloseCamera();
        }

        /// <summary>
        /// 自动曝光
        /// </summary>
        /// <param name="exposureTime">计算得到的曝光时间 μs</param>
        /// <param name="initExposureTime">初始校正曝光时间 μs</param>
        /// <param name="maxExposureTime">最大校正曝光时间 μs</param>
        /// <param name="targetSignalRatio">目标信号率 0.5~0.95</param>
        /// <param name="targetSignalToleranceRatio">目标信号量的 ±范围 0.05~0.3</param>
        /// <param name="grabLines">采集行数，计算 [grabLines] 行的采样点信号</param>
        /// <param name="timeout">自动曝光超时时间 ms</param>
        /// <returns>true 完成自动曝光，false 镜头回中失败</returns>
        public bool AutoExposure(out float exposureTime, float initExposureTime = 500, float maxExposureTime = 200000, float targetSignalRatio = 0.8f, float targetSignalToleranceRatio = 0.1f, int grabLines = 10, float timeout = 10 * 1000)
        {
            // Set first so the out value is defined even when lens centring fails and false is
            // returned.
            exposureTime = initExposureTime;
            if (!Task.Run(() => singlechip.SendLensCenterPosition()).GetAwaiter().GetResult())
            {
                return false;
            }
            // Out-of-range inputs are clamped, not rejected. For example, a ratio of 1.2 becomes
            // 0.95, a tolerance of 0.01 becomes 0.05 and 500 lines become 100.
            targetSignalRatio = Math.Min(0.95f, Math.Max(0.5f, targetSignalRatio));
            targetSignalToleranceRatio = Math.Min(0.3f, Math.Max(0.05f, targetSignalToleranceRatio));
            grabLines = Math.Min(100, Math.Max(1, grabLines));

            // One stopwatch covers the whole run. The timeout limits the total time over all
            // rounds, not each round.
            Stopwatch stopwatch = Stopwatch.StartNew();

            // The numeric value of the pixel format is used as a bit depth. Example: an enum value
            // of 12 gives a maximum of 4096. With the default ratios, the target is then 3276 and
            // the tolerance 409.6.
            EnumPixelFormat pixelFormat = camera.GetPixelFormat().Value;  //像素格式
            ExposureTime exposureTimeLimit = camera.GetExposureTime();  //曝光时间限制
            TriggerMode triggerMode = camera.GetTriggerMode();  //触发模式
            AcquisitionFrameRate frameRate = camera.GetAcquisitionFrameRate();

            // 位数采集最大信号
            double pixelFormatMaxSignal = Math.Pow(2, (int)pixelFormat);
            // 目标信号量
            ushort targetSignal = (ushort)(pixelFormatMaxSignal * targetSignalRatio);
            // 信号容许的最小误差
            double toleranceSignal = pixelFormatMaxSignal * targetSignalToleranceRatio;

            // Set before the grab starts so that the start event and the first frames are already
            // diverted.
            calcAutoExposure = true;
            try
            {
                //关闭触发，开始采集
                camera.SetTriggerMode(EnumTriggerMode.TriggerModeOff);
                camera.StartGrab();
                bool adjustAgain = false;
                do
                {
                    // Each round applies the current estimate and runs at the camera's highest
                    // allowed rate, so the required frames arrive as fast as possible.
                    camera.SetExposureTime(exposureTime);
                    camera.SetAcquisitionFrameRate(camera.GetAcquisitionFrameRate().Max);

                    //采集数据，每行取最亮的40%采样点的最大信号值
                    grabDataQueue = new ConcurrentQueue<GrabData>();//重置数据采集队列
                    List<ushort> signals = new List<ushort>();
                    while (true)
                    {
                        if (grabDataQueue.TryDequeue(out GrabData grabData))
                        {
                            ushort[] samplesMaxSignals = GetSamplesMaxSignal(grabData);
                            // The 40% is truncated. For example, 1024 samples give 409 values per
                            // frame. With fewer than 3 samples the capacity is 0, the loop breaks
                            // after the first frame with no signals, and the run ends without
                            // changing the estimate.
                            int capacity = (int)(samplesMaxSignals.Length * 0.4);
                            signals.AddRange(samplesMaxSignals.AsParallel().OrderByDescending(i => i).Take(capacity));
                            // Sampling ends once grabLines frames' worth of values are collected,
                            // for example 409*10 = 4090.
                            if (signals.Count >= capacity * grabLines)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // An empty queue is polled every 10 ms until a frame arrives or the
                            // timeout passes.
                            Thread.Sleep(10);
                        }
                        // A timeout ends sampling even if fewer frames than requested arrived. The
                        // values gathered so far are still used.
                        if (stopwatch.ElapsedMilliseconds > timeout)
                        {
                            break;
                        }
                    }
                    // If no frame arrived before the timeout, the estimate stays as it was and adjustAgain
                    // keeps its previous value.
                    if (signals.Count > 0)
                    {
                        //采样后排序取大头的50%计算平均值
                        double sampleSignal = signals.AsParallel().OrderByDescending(i => i).Take((int)(signals.Count * 0.5)).Average(i => i);
                        // The top-half average is floored at the tolerance signal. This keeps a
                        // dark frame from dividing by zero, and it limits each step to at most
                        // target/tolerance. Example: sample 1638, target 3276 and 500 µs give 1000
                        // µs. A sample of 0 is floored to 409.6 and gives about 3999 µs.
                        sampleSignal = Math.Max(sampleSignal, toleranceSignal);
                        exposureTime = (float)(targetSignal * exposureTime / sampleSignal);
                        // Another round runs only while the new estimate stays strictly between
                        // the camera's minimum exposure and maxExposureTime, and the measured
                        // signal missed the target by more than the tolerance.
                        adjustAgain = exposureTime > exposureTimeLimit.Min && exposureTime < maxExposureTime && Math.Abs(targetSignal - sampleSignal) > toleranceSignal;
                    }
                } while (adjustAgain && stopwatch.ElapsedMilliseconds < timeout);

                // The final value is clamped to the range from the camera minimum to
                // maxExposureTime. If maxExposureTime is below the camera minimum, the minimum
                // wins because it is applied last.
                exposureTime = Math.Max(Math.Min(exposureTime, maxExposureTime), exposureTimeLimit.Min);
            }
            finally
            {
                // The trigger mode, the exposure and the frame rate read before the run are put
                // back, also when a camera call in the run throws. The computed value is only
                // returned through exposureTime and is not applied to the camera.
                camera.StopGrab();
                camera.SetTriggerMode(triggerMode.Value);
                camera.SetExposureTime(exposureTimeLimit.Value);
                camera.SetAcquisitionFrameRate(frameRate.Value);
                stopwatch.Stop();

                calcAutoExposure = false;
            }
            // Also returns true when the timeout passes with no frames. In that case exposureTime
            // is the initial value clamped to the limits above.
            return true;
        }
        /// <summary>
        /// Returns the board's reply. The camera and the cached mode are not changed.
        /// </summary>
        public bool SetReset()
        {
            return Task.Run(() => singlechip.SendReset()).GetAwaiter().GetResult();
        }
        public bool SetRestart()
        {
            return Task.Run(() => singlechip.SendRestart()).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Reads the mode from the board, so the value reflects the hardware rather than the cache.
        /// </summary>
        public EnumWorkingMode GetWorkingMode()
        {
            EnumWorkingMode result = workingMode;
            // If the connection type or the motor mode cannot be read, the cached mode is kept.
            // Any non-Standalone type is resolved through the motor mode: Ionly maps to
            // computer-cam, anything else to computer-scan.
            var checkConnectionType = Task.Run(() => singlechip.ReadConnectionType()).GetAwaiter().GetResult();
            if (checkConnectionType.Success)
            {
                if (checkConnectionType.Value == Singlechips.EnumConnectionType.Standalone)
                {
                    result = EnumWorkingMode.CAM_STANDALONE;
                }
                else
                {
                    var checkMotorMode = Task.Run(() => singlechip.ReadMotorMode()).GetAwaiter().GetResult();
                    if (checkMotorMode.Success)
                    {
                        result = checkMotorMode.Value == Singlechips.EnumMotorMode.Ionly ? EnumWorkingMode.CAM_COMPUTER_CAM : EnumWorkingMode.CAM_COMPUTER_SCAN;
                    }
                }
            }
            // Overwriting the cache means the next SetWorkingMode call compares against the mode
            // the board reported.
            workingMode = result;
            return result;
        }
        public bool SetWorkingMode(EnumWorkingMode mode)
        {
            // Compared against the cached mode only. If the hardware has drifted, no commands are
            // sent; calling GetWorkingMode first refreshes the cache.
            if (mode == workingMode)//无变化
            {
                return true;
            }
            bool result;
            // The connection type is sent only if the motor mode was accepted. The 3 s wait
            // happens even after a failure. The camera trigger is not changed in this branch.
            if (mode == EnumWorkingMode.CAM_STANDALONE && workingMode != EnumWorkingMode.CAM_STANDALONE)
            {//单机模式激活，模式切换，大量发送串口指令，延迟三秒等待回复
                result = SetMotorModeByWorkingMode(mode);
                result = result && SetConnectionTypeByWorkingMode(mode);
                Thread.Sleep(3000);
            }
            else
            {
                result = SetMotorModeByWorkingMode(mode);
                result = result && SetConnectionTypeByWorkingMode(mode);
                // The camera trigger is changed even when the board rejected the mode. In that
                // case the cached mode stays as it was.
                SetTriggerModeByWorkingMode(mode);
            }

            // The cache changes only when the board accepted both the motor mode and the
            // connection type.
            if (result)
            {
                workingMode = mode;
            }

            return result;
        }

        #region bridges of camera
        /// <summary>
        /// Moves the board's preview position and returns its reply.
        /// </summary>
        public bool SetCameraPreviewPosition()
        {
            return Task.Run(() => singlechip.SendPreviewPosition()).GetAwaiter().GetResult();
        }
        /// <summary>
        /// The camera bridges below forward straight to the camera and return its results
        /// unchanged. They do not check whether the camera is open.
        /// </summary>
        public PixelFormat GetPixelFormat()
        {
            return camera.GetPixelFormat();
        }
        public bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            return camera.SetPixelFormat(pixelFormat);
        }
        public AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            return camera.GetAcquisitionFrameRate();
        }
        public bool SetAcquisitionFrameRate(float frameRate)
        {
            return camera.SetAcquisitionFrameRate(frameRate);
        }
        public ExposureTime GetExposureTime()
        {
            return camera.GetExposureTime();
        }
        public bool SetExposureTime(float exposureTime)
        {
            return camera.SetExposureTime(exposureTime);
        }
        public ExposureMode GetExposureMode()
        {
            return camera.GetExposureMode();
        }
        public bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            return camera.SetExposureMode(exposureAuto);
        }
        public Gain GetGain()
        {
            return camera.GetGain();
        }
        public bool SetGain(float gain)
        {
            return camera.SetGain(gain);
        }
        public SampleBinning GetSampleBinning()
        {
            return camera.GetSampleBinning();
        }
        public bool SetSampleBinning(EnumBinning binning)
        {
            return camera.SetSampleBinning(binning);
        }
        public BandBinning GetBandBinning()
        {
            return camera.GetBandBinning();
        }
        public bool SetBandBinning(EnumBinning binning)
        {
            return camera.SetBandBinning(binning);
        }
        public BandROI GetBandROI()
        {
            return camera.GetBandROI();
        }
        public bool SetBandROI(BandZone roi)
        {
            return camera.SetBandROI(roi);
        }
        public Samples GetSamples()
        {
            return camera.GetSamples();
        }
        public Bands GetBands()
        {
            return camera.GetBands();
        }
        public Wavelength GetWavelength()
        {
            return camera.GetWavelength();
        }
        public bool SetSampleDirection(EnumDirection sampleDirection)
        {
            return camera.SetSampleDirection(sampleDirection);
        }
        public SampleDirection GetSampleDirection()
        {
            return camera.GetSampleDirection();
        }
        public bool SetBandDirection(EnumDirection bandDirection)
        {
            return camera.SetBandDirection(bandDirection);
        }
        public BandDirection GetBandDirection()
        {
            return camera.GetBandDirection();
        }
        #endregion

        #region focus bridges
        /// <summary>
        /// The focus and aperture bridges send one command to the board each and return whether the
        /// board replied successfully.
        /// </summary>
        public bool SetLensFocusIncrease(short value)//对焦增加
        {
            return Task.Run(() => singlechip.SendLensFocusIncrease(value)).GetAwaiter().GetResult();
        }
        public bool SetLensFocusReduction(short value)//对焦减小
        {
            return Task.Run(() => singlechip.SendLensFocusReduction(value)).GetAwaiter().GetResult();
        }
        public bool SetLensFocusMax()//对焦最大
        {
            return Task.Run(() => singlechip.SendLensFocusMax()).GetAwaiter().GetResult();
        }
        public bool SetLensFocusMin()//对焦最小
        {
            return Task.Run(() => singlechip.SendLensFocusMin()).GetAwaiter().GetResult();
        }
        public bool SetLensApertureIncrease(byte value)//光圈增大
        {
            return Task.Run(() => singlechip.SendLensApertureIncrease(value)).GetAwaiter().GetResult();
        }
        public bool SetLensApertureReduction(byte value)//光圈减小
        {
            return Task.Run(() => singlechip.SendLensApertureReduction(value)).GetAwaiter().GetResult();
        }
        public bool SetLensApertureMax()//光圈最大
        {
            return Task.Run(() => singlechip.SendLensApertureMax()).GetAwaiter().GetResult();
        }
        public bool SetLaserAutofocus()//激光对焦
        {
            return Task.Run(() => singlechip.SendLaserAutofocus()).GetAwaiter().GetResult();
        }
        public float GetLaserDistance()//获取激光对焦距离
        {
            // Unlike the other bridges, a failed read throws instead of returning false, so the
            // caller never gets a stale distance.
            var result = Task.Run(() => singlechip.ReadLaserDistance()).GetAwaiter().GetResult();
            if (!result.Success)
            {
                throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.SEND_COMMAND_FAILED));
            }
            return result.Value;
        }
        /// <summary>
        /// 获取镜头参数支持
        /// </summary>
        public bool GetLensSupport()
        {
            // Returns whether the board read the lens parameters successfully. The parameters
            // themselves are not returned here.
            return Task.Run(() => singlechip.ReadLensParameters()).GetAwaiter().GetResult();
        }
        #endregion
    }
}
