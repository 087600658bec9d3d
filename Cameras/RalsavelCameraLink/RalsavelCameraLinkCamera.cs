/*
 * Drives a line-scan camera over two channels: a frame-grabber link (the static camera field) that
 * delivers image frames, and a serial command channel (the static cmd field) that reads and writes
 * exposure, gain, frame rate, trigger and ROI. OpenCamera must run first. It needs a .ccf config
 * file in the application folder, builds the link, opens the serial port, forces exposure read
 * mode 1 and writes the ROI, after which StartGrab, StopGrab and the parameter getters and setters
 * talk to the device. Each finished frame arrives through OnGetGrabData and is forwarded as a
 * Mono8 GrabData event. Both channels are static, so all instances share one link and one serial
 * port.
 */
using Cameras.Parms;
using Cameras.RalsavelCameraLink.Entitys;
using Cameras.RalsavelCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cameras.RalsavelCameraLink
{
    /// <summary>
    /// 相机操作类
    /// </summary>
    public partial class RalsavelCameraLinkCamera : Camera
    {
        /// <summary>
        /// Lazily finds the first *.ccf file directly in the application base folder and caches it;
        /// when none exists the result is null and the search is repeated on every access.
        /// </summary>
        internal string ConfigPath
        {
            get
            {
                if (string.IsNullOrEmpty(configPath))
                {
                    configPath = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ccf", SearchOption.TopDirectoryOnly).FirstOrDefault();
                }
                return configPath;
            }
        }
        /// <summary>
        /// Defaults until OpenCamera replaces them with the ROI read back from the device;
        /// GetSamples, GetBands and GetBandROI report them as upper bounds.
        /// </summary>
        private int MaxWidth = 640;
        private int MaxHeight = 512;

        private string configPath;
        /// <summary>
        /// Static, so every instance shares one grabber link; InitLink disposes whatever link an
        /// earlier open left behind.
        /// </summary>
        internal static RalsavelCameraLinkExtern camera;

        private FigSpecInf inf;
        private RalsavelCameraLinkInfo senser;

        /// <summary>
        /// Rounds a configured band start and band count down to even values before storing the
        /// settings; for example a band start of 37 at the current binning becomes 37 - 37 % 2 =
        /// 36. Each adjustment only runs when the value at binning 1 is positive.
        /// </summary>
        public RalsavelCameraLinkCamera(ICameraInfo senser, FigSpecInf inf) : base(senser, inf)
        {
            if (inf?.GetBandStart(1) > 0)
            {
                int align = 2;
                inf.BandStart = inf.GetBandStart(inf.Binning) - inf.GetBandStart(inf.Binning) % align;
            }
            if (Inf?.GetBandNumber(1) > 0)
            {
                int align = 2;
                Inf.BandNumber = Inf.GetBandNumber(Inf.Binning) - Inf.GetBandNumber(Inf.Binning) % align;
            }
            this.inf = inf;
            this.senser = senser as RalsavelCameraLinkInfo;
        }

        public override event GrabedDataEvent GrabedData;
        public override event ConnectionLostEvent ConnectionLost;
        public override event ParamChangedEvent ParamChanged;

        /// <summary>
        /// Replaces the shared link with one bound to this sensor's grabber resource and the config
        /// file, and subscribes OnGetGrabData so every end-of-frame is forwarded as a GrabData
        /// event.
        /// </summary>
        internal void InitLink()
        {
            camera?.Dispose();
            camera = new RalsavelCameraLinkExtern(senser.Resource, ConfigPath);
            camera.EndOfFrameHandler += OnGetGrabData;
        }


        /// <summary>
        /// 开启相机
        /// </summary>
        /// <returns></returns>
        public override void OpenCamera(params IBaseParam[] param)
        {
            // Checked before anything is created, so a missing config file leaves the link and
            // serial port untouched.
            if (string.IsNullOrEmpty(ConfigPath) || !File.Exists(ConfigPath))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConfigMissing));
            }

            InitLink();

            // 串口输入
            cmd.UnInit();
            // Any previous serial session is released first; the port opens at 115200 baud on the
            // port number found during enumeration.
            cmd.InitCmd(senser.PortNum, 115200);

            // Mode 1 is written only when the device reports support for read modes, but it is
            // read back in every case; a device left in any other mode makes opening fail.
            int expoReadMode = 1;
            if (cmd.IsSupportExpoReadMode())
            {
                cmd.SetExpoReadMode(expoReadMode);
            }
            if (cmd.GetExpoReadMode() != expoReadMode)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraParamSetFailed));
            }

            // ROI
            int x = 0;
            int y = 0;
            // Without a configured band count the ROI covers the full frame size the link reports;
            // with one, only that many rows starting at the configured band start are selected, at
            // full width.
            int width = camera.Width;
            int height = camera.Height;
            if (Inf?.GetBandNumber(1) > 0)
            {
                y = inf.GetBandStart(1);
                height = Inf.GetBandNumber(1);
            }
            cmd.SetROI(x, y, width, height);
            // The ROI is read back after writing, and the applied values, not the requested ones,
            // become MaxWidth and MaxHeight for the later getters.
            cmd.GetROI(out x, out y, out width, out height);
            MaxHeight = height;
            MaxWidth = width;

            if (camera == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraOpenFailed));
            }
            base.OpenCamera(param);
        }

        /// <summary>
        /// 关闭相机
        /// </summary>
        public override void CloseCamera()
        {
            // The serial port is released before the link is disposed; setting the link to null
            // makes later StartGrab or StopGrab calls throw rather than touch a disposed link.
            cmd.UnInit();
            if (camera != null)
            {
                camera.Dispose();
                camera = null;
            }
            base.CloseCamera();
        }

        /// <summary>
        /// 开始采集
        /// </summary>
        /// <returns></returns>
        public override void StartGrab()
        {
            if (camera == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.OpStart));
            }
            // The ROI size is read from the device at start, so the link is started with the size
            // currently set there, including any change made since OpenCamera.
            cmd.GetROI(out  _, out _, out int width, out int height);

            camera.Start(width, height);

            base.StartGrab();
        }

        /// <summary>
        /// Wraps each raw frame from the link as an 8-bit mono GrabData whose size comes from the
        /// link's width and height and whose timestamp is the base class's GrabTime.
        /// </summary>
        private void OnGetGrabData(byte[] data)
        {
            GrabedData?.Invoke(new GrabData
            {
                Bands = camera.Height,
                Samples = camera.Width,
                Milliseconds = GrabTime,
                Values = data,
                PixelFormat = EnumPixelFormat.Mono8,
            });
        }

        /// <summary>
        /// Converts a Unix timestamp in milliseconds to local time: the value is added to the UTC
        /// epoch and then converted, so 1500 gives the epoch plus 1.5 seconds shifted into the
        /// local zone.
        /// </summary>
        public static DateTime UlongUnixTimeStampToDateTimeMilliseconds(long unixTimeStampMs)
        {
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return start.AddMilliseconds(unixTimeStampMs).ToLocalTime();
        }

        /// <summary>
        /// 停止采集
        /// </summary>
        /// <returns></returns>
        public override void StopGrab()
        {
            if (camera == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.OpStop));
            }
            camera.Stop();

            base.StopGrab();
        }

        /// <summary>
        /// 获取采集帧率
        /// </summary>
        /// <returns></returns>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // The reported maximum is the smaller of the device maximum and 1e6 divided by the
            // exposure value, rounded to two decimals; an exposure of 2500 caps it at 400 even if
            // the device allows 500. The current rate is then clamped to that maximum.
            ExposureTime expoTime = GetExposureTime();
            float maxFrameRate = cmd.GetMaxFrameRate();
            float frameRate = cmd.GetFrameRate();
            maxFrameRate = Math.Min(maxFrameRate, (float)Math.Round(1e6f / expoTime.Value, 2));
            frameRate = Math.Min(frameRate, maxFrameRate);

            // A device answer of -1 passes through the Min unchanged while the cap is positive and
            // is treated as no rate set, so the maximum is reported instead.
            if (frameRate == -1)
            {
                frameRate = maxFrameRate;
            }

            return new AcquisitionFrameRate(maxFrameRate, 1, frameRate);
        }
        /// <summary>
        /// 设置采集帧率
        /// </summary>
        /// <returns></returns>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            try
            {
                // The rate is truncated to an integer before sending, so 99.9 is written as 99;
                // any exception from the serial command makes the method return false without
                // raising ParamChanged.
                cmd.SetFrameRate((int)frameRate);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取曝光时间
        /// </summary>
        /// <returns></returns>
        public override ExposureTime GetExposureTime()
        {
            cmd.GetExpoTimeRange(out int expoTimeMin, out int expoTimeMax, out int expoTimeDefault);
            float expoTime = cmd.GetExpoTime();

            // -1 from the device is treated as no value and replaced by the default from the range
            // query.
            if (expoTime == -1)
            {
                expoTime = expoTimeDefault;
            }
            return new ExposureTime(expoTimeMax, expoTimeMin, expoTime);
        }

        /// <summary>
        /// 设置曝光时间
        /// </summary>
        /// <returns></returns>
        public override bool SetExposureTime(float exposureTime)
        {
            try
            {
                // Truncated like the frame rate; the AcquisitionFrameRate change is announced too
                // because GetAcquisitionFrameRate caps the rate by the exposure.
                cmd.SetExpoTime((int)exposureTime);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取像素流合并方式
        /// </summary>
        /// <returns></returns>
        public override SampleBinning GetSampleBinning()
        {
            // Only x01 is offered, for samples here and for bands below.
            return new SampleBinning(new List<EnumBinning> { EnumBinning.x01 }, EnumBinning.x01);
        }

        /// <summary>
        /// 获取波段合并方式
        /// </summary>
        /// <returns></returns>
        public override BandBinning GetBandBinning()
        {
            return new BandBinning(new List<EnumBinning> { EnumBinning.x01 }, EnumBinning.x01);
        }


        /// <summary>
        /// 获取像素格式
        /// </summary>
        /// <returns></returns>
        public override PixelFormat GetPixelFormat()
        {
            return new PixelFormat(new List<EnumPixelFormat> { EnumPixelFormat.Mono8 }, EnumPixelFormat.Mono8);
        }

        /// <summary>
        /// 设置像素格式
        /// </summary>
        /// <returns></returns>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Only Mono8 is accepted; any other format returns false, and in neither case is
            // anything written to the device.
            bool isNeedChanged = pixelFormat == EnumPixelFormat.Mono8;
            if (isNeedChanged && SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate);
            }
            return isNeedChanged;
        }

        /// <summary>
        /// 获取触发模式
        /// </summary>
        /// <returns></returns>
        public override TriggerMode GetTriggerMode()
        {
            // The device only reports enabled or disabled, so any enabled trigger is shown as
            // PositiveEdge.
            EnumTriggerMode triggerMode = cmd.IsTriggerEnabled() ? EnumTriggerMode.PositiveEdge : EnumTriggerMode.Off;
            return new TriggerMode(new List<EnumTriggerMode> { EnumTriggerMode.Off, EnumTriggerMode.PositiveEdge }, triggerMode);
        }
        /// <summary>
        /// 设置触发模式
        /// </summary>
        /// <returns></returns>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // Every mode other than Off enables the trigger; the edge itself is set separately
            // through SetTriggerActivation.
            bool enable = triggerMode != EnumTriggerMode.Off;
            try
            {
                cmd.IsTriggerEnabled();
                cmd.EnableTrigger(enable);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.TriggerMode);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取触发方式
        /// </summary>
        /// <returns></returns>
        public override TriggerActivation GetTriggerActivation()
        {
            EnumTriggerActivation triggerActivation = EnumTriggerActivation.FallingEdge;
            // Device codes 0 to 3 map to falling edge, rising edge, any edge and level high; any
            // other code falls back to FallingEdge.
            switch (cmd.GetInputActivation())
            {
                case 0:
                    triggerActivation = EnumTriggerActivation.FallingEdge;
                    break;
                case 1:
                    triggerActivation = EnumTriggerActivation.RisingEdge;
                    break;
                case 2:
                    triggerActivation = EnumTriggerActivation.AnyEdge;
                    break;
                case 3:
                    triggerActivation = EnumTriggerActivation.LevelHigh;
                    break;
                default:
                    break;
            }
            return new TriggerActivation(new List<EnumTriggerActivation> { EnumTriggerActivation.FallingEdge, EnumTriggerActivation.RisingEdge, EnumTriggerActivation.AnyEdge, EnumTriggerActivation.LevelHigh }, triggerActivation);
        }
        /// <summary>
        /// 设置触发方式
        /// </summary>
        /// <returns></returns>
        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            try
            {
                // Uses the same code table as GetTriggerActivation in reverse; an activation
                // outside the four leaves -1, writes nothing and raises no event, yet still
                // returns true.
                int activation = -1;
                switch (triggerActivation)
                {
                    case EnumTriggerActivation.FallingEdge:
                        activation = 0;
                        break;
                    case EnumTriggerActivation.RisingEdge:
                        activation = 1;
                        break;
                    case EnumTriggerActivation.AnyEdge:
                        activation = 2;
                        break;
                    case EnumTriggerActivation.LevelHigh:
                        activation = 3;
                        break;
                    default:
                        break;
                }
                if (activation != -1)
                {
                    cmd.SetInputActivation(activation);
                    if (SyncParamChanged)
                    {
                        ParamChanged?.Invoke(EnumParamType.TriggerActivation);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取采集光谱范围
        /// </summary>
        /// <returns></returns>
        public override Samples GetSamples()
        {
            // The current width is read live from the device, while the bound is the MaxWidth
            // captured at open.
            cmd.GetROI(out _, out _, out int width, out _);
            return new Samples(2, (uint)MaxWidth, 8, (uint)width);
        }

        /// <summary>
        /// 获取采集波段范围
        /// </summary>
        /// <returns></returns>
        public override Bands GetBands()
        {
            cmd.GetROI(out _, out _, out _, out int height);
            return new Bands(2, (uint)MaxHeight, 8, (uint)height);
        }
        /// <summary>
        /// 获取采集波段范围
        /// </summary>
        /// <returns></returns>
        public override BandROI GetBandROI()
        {
            // The start row is made relative to the configured band start, so with a configured
            // start of 36 and a device ROI starting at row 40 the reported start is 4.
            cmd.GetROI(out _, out int startBand, out _, out int bandNumber);
            if (Inf?.GetBandNumber(1) > 0)
            {
                startBand -= inf.GetBandStart(1);
            }
            // The zone counts as enabled only when the ROI height differs from MaxHeight; since
            // MaxHeight is taken from the ROI read back at open, it stays false until the band
            // count changes afterwards.
            return new BandROI(
                new List<BandZone> {
                    new BandZone(0,
                                 bandNumber != MaxHeight,
                                 new Integer(MaxHeight - bandNumber, 0, 2, startBand),
                                 new Integer(MaxHeight, 8, 2, bandNumber))
                });
        }

        /// <summary>
        /// 获取增益值
        /// </summary>
        /// <returns></returns>
        public override Gain GetGain()
        {
            cmd.GetGainRange(out int gainMin, out int gainMax, out int gainDefault);
            int gain = cmd.GetGain();
            // -1 from the device means no value, so the default from the range query is reported.
            gain = gain == -1 ? gainDefault : gain;

            return new Gain(gainMax, gainMin, gain);
        }
        /// <summary>
        /// 设置增益值
        /// </summary>
        /// <returns></returns>
        public override bool SetGain(float gain)
        {
            try
            {
                cmd.SetGain((int)gain);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.Gain);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取曝光模式
        /// </summary>
        /// <returns></returns>
        public override ExposureMode GetExposureMode()
        {
            EnumExposureMode exposureMode = cmd.GetAutoExposureEnabled() ? EnumExposureMode.Continuous : EnumExposureMode.Off;
            return new ExposureMode(new List<EnumExposureMode> { EnumExposureMode.Off, EnumExposureMode.Continuous }, exposureMode);
        }
        /// <summary>
        /// 设置曝光模式
        /// </summary>
        /// <returns></returns>
        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            // Once is mapped to false just like Off, so only Continuous turns auto exposure on; an
            // unlisted value also leaves it off.
            bool auto = false;
            switch (exposureAuto)
            {
                case EnumExposureMode.Off:
                    auto = false;
                    break;
                case EnumExposureMode.Once:
                    auto = false;
                    break;
                case EnumExposureMode.Continuous:
                    auto = true;
                    break;
                default:
                    break;
            }

            try
            {
                cmd.SetAutoExposure(auto);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.ExposureMode);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取像素扫描方向
        /// </summary>
        /// <returns></returns>
        public override SampleDirection GetSampleDirection()
        {
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Normal }, EnumDirection.Normal);
        }

        /// <summary>
        /// 设置像素扫描方向
        /// </summary>
        /// <returns></returns>
        public override bool SetSampleDirection(EnumDirection direction)
        {
            // Only Normal is supported for both scan directions; anything else returns false and
            // nothing is written to the device.
            bool isNeedChanged = direction == EnumDirection.Normal;
            if (isNeedChanged && SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.SampleScanDirection);
            }
            return isNeedChanged;
        }

        /// <summary>
        /// 获取光谱扫描方向
        /// </summary>
        /// <returns></returns>
        public override BandDirection GetBandDirection()
        {
            return new BandDirection(new List<EnumDirection> { EnumDirection.Normal }, EnumDirection.Normal);
        }

        /// <summary>
        /// 设置光谱扫描方向
        /// </summary>
        /// <returns></returns>
        public override bool SetBandDirection(EnumDirection direction)
        {
            bool isNeedChanged = direction == EnumDirection.Normal;
            if (isNeedChanged && SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.BandScanDirection, EnumParamType.BandROI);
            }
            return isNeedChanged;
        }

        /// <summary>
        /// Always returns false; this camera offers no software trigger.
        /// </summary>
        public override bool SoftwareTrigger()
        {
            return false;
        }

        /// <summary>
        /// Static like the link, so all instances share one serial command channel; the enumerator
        /// uses its own separate instance.
        /// </summary>
        private static RalsavelCameraCmdExtern cmd = new RalsavelCameraCmdExtern();
    }
}
