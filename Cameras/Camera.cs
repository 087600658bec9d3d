/*
 * Abstract base for camera drivers. It tracks open and grabbing state, raises lifecycle events,
 * and declares the getters and setters each driver implements per parameter. OpenCamera sends a
 * list of parameter objects to the matching setters by their runtime type. A protected helper
 * turns the calibration polynomial in Inf into wavelengths for the current bands and records in
 * FixedWaveIndexs which bands lie nearest the fixed target wavelengths.
 */
using Cameras.Parms;
using System;
using System.Linq;

namespace Cameras
{
    /// <summary>
    /// 相机基类。驱动在完成自己的步骤后调用 base 的 OpenCamera、CloseCamera、StartGrab、StopGrab。
    /// </summary>
    public abstract class Camera
    {
        protected Camera(ICameraInfo info, FigSpecInf inf)
        {
            Info = info;
            Inf = inf;
        }

        public ICameraInfo Info { get; }
        public FigSpecInf Inf { get; }
        public bool IsOpen { get; private set; }
        public bool IsGrab { get; private set; }
        /// <summary>当前时刻（Unix 毫秒），用作帧的采集时间</summary>
        public long GrabTime => DateTimeOffset.Now.ToUnixTimeMilliseconds();
        /// <summary>参数设置后是否触发 ParamChanged</summary>
        public bool SyncParamChanged { get; set; } = true;
        /// <summary>固定波长对应的当前波段序号，由 GetWavelength 设置；为空时输出全部波段</summary>
        public int[] FixedWaveIndexs { get; protected set; }

        public abstract event GrabedDataEvent GrabedData;
        public abstract event ConnectionLostEvent ConnectionLost;
        public abstract event ParamChangedEvent ParamChanged;
        public event CameraOpenedEvent CameraOpened;
        public event CameraClosedEvent CameraClosed;
        public event GrabStartedEvent GrabStarted;
        public event GrabStoppedEvent GrabStopped;

        /// <summary>
        /// 标记为已打开，按顺序应用给定的参数（空值跳过），再通知打开
        /// </summary>
        public virtual void OpenCamera(params IBaseParam[] param)
        {
            IsOpen = true;
            // Parameters are applied in the order given. A null array counts as empty, and types
            // with no case here are ignored. Setter results are discarded, so a failed setting
            // does not stop the camera opening or CameraOpened from being raised.
            foreach (var p in param ?? new IBaseParam[0])
            {
                switch (p)
                {
                    case PixelFormat v: SetPixelFormat(v.Value); break;
                    case ExposureTime v: SetExposureTime(v.Value); break;
                    case AcquisitionFrameRate v: SetAcquisitionFrameRate(v.Value); break;
                    case Gain v: SetGain(v.Value); break;
                    case ExposureMode v: SetExposureMode(v.Value); break;
                    case TriggerMode v: SetTriggerMode(v.Value); break;
                    case TriggerActivation v: SetTriggerActivation(v.Value); break;
                    case SampleBinning v: SetSampleBinning(v.Value); break;
                    case BandBinning v: SetBandBinning(v.Value); break;
                    case SampleDirection v: SetSampleDirection(v.Value); break;
                    case BandDirection v: SetBandDirection(v.Value); break;
                    case BandROI v: v.BandZones?.ForEach(z => SetBandROI(z)); break;
                }
            }
            CameraOpened?.Invoke();
        }

        public virtual void CloseCamera()
        {
            // Grabbing is cleared as well, so a closed camera never reports IsGrab, but
            // GrabStopped is not raised here.
            IsGrab = false;
            IsOpen = false;
            CameraClosed?.Invoke();
        }

        public virtual void StartGrab()
        {
            IsGrab = true;
            GrabStarted?.Invoke();
        }

        public virtual void StopGrab()
        {
            IsGrab = false;
            GrabStopped?.Invoke();
        }

