/*
 * Wraps the Zenlano camera SDK command object as a Camera: OpenCamera runs a fixed setup sequence
 * on the device, and StartGrab starts the device and a background thread that copies each SDK
 * frame into a GrabData and raises GrabedData. StopGrab clears the shared loop flag, stops the
 * device and joins that thread. The Get methods read current values and ranges from the device
 * into parameter objects, and the Set methods write a value and, when SyncParamChanged is on,
 * raise ParamChanged with the parameter types a listener should re-read. Band ROI zones are read
 * once and cached in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Cameras.Parms;
using Cameras.Zenlano.Entitys;
using Cameras.Zenlano.Expands;
using Cameras.Tools;

namespace Cameras.Zenlano
{
    public partial class ZenlanoCamera : Camera
    {
        private readonly FigSpecInf inf;
        private readonly ZenlanoCameraInfo cameraInfo;
        /// <summary>
        /// Read on each pass of the grab loop and cleared by StopGrab; while it stays true the loop
        /// keeps polling.
        /// </summary>
        private bool _threadFlag;
        private Thread _grabThread;
        private readonly ZenlanoCameraCmdExtern camera;
        /// <summary>
        /// Cache for GetBandROI, filled on the first call that finds it empty; callers only get
        /// copies of it.
        /// </summary>
        private readonly List<BandZone> zones = new List<BandZone>();

        /// <summary>
        /// The info is cast with "as", so a value that is not a ZenlanoCameraInfo leaves cameraInfo
        /// null and OpenCamera then fails when it reads Device.
        /// </summary>
        public ZenlanoCamera(ICameraInfo senser, FigSpecInf inf) : base(senser, inf)
        {
            this.inf = inf;
            this.cameraInfo = senser as ZenlanoCameraInfo;
            this.camera = new ZenlanoCameraCmdExtern(inf);
        }

        public override event ConnectionLostEvent ConnectionLost;

        public override event GrabedDataEvent GrabedData;

        public override event ParamChangedEvent ParamChanged;

        public override void OpenCamera(params IBaseParam[] param)
        {
            // Calling OpenCamera again on an open camera does nothing.
            if (IsOpen) return;

            Logger.WriteLog("1 OpenCamera");
            // Each setup step below throws at the first failure, so the steps after it are not run
            // and base.OpenCamera is not reached.
            if (!camera.Init())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraCreateFailed));
            }
            Logger.WriteLog("1 Init");
            if (!camera.OpenDevice(this.cameraInfo.Device))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }

            Logger.WriteLog("1 OpenDevice");
            // Sets sum binning, free-running (no trigger) capture, and 1x binning on both axes.
            if (!camera.SetBinningMode(ZenlanoCam_BinningMode.binningSum))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }
            Logger.WriteLog("1 SetBinningMode");
            if (!camera.SetTriggerEnable(false))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }
            Logger.WriteLog("1 SetTriggerEnable");
            if (!camera.SetSampleBinning(EnumBinning.Binning_1))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }
            Logger.WriteLog("1 SetSampleBinning");
            if (!camera.SetBandBinning(EnumBinning.Binning_1))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }
            Logger.WriteLog("1 SetBandBinning");
            // The first two outputs (start and max of the height range) become the vertical ROI,
            // so the full band range is selected; the return value of this call is not checked.
            camera.GetHeightMax(out int top, out int height, out int _, out int _);
            Logger.WriteLog("1 GetHeightMax");
            if (!camera.SetVRoi(top, height))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }
            Logger.WriteLog("1 SetVRoi");
            base.OpenCamera(param);
        }

        /// <summary>
        /// Grabbing is stopped first, then device teardown comes before base.CloseCamera, and it
        /// runs even when the camera is not open.
        /// </summary>
        public override void CloseCamera()
        {
            StopGrab();
            camera.CloseDevice();
            camera.UnInit();
            base.CloseCamera();
        }

        public override void StartGrab()
        {
            // Returns quietly when the camera is closed or already grabbing.
            if (!IsOpen || IsGrab) return;

            // The device is started before the thread exists, so the first poll can already return
            // a frame.
            if (!camera.StartDevice())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraConnectFailed));
            }

            try
            {
                // Wavelengths are read only when fixed wavelengths are configured; any exception
                // from here on is rethrown wrapped as a start-grab failure.
                if (this.inf?.FixedWavelengths?.Length > 0)
                {
                    this.GetWavelength();
                }

                // Set before Start so the new thread does not see false and exit at once.
                _threadFlag = true;
                _grabThread = new Thread(OnGetGrabData)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                _grabThread.Start();
                base.StartGrab();
            }
            catch (Exception e)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraStartGrabFailed), e);
            }
        }

        public override void StopGrab()
        {
            if (!IsOpen || !IsGrab) return;

            try
            {
                // The flag has to be cleared before Join: the loop only ends when it reads false,
                // so Join would otherwise never return.
                _threadFlag = false;
                camera.StopDevice();
                // Waits for the current poll to finish, so no GrabedData is raised after StopGrab
                // returns.
                _grabThread.Join();
                base.StopGrab();
            }
            catch (Exception e)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.CameraEndGrabFailed), e);
            }
        }

        /// <summary>
        /// Runs on the grab thread, so GrabedData handlers are called on that thread.
        /// </summary>
        private void OnGetGrabData()
        {
            // Width and height are read once per grab session; a size change while grabbing is not
            // picked up until the next StartGrab. The status of these reads is not checked.
            camera.GetWidth(out int width);
            camera.GetHeight(out int height);

            // Polls with no wait; a zero pointer just means no frame yet and the loop tries again.
            while (_threadFlag)
            {
                IntPtr ptr = ZenlanoCamSdk.ZenlanoCam_GetFrameData();

                if (ptr != IntPtr.Zero)
                {
                    // Two bytes per pixel, one row per band: for example width 1024 and height 224
                    // give 1024 * 224 * 2 = 458752 bytes. A new array is made per frame, so a
                    // handler may keep the one it is given.
                    var buff = new byte[width * height * 2];

                    Marshal.Copy(ptr, buff, 0, buff.Length);

                    var data = new GrabData
                    {
                        Bands = height,
                        Samples = width,
                        Milliseconds = this.GrabTime,
                        PixelFormat = EnumPixelFormat.Mono12,
                        Values = buff,
                    };

                    // With fixed wavelength indexes, SKIPBank is applied to the frame before it is
                    // raised.
                    if (FixedWaveIndexs?.Length > 0)
                    {
                        GrabDataHandler.SKIPBank(data, FixedWaveIndexs);
                    }

                    GrabedData?.Invoke(data);
                }
            }
        }


        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // The current fps is clamped into the reported range: with min 1, max 100 and a read
            // value of 120, the result holds 100.
            var state = camera.GetFps(out float value);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            state = camera.GetFpsRange(out float max, out float min);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            value = Math.Min(Math.Max(value, min), max);
            return new AcquisitionFrameRate(max, min, value);
        }

        public override ExposureMode GetExposureMode()
        {
            // The SDK status is not checked here, and only Off and Timed are offered as choices
            // whatever the device supports.
            camera.GetExposureMode(out var value);

            var values = new List<EnumExposureMode>
            {
                EnumExposureMode.Off,
                EnumExposureMode.Timed
            };
            return new ExposureMode(values, value);
        }

        public override ExposureTime GetExposureTime()
        {
            var state = camera.GetExposureTime(out float value);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            state = camera.GetExposureTimeRange(out float max, out float min);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            value = Math.Min(Math.Max(value, min), max);
            return new ExposureTime(max, min, value);
        }

        public override Gain GetGain()
        {
            // Gain is an integer on the device and is returned without clamping, unlike frame rate
            // and exposure time.
            var state = camera.GetGain(out int gain);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            state = camera.GetGainRange(out int max, out int min);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            return new Gain(max, min, gain);
        }

        public override PixelFormat GetPixelFormat()
        {
            // Neither call's status is checked, so a failed read leaves the default values of the
            // out variables.
            camera.GetPixelFormats(out var formats);
            camera.GetPixelFormat(out var format);
            return new PixelFormat(formats, format);
        }

        public override SampleBinning GetSampleBinning()
        {
            camera.GetSampleBinnings(out var sampleBinnings);
            camera.GetSampleBinning(out var sampleBinning);
            return new SampleBinning(sampleBinnings, sampleBinning);
        }

        public override Samples GetSamples()
        {
            var state = camera.GetWidthMax(out int start, out int max, out int min, out int inc);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            state = camera.GetWidth(out int value);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            // This passes inc, max, min and the current width, so start is left out. Negative SDK
            // values wrap around when cast to uint.
            return new Samples((uint)inc, (uint)max, (uint)min, (uint)value);
        }

        public override BandBinning GetBandBinning()
        {
            camera.GetBandBinnings(out var bandBinnings);
            camera.GetBandBinning(out var bandBinning);
            return new BandBinning(bandBinnings, bandBinning);
        }

        public override Bands GetBands()
        {
            // Same pattern as GetSamples: start is dropped and the values are cast to uint.
            var state = camera.GetHeightMax(out int start, out int max, out int min, out int inc);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            state = camera.GetHeight(out int value);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            return new Bands((uint)inc, (uint)max, (uint)min, (uint)value);
        }

        public override BandROI GetBandROI()
        {
            // Zones are read from the device only while the cache is empty; later calls reuse the
            // cached values.
            if (zones.Count == 0)
            {
                camera.GetRoiNum(out int num);

                // Example: max 1000 and min -5 give offAfter 1000; max 1000 and min 20 give
                // offAfter 980.
                camera.GetHeightMax(out int start, out int max, out int min, out int inc);
                // offAfter is used as the Max of each zone's Offset. A negative min is treated as
                // 0.
                int offAfter = max - Math.Max(0, min);

                for (int i = 0; i < num; i++)
                {
                    camera.GetRoi(i, out bool enable, out int offset, out int size);

                    // A zone that is disabled, or whose size equals max, is stored as disabled
                    // with offset 0 and size max.
                    if (enable && size != max)
                    {

                        this.zones.Add(new BandZone(i, enable, new Integer(offAfter, 0, inc, offset), new Integer(max, min, inc, size)));
                    }
                    else
                    {
                        this.zones.Add(new BandZone(i, false, new Integer(offAfter, 0, inc, 0), new Integer(max, min, inc, max)));
                    }
                }
            }

            // Each zone and both of its Integer values are rebuilt, so a caller changing the
            // returned ROI does not change the cache.
            var zoneCopy = new List<BandZone>();
            foreach (var zone in zones)
            {
                zoneCopy.Add(new BandZone(zone.Index, zone.Enable,
                    new Integer(zone.Offset.Max, zone.Offset.Min, zone.Offset.Inc, zone.Offset.Value),
                    new Integer(zone.Size.Max, zone.Size.Min, zone.Size.Inc, zone.Size.Value)));
            }

            return new BandROI(zoneCopy);
        }

        public override TriggerActivation GetTriggerActivation()
        {
            camera.GetTriggerActivations(out var triggerActivations);
            camera.GetTriggerActivation(out var triggerActivation);
            return new TriggerActivation(triggerActivations, triggerActivation);
        }

        public override TriggerMode GetTriggerMode()
        {
            var state = camera.GetTriggerEnable(out bool enable);
            if (!state) throw new Exception(ResultErrorMessage(EnumResultErrorCode.GetParamFailed));

            var value = enable ? EnumTriggerMode.On : EnumTriggerMode.Off;
            var modes = new List<EnumTriggerMode>
            {
                EnumTriggerMode.Off,
                EnumTriggerMode.On
            };

            return new TriggerMode(modes, value);
        }

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var state = camera.SetFps(frameRate);
            // ParamChanged is raised here whether or not SetFps succeeded, and state is returned
            // as is.
            if (SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.Framerate });
            }
            return state;
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var state = camera.SetExposureMode(exposureMode);
            if (state && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.ExposureMode });
            }
            return state;
        }

        public override bool SetExposureTime(float exposureTime)
        {
            var state = camera.SetExposureTime(exposureTime);
            if (SyncParamChanged)
            {
                // Frame rate is listed along with exposure time, so listeners re-read both; as
                // with SetAcquisitionFrameRate, this is raised even when the set fails.
                this.ParamChanged?.Invoke(new[] { EnumParamType.ExposureTime, EnumParamType.Framerate });
            }
            return state;
        }

        public override bool SetGain(float gain)
        {
            // The cast drops the fractional part: 3.7 is sent as 3 and -0.5 as 0.
            var state = camera.SetGain((int)gain);
            if (state && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.Gain });
            }
            return state;
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Nothing is written to the device: the result is true only when the requested format
            // already equals the current one.
            camera.GetPixelFormat(out var format);

            var result = pixelFormat == format;
            if (result && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.PixelFormat });
            }
            return result;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var state = camera.SetTriggerActivation(triggerActivation);
            if (state && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.TriggerActivation });
            }
            return state;
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // Any mode other than Off turns the trigger on.
            var state = camera.SetTriggerEnable(triggerMode != EnumTriggerMode.Off);
            if (state && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.TriggerMode });
            }
            return state;
        }

        public override SampleDirection GetSampleDirection()
        {
            camera.GetSampleDirection(out EnumDirection value);
            List<EnumDirection> values = new List<EnumDirection>
            {
                EnumDirection.Left, EnumDirection.Right
            };
            return new SampleDirection(values, value);
        }


        public override bool SetSampleDirection(EnumDirection direction)
        {
            bool result = camera.SetSampleDirection(direction);
            if (result && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(new[] { EnumParamType.SampleDirection });
            }
            return result;
        }

        public override BandDirection GetBandDirection()
        {
            camera.GetBandDirection(out EnumDirection value);
            var values = new List<EnumDirection>
            {
                EnumDirection.Left, EnumDirection.Right
            };
            return new BandDirection(values, value);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            bool result = camera.SetBandDirection(direction);
            if (result && SyncParamChanged)
            {
                // Band ROI is announced with the direction, so listeners re-read the ROI as well.
                this.ParamChanged?.Invoke(new[] { EnumParamType.BandDirectionChanged, EnumParamType.BandROIChanged });
            }
            return result;
        }


        public override bool SoftwareTrigger()
        {
            // Always returns false without calling the device.
            return false;
        }
    }
}
