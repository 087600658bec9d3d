/*
 * Wraps the camera driver's static calls in an instance API that reports success as bool and
 * converts between driver units and caller units. A FigSpecInf given to the constructor is
 * consulted only when reporting the height range. The instance caches a horizontal (sample) and a
 * vertical (band) binning factor. Every ROI getter divides driver coordinates by these factors and
 * every ROI setter multiplies caller coordinates by them, so binning must be read or set through
 * this class before ROI values match the camera. Lifecycle methods pair up as Init/UnInit,
 * OpenDevice/CloseDevice and StartDevice/StopDevice, each forwarding one driver call.
 */
using Cameras.Zenlano.Entitys;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cameras.Zenlano.Expands
{

    #region enum



    public enum ZenlanoCam_BinningMode
    {
        binningAvg = 0,             //求平均模式
        binningSum = 1,             //叠加模式
    }
    #endregion
    /// <summary>
    /// 相机Dll内的外部接口
    /// </summary>
    public class ZenlanoCameraCmdExtern
    {
        /// <summary>
        /// Only GetHeightMax reads this; it may be null, in which case the height range comes from
        /// the driver.
        /// </summary>
        private FigSpecInf Inf;
        /// <summary>
        /// Horizontal binning factor used to scale ROI columns between caller and sensor units. It
        /// starts at 1 and changes only in GetSampleBinning and SetSampleBinning, so it can
        /// disagree with the camera until one of them runs after connecting.
        /// </summary>
        private int SampleBinning = 1;
        /// <summary>
        /// Vertical counterpart of SampleBinning. It scales ROI rows and the band start and count
        /// in GetHeightMax, and is updated only by GetBandBinning and SetBandBinning.
        /// </summary>
        private int BandBinning = 1;
        public ZenlanoCameraCmdExtern(FigSpecInf inf)
        {
            Inf = inf;
        }
        /// <summary>
        /// There is no exception handling here, unlike UnInit, so an exception from the driver call
        /// reaches the caller.
        /// </summary>
        public bool Init()
        {

            return ZenlanoCamSdk.ZenlanoCam_DriverInit();
        }
        /// <summary>
        /// Any exception from the driver is turned into false, so teardown code can call this
        /// without its own try block.
        /// </summary>
        public bool UnInit()
        {
            try
            {
                return ZenlanoCamSdk.ZenlanoCam_DriverUninit();
            }
            catch
            {
                return false;
            }

        }

        #region 连接相关
        //枚举
        public ZenlanoCam_Device[] EnumDevices()
        {
            // The buffer the driver fills with device records is sized at 0x20000 bytes.
            IntPtr pDevices = Marshal.AllocHGlobal(0x20000);
            // The driver fills the buffer and returns the record count, which Ptr2Device turns
            // into the managed array. The buffer is freed right after, so the returned devices
            // must not point into it.
            var devices = ZenlanoCamSdk.Ptr2Device(pDevices, (uint)ZenlanoCamSdk.ZenlanoCam_EnumDrivers(pDevices));
            Marshal.FreeHGlobal(pDevices);
            return devices;
        }
        //连接
        public bool OpenDevice(ZenlanoCam_Device device)
        {
            // The driver reports success as 0; any other code, or an exception, gives false.
            try
            {
                int ret = ZenlanoCamSdk.ZenlanoCam_OpenDriver(device.driverId);
                return ret == 0;
            }
            catch (Exception)
            {
                return false;
            }

        }
        //关闭
        public bool CloseDevice()
        {
            try
            {
                int ret = ZenlanoCamSdk.ZenlanoCam_CloseDriver();
                if (ret == 0)
                    return true;
                else return false;
            }
            catch
            {
                return false;
            }
        }

        //开始获取图像
        public bool StartDevice()
        {
            // Start and stop both treat a driver result of 0 as success and let exceptions
            // propagate.
            return ZenlanoCamSdk.ZenlanoCam_DriverStart() == 0;
        }

        //停止获取图像
        public bool StopDevice()
        {
            return ZenlanoCamSdk.ZenlanoCam_DriverStop() == 0;
        }

        #endregion

        public bool GetUSB3()
        {
            // The USB type is formatted as hex and compared to "3", so only a raw value of exactly
            // 3 matches; 0x30 would format as "30" and give false.
            return ZenlanoCamSdk.ZenlanoCam_ReturnUSBType().ToString("X") == "3";
        }
        public IntPtr GetImageData(ref ZenlanoCam_HeaderParam headerParam)
        {
            return ZenlanoCamSdk.ZenlanoCam_GetFrameData();
        }

        /// <summary>
        /// Width comes from the current ROI in binned units, e.g. a sensor ROI 640 wide at
        /// SampleBinning 2 gives 320.
        /// </summary>
        public bool GetWidth(out int width)
        {
            return GetHRoi(out _, out width);
        }
        public bool GetHeight(out int height)
        {
            return GetVRoi(out _, out height);
        }
        /// <summary>
        /// Only the maximum comes from the driver. The offset 0, minimum 4 and step 2 are fixed,
        /// and the maximum is not divided by SampleBinning.
        /// </summary>
        public bool GetWidthMax(out int x, out int widthMax, out int widthMin, out int widthInc)
        {
            x = 0;
            widthMin = 4;
            widthMax = ZenlanoCamSdk.ZenlanoCam_ReturnMaxWidth();
            widthInc = 2;
            return true;
        }
        public bool GetHeightMax(out int y, out int heightMax, out int heightMin, out int heightInc)
        {

            y = 0;
            heightMin = 4;
            heightInc = 2;
            // The source of the height range is picked in order: a positive Inf.FixedCount, else a
            // positive band count from Inf, else the driver maximum. A null Inf makes both ?.
            // comparisons false, so it falls through to the driver.
            if (Inf?.FixedCount > 0)
            {
                heightMax = Inf.FixedCount;
            }
            else if (Inf?.GetBandNumber(1) > 0)
            {
                // The presence test uses binning 1, but the start row and count are taken at the
                // current BandBinning.
                y = Inf.GetBandStart(BandBinning);
                heightMax = Inf.GetBandNumber(BandBinning);
            }
            else
            {
                heightMax = ZenlanoCamSdk.ZenlanoCam_ReturnMaxHeight();
            }


            return true;
        }


        #region FPS

        public bool GetFps(out float fps)
        {
            fps = 0;
            return ZenlanoCamSdk.ZenlanoCam_ReturnFpsInf(ref fps);
        }
        public bool SetFps(float fps)
        {
            return ZenlanoCamSdk.ZenlanoCam_SendFps(fps);
        }
        public bool GetFpsRange(out float max, out float min)
        {
            float exposureTime = 0;

            ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(ref exposureTime);
            // This is the highest frame rate the current exposure allows: 1000000 us divided by
            // the exposure, e.g. 10000 us gives 100 fps. An exposure of 0 gives float infinity,
            // and Math.Min then keeps the driver maximum.
            var exposureMaxFps = 1000000 / exposureTime;

            min = 0;
            max = 0;
            // If this read fails, max is still 0 and false is returned.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnMinFpsInf(ref min);

            if (!ret)
            {
                return false;
            }

            ret = ZenlanoCamSdk.ZenlanoCam_ReturnMaxFpsInf(ref max);
            // The driver's maximum is capped by the exposure limit, e.g. a driver maximum of 200
            // with an exposure of 10000 us reports 100.
            max = Math.Min(exposureMaxFps, max);
            if (!ret)
            {
                return false;
            }
            return true;
        }
        #endregion



        #region 其他
        public bool GetCamSN(out string sn)
        {
            uint serialNum = 0;

            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnCamSN(ref serialNum);

            // The serial is formatted as uppercase hex without padding, e.g. 0x1A2B becomes
            // "1A2B". The driver's result is passed through even when the serial read failed.
            sn = serialNum.ToString("X").TrimStart('0');
            return ret;

        }


        #endregion

        #region 曝光
        public bool GetExposureTime(out float exposureTime)
        {
            exposureTime = 0;
            return ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(ref exposureTime);
        }

        public bool SetExposureTime(float exposureTime)
        {

            // The current frame rate is read so that a longer exposure can first pull the frame
            // rate down to 1000000 / exposure fps; this method never raises the rate.
            float currentFps = 0;
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnFpsInf(ref currentFps);
            var exposureFps = 1000000 / exposureTime;
            // Example: 20000 us gives 50 fps. At a current 100 fps, 50 is sent first; at 30 fps
            // nothing is sent. If reading the rate failed, ret is false and neither the rate nor
            // the exposure is sent.
            if (exposureFps < currentFps)
            {
                ret = ret && ZenlanoCamSdk.ZenlanoCam_SendFps(exposureFps);
            }
            // A failed frame rate step fails the whole set, as the exposure would not fit a frame.
            return ret && ZenlanoCamSdk.ZenlanoCam_SendExposure(exposureTime);
        }

        public bool GetExposureTimeRange(out float max, out float min)
        {

            // The upper bound is a fixed 9999999 us; only the lower bound comes from the driver.
            max = 9999999;                //单位us
            min = 0;                    //单位us
            return ZenlanoCamSdk.ZenlanoCam_ReturnMinExposureInf(ref min);
        }
        #endregion

        #region 像素格式
        public bool GetPixelFormats(out List<EnumPixelFormat> pixelFormats)
        {
            pixelFormats = new List<EnumPixelFormat>();
            // The driver reports a single bit depth, so the list holds at most one format. A depth
            // not listed here returns false with an empty list.
            int bits = ZenlanoCamSdk.ZenlanoCam_ReturnBitList();
            switch (bits)
            {
                case 8:
                    pixelFormats.Add(EnumPixelFormat.Mono8);
                    break;
                case 12:
                    pixelFormats.Add(EnumPixelFormat.Mono12);
                    break;
                case 14:
                    pixelFormats.Add(EnumPixelFormat.Mono14);
                    break;
                case 16:
                    pixelFormats.Add(EnumPixelFormat.Mono16);
                    break;
                default:
                    return false;
            }
            return true;
        }

        public bool GetPixelFormat(out EnumPixelFormat pixelFormat)
        {
            // The mapping is the same as in GetPixelFormats, but a depth not listed here throws
            // NotSupportedException instead of returning false.
            int bits = ZenlanoCamSdk.ZenlanoCam_ReturnBitList();
            switch (bits)
            {
                case 8:
                    pixelFormat = EnumPixelFormat.Mono8;
                    break;
                case 12:
                    pixelFormat = EnumPixelFormat.Mono12;
                    break;
                case 14:
                    pixelFormat = EnumPixelFormat.Mono14;
                    break;
                case 16:
                    pixelFormat = EnumPixelFormat.Mono16;
                    break;
                default:
                    throw new NotSupportedException("未识别的PixelFormat");
            }
            return true;
        }
        #endregion

        #region Gain 增益
        public bool GetGain(out int gain)
        {
            gain = 0;
            uint driverGain = 0;
            // gain stays 0 when the driver read fails.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnGainInf(ref driverGain);
            if (!ret)
            {
                return false;
            }
            gain = (int)driverGain;
            return true;
        }

        public bool SetGain(int gain)
        {
            return ZenlanoCamSdk.ZenlanoCam_SendGain((uint)gain);
        }
        public bool GetGainRange(out int max, out int min)
        {
            max = 0;
            min = 0;
            uint driverMax = 0;
            uint driverMin = 0;
            // Both bounds are read before either output is set, so a failure on either leaves max
            // and min at 0.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnMaxGainInf(ref driverMax);
            if (!ret)
            {
                return false;
            }
            ret = ZenlanoCamSdk.ZenlanoCam_ReturnMinGainInf(ref driverMin);
            if (!ret)
            {
                return false;
            }
            max = (int)driverMax;
            min = (int)driverMin;
            return true;
        }


        #endregion

        #region Roi 单普通Roi相机的原版Roi方法
        /// <summary>
        /// 获取Roi
        /// </summary>
        public bool GetRoi(out int left, out int top, out int width, out int height)
        {
            uint sampleStart = 0, bandStart = 0, sampleLen = 0, bandLen = 0;
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref sampleStart, ref bandStart, ref sampleLen, ref bandLen);
            // Driver coordinates are in sensor units. Each value is divided by the cached binning
            // with integer division, e.g. sampleStart 101 at SampleBinning 2 gives left 50. The
            // outputs are computed even when the driver call fails.
            left = (int)sampleStart / SampleBinning;
            top = (int)bandStart / BandBinning;
            width = (int)sampleLen / SampleBinning;
            height = (int)bandLen / BandBinning;
            return ret;
        }

        public bool SetRoi(int left, int top, int width, int height)
        {

            // This is the inverse of GetRoi: caller values in binned units are multiplied back,
            // e.g. width 320 at SampleBinning 2 sends 640.
            uint sampleStart = (uint)(left * SampleBinning);
            uint bandStart = (uint)(top * BandBinning);
            uint sampleLen = (uint)(width * SampleBinning);
            uint bandLen = (uint)(height * BandBinning);
            return ZenlanoCamSdk.ZenlanoCam_SendRoi(sampleStart, bandStart, sampleLen, bandLen);
        }


        /// <summary>
        /// Sets only the row range, with the same scaling as SetRoi.
        /// </summary>
        public bool SetVRoi(int top, int height)
        {
            uint bandStart = (uint)(top * BandBinning);
            uint bandLen = (uint)(height * BandBinning);

            return ZenlanoCamSdk.ZenlanoCam_SendVRoi(bandStart, bandLen);

        }
        public bool GetVRoi(out int top, out int height)
        {
            uint sampleStart = 0, bandStart = 0, sampleLen = 0, bandLen = 0;
            // Reads the full ROI but keeps only the row part.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref sampleStart, ref bandStart, ref sampleLen, ref bandLen);
            top = (int)bandStart / BandBinning;
            height = (int)bandLen / BandBinning;
            return ret;
        }

        /// <summary>
        /// Column-only counterpart of SetVRoi, scaled by SampleBinning.
        /// </summary>
        public bool SetHRoi(int left, int width)
        {
            uint sampleStart = (uint)(left * SampleBinning);
            uint sampleLen = (uint)(width * SampleBinning);

            return ZenlanoCamSdk.ZenlanoCam_SendHRoi(sampleStart, sampleLen);
        }
        public bool GetHRoi(out int left, out int width)
        {
            uint sampleStart = 0, bandStart = 0, sampleLen = 0, bandLen = 0;
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref sampleStart, ref bandStart, ref sampleLen, ref bandLen);

            left = (int)sampleStart / SampleBinning;
            width = (int)sampleLen / SampleBinning;
            return ret;
        }
        #endregion

        #region 多Roi

        /// <summary>
        /// Each index from 0 to 7 has its own driver call; any other index sends nothing and
        /// returns false.
        /// </summary>
        public bool SetRoi(int index, bool enable, int top, int height)
        {
            // Every call waits 100 ms before sending, so setting all eight ROIs takes at least 0.8
            // s.
            System.Threading.Thread.Sleep(100);
            bool ret = false;
            uint bandStart = (uint)(top * BandBinning);
            uint bandLen = (uint)(height * BandBinning);
            if (index == 0)
            {
                // ROI 0 is always sent as enabled; the enable argument applies only to indexes 1
                // to 7.
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid0VRoi(true, bandStart, bandLen);
            }
            else if (index == 1)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid1VRoi(enable, bandStart, bandLen);
            }
            else if (index == 2)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid2VRoi(enable, bandStart, bandLen);
            }
            else if (index == 3)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid3VRoi(enable, bandStart, bandLen);
            }
            else if (index == 4)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid4VRoi(enable, bandStart, bandLen);
            }
            else if (index == 5)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid5VRoi(enable, bandStart, bandLen);
            }
            else if (index == 6)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid6VRoi(enable, bandStart, bandLen);
            }
            else if (index == 7)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_SendFid7VRoi(enable, bandStart, bandLen);
            }

            return ret;

        }

        /// <param name="num">Roi个数</param>
        public bool GetRoiNum(out int num)
        {
            // The count is whatever the driver returns; this method itself always reports success.
            num = ZenlanoCamSdk.ZenlanoCam_ReturnRioList();
            return true;

        }

        public bool GetRoi(int index, out bool enable, out int top, out int height)
        {
            // For an index outside 0 to 7 no driver call is made, so enable is false, top and
            // height are 0, and false is returned.
            bool ret = false;
            enable = false;
            uint bandStart = 0;
            uint bandLen = 0;
            if (index == 0)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid0VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 1)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid1VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 2)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid2VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 3)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid3VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 4)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid4VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 5)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid5VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 6)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid6VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            else if (index == 7)
            {
                ret = ZenlanoCamSdk.ZenlanoCam_ReturnFid7VRoiInf(ref enable, ref bandStart, ref bandLen);
            }
            // Rows are scaled back to binned units as in GetVRoi.
            top = (int)bandStart / BandBinning;
            height = (int)bandLen / BandBinning;
            return ret;

        }

        public bool GetIsMulRoiMode()
        {

            uint mode = 0;
            // The driver call's own result is not used, and mode starts at 0, so a call that
            // leaves it untouched reports single ROI. Only a mode value of exactly 3 counts as
            // multi-ROI.
            var ret = ZenlanoCamSdk.ZenlanoCam_ReturnFidRoiInf(ref mode);   //default 0 单Roi
            return 3 == mode;

        }

        #endregion
        #region 外触发



        //返回False 代表开外触发
        public bool GetTriggerEnable(out bool enable)
        {
            enable = false;
            // The driver flag is true when external trigger is off, so it is inverted to give
            // enable true when triggering is on.
            var ret = ZenlanoCamSdk.ZenlanoCam_ReturnTriggerInf(ref enable);  //default true 代表关闭外触发
            enable = !enable;
            return ret;



        }

        public void GetTriggerActivations(out List<EnumTriggerActivation> activations)
        {
            activations = new List<EnumTriggerActivation>();
            // Each capability is one bit in a different hex digit; e.g. 0x1001 yields LevelLow and
            // RisingEdge, in the order tested here.
            int polaritys = ZenlanoCamSdk.ZenlanoCam_ReturnTriggerPolarityList();
            if ((polaritys & 0x01) == 1)
            {
                activations.Add(EnumTriggerActivation.LevelLow);
            }

            if ((polaritys & 0x10) == 0x10)
            {
                activations.Add(EnumTriggerActivation.LevelHigh);
            }

            if ((polaritys & 0x100) == 0x100)
            {
                activations.Add(EnumTriggerActivation.FallingEdge);
            }

            if ((polaritys & 0x1000) == 0x1000)
            {
                activations.Add(EnumTriggerActivation.RisingEdge);
            }
        }

        public void GetTriggerActivation(out EnumTriggerActivation activation)
        {
            // Driver codes 1 to 4 map to LevelLow, LevelHigh, FallingEdge and RisingEdge, and
            // SetTriggerActivation uses the same table in reverse. Any other code throws.
            var polarity = ZenlanoCamSdk.ZenlanoCam_ReturnTriggerPolarity();
            switch (polarity)
            {
                case 1:
                    activation = EnumTriggerActivation.LevelLow;
                    return;

                case 2:
                    activation = EnumTriggerActivation.LevelHigh;
                    return;

                case 3:
                    activation = EnumTriggerActivation.FallingEdge;
                    return;

                case 4:
                    activation = EnumTriggerActivation.RisingEdge;
                    return;
                default:
                    throw new NotSupportedException("未识别的TriggerActivation");
            }
        }

        public bool SetTriggerActivation(EnumTriggerActivation activation)
        {

            int polarity = 0;
            switch (activation)
            {
                case EnumTriggerActivation.LevelLow:
                    polarity = 1;
                    break;

                case EnumTriggerActivation.LevelHigh:
                    polarity = 2;
                    break;

                case EnumTriggerActivation.FallingEdge:
                    polarity = 3;
                    break;

                case EnumTriggerActivation.RisingEdge:
                    polarity = 4;
                    break;

                default:
                    // An activation not mapped here returns false without calling the driver.
                    return false;
            }

            return ZenlanoCamSdk.ZenlanoCam_SendTriggerPolarity(polarity);
        }



        public bool SetTriggerEnable(bool enable)
        {

            // This is inverted for the same reason as in GetTriggerEnable: the driver takes true
            // to mean triggering is off.
            return ZenlanoCamSdk.ZenlanoCam_SendTrigger(!enable);   //default true 代表关闭外触发
        }
        #endregion

        #region Binning
        public bool GetBandBinnings(out List<EnumBinning> binnings)
        {
            // One is always listed first; Two and Four are appended from bits of the driver's
            // binning mask.
            binnings = new List<EnumBinning>
            {
                EnumBinning.One
            };//默认是一倍的binning
            int BinMode = ZenlanoCamSdk.ZenlanoCam_ReturnBinningList();
            // Two is offered for bits 0x01, 0x100 or 0x1000000, and Four for 0x1000, 0x100000 or
            // 0x10000000. GetSampleBinnings reads the same mask with different bits, so one bit
            // can count differently per axis: 0x1000000 gives Two here but Four for samples.
            if ((BinMode & 0x01) == 0x01 || (BinMode & 0x100) == 0x100 || (BinMode & 0x1000000) == 0x1000000)
            {
                binnings.Add(EnumBinning.Two);
            }
            if ((BinMode & 0x1000) == 0x1000 || (BinMode & 0x100000) == 0x100000 || (BinMode & 0x10000000) == 0x10000000)
            {
                binnings.Add(EnumBinning.Four);
            }
            return true;
        }

        public bool GetBandBinning(out EnumBinning binning)
        {
            uint step = 0;
            // Besides reporting the step, this refreshes the cached BandBinning that all row
            // scaling uses. Any step other than 1, 2 or 4, including the initial 0, falls back to
            // One and a factor of 1.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnBinningVSizeInf(ref step);
            switch (step)
            {
                case 1:
                    binning = EnumBinning.One;
                    BandBinning = 1;
                    break;
                case 2:
                    binning = EnumBinning.Two;
                    BandBinning = 2;
                    break;
                case 4:
                    binning = EnumBinning.Four;
                    BandBinning = 4;
                    break;
                default:
                    binning = EnumBinning.One;
                    BandBinning = 1;

                    break;
            }
            return ret;
        }

        public bool GetSampleBinnings(out List<EnumBinning> binnings)
        {
            binnings = new List<EnumBinning>
            {
                EnumBinning.One
            };//默认是一倍的binning
            int BinMode = ZenlanoCamSdk.ZenlanoCam_ReturnBinningList();
            // Sample Two comes from 0x10 or 0x100, and Four from 0x10000, 0x1000000 or 0x10000000.
            // For example, a mask of 0x100 offers Two on both axes.
            if ((BinMode & 0x10) == 0x10 || (BinMode & 0x100) == 0x100)
            {
                binnings.Add(EnumBinning.Two);
            }
            if ((BinMode & 0x10000) == 0x10000 || (BinMode & 0x1000000) == 0x1000000 || (BinMode & 0x10000000) == 0x10000000)
            {
                binnings.Add(EnumBinning.Four);
            }
            return true;
        }

        public bool GetSampleBinning(out EnumBinning binning)
        {
            uint step = 0;
            // This refreshes the cached SampleBinning the same way GetBandBinning refreshes
            // BandBinning. Call it after connecting so that column scaling matches the camera.
            bool ret = ZenlanoCamSdk.ZenlanoCam_ReturnBinningHSizeInf(ref step);
            switch (step)
            {
                case 1:
                    binning = EnumBinning.One;
                    SampleBinning = 1;
                    break;
                case 2:
                    binning = EnumBinning.Two;
                    SampleBinning = 2;
                    break;
                case 4:
                    binning = EnumBinning.Four;
                    SampleBinning = 4;

                    break;
                default:
                    binning = EnumBinning.One;
                    SampleBinning = 1;
                    break;
            }
            return ret;

        }

        public bool SetSampleBinning(EnumBinning binning)
        {
            uint bin = 0;
            switch (binning)
            {
                case EnumBinning.One:
                    bin = 1;
                    break;
                case EnumBinning.Two:
                    bin = 2;
                    break;
                case EnumBinning.Four:
                    bin = 4;
                    break;
                default:
                    break;
            }
            // The cache changes only when the driver accepts the new factor, so ROI scaling keeps
            // the old factor after a rejected call.
            bool ret = ZenlanoCamSdk.ZenlanoCam_SendBinningHSize(bin);
            if (ret)
            {
                SampleBinning = (int)bin;
            }
            return ret;

        }

        public bool SetBandBinning(EnumBinning binning)
        {
            uint bin = 0;
            switch (binning)
            {
                case EnumBinning.One:
                    bin = 1;
                    break;
                case EnumBinning.Two:
                    bin = 2;
                    break;
                case EnumBinning.Four:
                    bin = 4;
                    break;
                default:
                    break;
            }

            // The same rule as in SetSampleBinning applies: BandBinning is updated only on
            // success. Existing ROI settings are not resent by this method.
            bool ret = ZenlanoCamSdk.ZenlanoCam_SendBinningVSize(bin);
            if (ret)
            {
                BandBinning = (int)bin;
            }
            return ret;


        }

        //默认使用这种模式
        public bool SetBinningMode(ZenlanoCam_BinningMode mode = ZenlanoCam_BinningMode.binningSum)
        {
            bool enable = false;
            // The driver flag is true for averaging and false for summing; GetBinningMode reads it
            // back with the same meaning.
            if (mode == ZenlanoCam_BinningMode.binningAvg)
            {
                enable = true;
            }
            return ZenlanoCamSdk.ZenlanoCam_SendBinningMode(enable);
        }

        public bool GetBinningMode(out ZenlanoCam_BinningMode mode)
        {
            bool enable = false;
            var ret = ZenlanoCamSdk.ZenlanoCam_ReturnBinningModeInf(ref enable);
            // enable starts false, so a read that leaves it untouched reports Sum.
            mode = enable ? ZenlanoCam_BinningMode.binningAvg : ZenlanoCam_BinningMode.binningSum;
            return ret;
        }
        #endregion

        public void GetExposureMode(out EnumExposureMode exposureMode)
        {
            bool enable = false;
            // The AGC flag decides the mode: true means Continuous and false means Timed. A failed
            // read also gives Timed.
            bool ok = ZenlanoCamSdk.ZenlanoCam_ReturnAgcInf(ref enable);
            if (ok)
            {
                exposureMode = enable ? EnumExposureMode.Continuous : EnumExposureMode.Timed;
            }
            else
            {
                exposureMode = EnumExposureMode.Timed;
            }
        }

        public bool SetExposureMode(EnumExposureMode exposureMode)
        {
            // Every mode other than Timed switches AGC on.
            bool enable = exposureMode != EnumExposureMode.Timed;
            return ZenlanoCamSdk.ZenlanoCam_SendAgc(enable);
        }

        public bool GetSampleDirection(out EnumDirection direction)
        {
            bool enable = false;
            // Horizontal flip maps to sample direction and vertical flip to band direction; a set
            // flag means Reverse.
            bool ok = ZenlanoCamSdk.ZenlanoCam_ReturnHFlipInf(ref enable);
            direction = enable ? EnumDirection.Reverse : EnumDirection.Forward;
            return ok;
        }

        public bool SetSampleDirection(EnumDirection direction)
        {
            // Only Reverse sets the flip flag; Forward and any other value clear it.
            bool enable = direction == EnumDirection.Reverse;
            return ZenlanoCamSdk.ZenlanoCam_SendHFlip(enable);
        }

        public bool GetBandDirection(out EnumDirection direction)
        {
            bool enable = false;
            bool ok = ZenlanoCamSdk.ZenlanoCam_ReturnVFlipInf(ref enable);
            direction = enable ? EnumDirection.Reverse : EnumDirection.Forward;
            return ok;
        }

        public bool SetBandDirection(EnumDirection direction)
        {
            bool enable = direction == EnumDirection.Reverse;
            return ZenlanoCamSdk.ZenlanoCam_SendVFlip(enable);
        }
    }
}