        public abstract AcquisitionFrameRate GetAcquisitionFrameRate();
        public abstract bool SetAcquisitionFrameRate(float frameRate);
        public abstract ExposureTime GetExposureTime();
        public abstract bool SetExposureTime(float exposureTime);
        public abstract ExposureMode GetExposureMode();
        public abstract bool SetExposureMode(EnumExposureMode exposureMode);
        public abstract Gain GetGain();
        public abstract bool SetGain(float gain);
        public abstract PixelFormat GetPixelFormat();
        public abstract bool SetPixelFormat(EnumPixelFormat pixelFormat);
        public abstract SampleBinning GetSampleBinning();
        public abstract bool SetSampleBinning(EnumBinning binning);
        public abstract BandBinning GetBandBinning();
        public abstract bool SetBandBinning(EnumBinning binning);
        public abstract Samples GetSamples();
        public abstract Bands GetBands();
        public abstract BandROI GetBandROI();
        public abstract bool SetBandROI(BandZone zone);
        public abstract TriggerMode GetTriggerMode();
        public abstract bool SetTriggerMode(EnumTriggerMode triggerMode);
        public abstract TriggerActivation GetTriggerActivation();
        public abstract bool SetTriggerActivation(EnumTriggerActivation triggerActivation);
        public abstract SampleDirection GetSampleDirection();
        public abstract bool SetSampleDirection(EnumDirection direction);
        public abstract BandDirection GetBandDirection();
        public abstract bool SetBandDirection(EnumDirection direction);
        public abstract bool SoftwareTrigger();
        /// <summary>当前各波段（Value）与标定各行（Items）的波长</summary>
        public abstract Wavelength GetWavelength();

        protected static string ResultErrorMessage(EnumResultErrorCode code)
        {
            // The global qualifier is needed because this method's own name would otherwise hide
            // the namespace-level ResultErrorMessage member being invoked.
            return global::Cameras.ResultErrorMessage.Invoke(code);
        }

        /// <summary>
        /// 由 Inf 的校正系数计算波长。start：当前第一个波段的传感器行号（不合并）；count：当前波段数；
        /// binning：当前波段合并倍数。给定固定波长时设置 FixedWaveIndexs，Value 只含这些波段。
        /// </summary>
        protected Wavelength GetWavelength(int start, int count, int binning)
        {
            // Clamped to at least 1 so the division below cannot be by zero, including when Inf or
            // its Binning is missing.
            int calBinning = Math.Max(1, Inf?.Binning ?? 1);
            float[] coefficients = Inf?.Coefficients ?? new float[0];
            float Calc(double row)
            {
                // Horner evaluation with coefficients in ascending order: coefficients[i]
                // multiplies p to the power i, where p is the row in calibration units. For
                // example, coefficients {400, 2} with calBinning 2 and row 10 give p = 5 and w =
                // 410. With no coefficients the result is 0.
                double p = row / calBinning, w = 0;
                for (int i = coefficients.Length - 1; i >= 0; i--) w = w * p + coefficients[i];
                return (float)w;
            }

            // One wavelength per calibration row. Passing i * calBinning makes p equal to i.
            float[] items = Enumerable.Range(0, Inf?.Bands ?? 0).Select(i => Calc(i * calBinning)).ToArray();
            // Each current band is placed at the centre of its merged sensor rows. For example,
            // with start 100 and binning 4, band 1 covers rows 104 to 107 and uses row 105.5. With
            // binning 1 the offset is 0.
            float[] value = Enumerable.Range(0, count).Select(i => Calc(start + i * binning + (binning - 1) / 2.0)).ToArray();

            // For each fixed wavelength, the index of the nearest band is taken. OrderBy is stable
            // and IndexOf returns the first match, so ties go to the earlier band. Two fixed
            // wavelengths can map to the same index. With no fixed wavelengths or no bands, the
            // array is null and every band is returned.
            FixedWaveIndexs = Inf?.FixedWavelengths?.Length > 0 && value.Length > 0
                ? Inf.FixedWavelengths.Select(f => Array.IndexOf(value, value.OrderBy(w => Math.Abs(w - f)).First())).ToArray()
                : null;
            // With fixed indexes set, Value holds one entry per fixed wavelength, in the same
            // order as FixedWavelengths.
            return new Wavelength(FixedWaveIndexs?.Select(i => value[i]).ToArray() ?? value, items);
        }
    }
}
