/*
 * Wraps one FS2X camera together with its per-serial-number configuration files, keeping an
 * in-memory copy of the camera's parameters in step with the device. OpenCamera hands previously
 * saved parameters to the camera when a camera config file exists. InitCameraConfig then loads the
 * display, correction and parameter settings, either pushes the saved values to the device or
 * builds defaults, reads everything back through Camera_ParmChanged, and saves. Camera_ParmChanged
 * copies device values first and raises PropertyChanged only afterwards, and only for the service
 * CamerasHelper marks as selected. Expected order is OpenCamera, InitCameraConfig, then
 * CloseCamera to save and release.
 */
using Cameras;
using Cameras.Parms;

using FigSpecCamModel.Entitys;
using FigSpecCamModel.Enums;

using FS2XCameras;

using Globalization;

using System;
using System.Collections.Generic;
using System.Linq;

namespace FigSpecCamHelper
{
    public class CameraService
    {

        /// <summary>
        /// When false, Camera_ParmChanged returns at once, so change notifications fired while
        /// SetAllCameraParams writes parameters one by one cannot overwrite settings that are still
        /// being applied.
        /// </summary>
        private bool syncParam = true;

        /// <summary>
        /// 是否保留
        /// </summary>
        public bool IsRetain { get; set; } = true;

        /// <summary>
        /// 驱动程序是否安装
        /// </summary>
        public bool IsDriverInstalled { get; set; } = true;


        /// <summary>
        /// Invoked by ChangeValue with an E_PropertyType as the first argument and null as the
        /// second.
        /// </summary>
        public PropertyChangedHandler  PropertyChanged;

        /// <summary>
        /// False both when Camera is null, as after Camera_ConnectionLost, and when the device
        /// reports it is not open.
        /// </summary>
        public bool Connected => Camera?.IsOpen ?? false;

        public string Caption => $"{"相机".ToMultiLanguage()}: {CameraInfo.InstrumentSN}";

        public bool BlackCalibrationShutter => Camera?.Info?.BlackCalibrationShutter ?? false;

        public FS2XCameraInfo CameraInfo { get; set; }
        /// <summary>
        /// Cleared to null by Camera_ConnectionLost, which is why several members use
        /// null-conditional access on it.
        /// </summary>
        public FS2XCamera Camera { get; set; }


        public CameraParamsSetting CameraParamsSetting { get; set; }
        public CorrectSetting CorrectSetting { get; set; }
        public DisplaySetting DisplaySetting { get; set; }

        public DataHandler DataHandler { get; set; }

        public LensHelper LensHelper { get; set; }

        /// <summary>
        /// Camera and CameraInfo must already be set. The loss handler is attached before opening,
        /// and the nine saved parameters are passed in a fixed order; wavelength and directions are
        /// not among them.
        /// </summary>
        public void OpenCamera()
        {
            Camera.ConnectionLost += Camera_ConnectionLost;

            // Same file, keyed by serial number, that SaveConfig writes CameraParamsSetting to.
            var model = FileInfoHelper.GetModelFromFile<CameraParamsSetting>(FileInfoHelper.GetCameraConfigFileName(CameraInfo.InstrumentSN));

            if (model != null)
            {
                var baseParams = new List<IBaseParam>();

                baseParams.AddRange(new List<IBaseParam>
                {
                    model.PixelFormat ,
                    model.ExposureTime,
                    model.FrameRate ,
                    model.Gain ,
                    model.SampleBinning,
                     model.BandBinning ,
                    model.BandROI,
                     model.Samples,
                     model.Bands
                });

                Camera.OpenCamera(baseParams.ToArray());
            }
            else
            {
                Camera.OpenCamera();
            }
        }

        /// <summary>
        /// Disposes and drops the camera, so Connected turns false, then calls the shared
        /// CamerasHelper callback so listeners can react.
        /// </summary>
        private void Camera_ConnectionLost()
        {
            Camera?.Dispose();
            Camera = null;

            CamerasHelper.AllCameraConnectedStatusChange?.Invoke();
        }

        /// <summary>
        /// Must run after OpenCamera because it reads from the device. Display and correction
        /// settings are loaded first because the default branch below writes into DisplaySetting.
        /// </summary>
        public void InitCameraConfig()
        {

            Camera.ParamChanged += Camera_ParmChanged;


            //初始化显示配置
            DisplaySetting = FileInfoHelper.GetModelFromFile<DisplaySetting>(FileInfoHelper.GetDisplayConfigFileName(CameraInfo.InstrumentSN)) ?? new DisplaySetting();

            //初始化校正配置
            CorrectSetting = FileInfoHelper.GetModelFromFile<CorrectSetting>(FileInfoHelper.GetCorrectConfigFileName(CameraInfo.InstrumentSN)) ?? new CorrectSetting();

            //初始化相机参数配置
            CameraParamsSetting = FileInfoHelper.GetModelFromFile<CameraParamsSetting>(FileInfoHelper.GetCameraConfigFileName(CameraInfo.InstrumentSN));

            if (CameraParamsSetting == null)
            {
                CameraParamsSetting = new CameraParamsSetting();

                // Wavelengths are read first because the range check depends on them: a list
                // spanning 400 to 1000 counts as standard and gets channels 620/550/450/700, while
                // one spanning 900 to 1700 gets 1250 for every channel. RefreshDisplaySetting
                // later moves these to the nearest wavelength the camera has.
                CameraParamsSetting.WaveLength = Camera.GetWavelength().Value;

                //当前相机相机波长范围不足 则判断为特殊规格相机
                bool defaultWl = CameraParamsSetting.WaveLength.First() >= 300 && CameraParamsSetting.WaveLength.Last() <= 1100;

                //默认显示通道 值配置为使用该规格相机最大范围值
                DisplaySetting.ChannelR = defaultWl ? 620 : 1250;
                DisplaySetting.ChannelG = defaultWl ? 550 : 1250;
                DisplaySetting.ChannelB = defaultWl ? 450 : 1250;
                DisplaySetting.ChannelGrey = defaultWl ? 700 : 1250;

                //默认门限值
                DisplaySetting.ThresholdGrey = defaultWl ? CameraParamsSetting.BitSize * 0.5f : CameraParamsSetting.BitSize * (1 / 8f);
                // Thresholds are fractions of BitSize taken from the freshly built
                // CameraParamsSetting, before GetAllCameraParams reads the pixel format. If
                // BitSize were 4095, grey would be 2047.5 in the standard range and 511.875
                // otherwise.
                DisplaySetting.ThresholdR = defaultWl ? CameraParamsSetting.BitSize * 0.29f : CameraParamsSetting.BitSize * (1 / 8f);
                DisplaySetting.ThresholdG = defaultWl ? CameraParamsSetting.BitSize * 0.4f : CameraParamsSetting.BitSize * (1 / 8f);
                DisplaySetting.ThresholdB = defaultWl ? CameraParamsSetting.BitSize * 0.146f : CameraParamsSetting.BitSize * (1 / 8f);
            }
            else
            {
                // A saved file exists, so its values are pushed to the device instead of building
                // defaults.
                SetAllCameraParams();
            }

            // Runs in both branches, so the stored settings end up holding what the device
            // actually accepted; reading Wavelength here also snaps the display channels.
            GetAllCameraParams();

            // Identity fields always come from CameraInfo, replacing whatever the loaded file
            // held.
            CameraParamsSetting.DeviceCode = CameraInfo.DeviceCode;
            CameraParamsSetting.InstrumentSN = CameraInfo.InstrumentSN;

            CameraParamsSetting.DisplayModel = CameraInfo.DisplayModel;

            var suporetLens = Camera.GetLensSupport();
            CameraParamsSetting.IsSupportLensSetting = suporetLens;
            Console.WriteLine("是否支持自动调整镜头:" + suporetLens.ToString());

            // Writing all three files here means the next OpenCamera finds a camera config file.
            SaveConfig();
        }

        /// <summary>
        /// Writes pixel format, exposure, frame rate, the two binnings and every band zone, with
        /// read-back suspended until the last write.
        /// </summary>
        public void SetAllCameraParams()
        {
            syncParam = false;

            Camera.SetPixelFormat(CameraParamsSetting.PixelFormat.Value);
            Camera.SetExposureTime(CameraParamsSetting.ExposureTime.Value);
            Camera.SetAcquisitionFrameRate(CameraParamsSetting.FrameRate.Value);

            Camera.SetBandBinning(CameraParamsSetting.BandBinning.Value);
            Camera.SetSampleBinning(CameraParamsSetting.SampleBinning.Value);

            // The null-conditional comparison is false when BandROI or its zones are null, so
            // those cases skip the loop.
            if (CameraParamsSetting.BandROI?.BandZones?.Count > 0)
            {
                foreach (var item in CameraParamsSetting.BandROI.BandZones)
                {
                    Camera.SetBandROI(item);
                }
            }
            syncParam = true;
        }

        /// <summary>
        /// All twelve types go in one call, so every value is refreshed before any interface
        /// notification is raised.
        /// </summary>
        public void GetAllCameraParams()
        {
            Camera_ParmChanged(
                EnumParamType.PixelFormat,
                EnumParamType.ExposureTime,
                EnumParamType.FrameRate,

                EnumParamType.Gain,

                EnumParamType.BandBinning,
                EnumParamType.SampleBinning,

                EnumParamType.BandROI,

            EnumParamType.Samples,
            EnumParamType.Bands,

            EnumParamType.Wavelength,

            EnumParamType.SampleDirection,
            EnumParamType.BandDirection);
        }

        /// <summary>
        /// Saves first, which needs only CameraInfo and the settings, so it also works after a lost
        /// connection; Dispose runs whether or not the camera was open.
        /// </summary>
        public void CloseCamera()
        {
            SaveConfig();

            if (Camera?.IsGrab ?? false)
            {
                Camera.StopGrab();
            }

            if (Connected)
            {
                Camera.CloseCamera();
            }
            Camera?.Dispose();
        }

        /// <summary>
        /// Serves both as the Camera.ParamChanged handler and as a direct call. The first pass
        /// updates data for all given types and the second notifies, so a listener never sees a
        /// half-updated state.
        /// </summary>
        public void Camera_ParmChanged(params EnumParamType[] paramTypes)
        {
            if (!syncParam) { return; }

            //先更新数据参数

            foreach (var paramType in paramTypes)
            {
                switch (paramType)
                {
                    case EnumParamType.ExposureTime:
                        CameraParamsSetting.ExposureTime = Camera.GetExposureTime();
                        break;
                    case EnumParamType.FrameRate:
                        CameraParamsSetting.FrameRate = Camera.GetAcquisitionFrameRate();
                        break;
                    case EnumParamType.BandBinning:
                        CameraParamsSetting.BandBinning = Camera.GetBandBinning();
                        break;
                    case EnumParamType.SampleBinning:
                        CameraParamsSetting.SampleBinning = Camera.GetSampleBinning();
                        break;
                    case EnumParamType.PixelFormat:
                        CameraParamsSetting.PixelFormat = Camera.GetPixelFormat();
                        break;
                    case EnumParamType.Gain:
                        CameraParamsSetting.Gain = Camera.GetGain();
                        break;
                    case EnumParamType.Wavelength:
                        // WaveLength must be updated before RefreshDisplaySetting, which searches
                        // that list.
                        CameraParamsSetting.WaveLength = Camera.GetWavelength().Value;
                        CameraParamsSetting.AllWaveLength = Camera.GetWavelength().Items;

                        RefreshDisplaySetting();

                        break;
                    case EnumParamType.BandROI:
                        CameraParamsSetting.BandROI = Camera.GetBandROI();
                        break;
                    case EnumParamType.Samples:
                        CameraParamsSetting.Samples = Camera.GetSamples();

                        //第一次直接赋值
                        if (CameraParamsSetting.LineZone == null || CameraParamsSetting.LineZone.AllZoneEnable)
                        {
                            // An unset zone, or one covering the whole line, is resized to the
                            // current Samples. Otherwise a zone larger than the sensor is shrunk:
                            // a stored size of 2048 with 1024 samples becomes 1024. Equal or
                            // smaller sizes are kept.
                            CameraParamsSetting.LineZone = new LineZone { Size = CameraParamsSetting.Samples.Value };
                        }
                        else if (CameraParamsSetting.LineZone.Size > CameraParamsSetting.Samples.Value)
                        {
                            CameraParamsSetting.LineZone = new LineZone
                            {
                                AllZoneEnable = CameraParamsSetting.LineZone.AllZoneEnable,
                                Size = CameraParamsSetting.Samples.Value
                            };
                        }

                        break;
                    case EnumParamType.Bands:
                        CameraParamsSetting.Bands = Camera.GetBands();
                        break;
                    case EnumParamType.SampleDirection:
                        CameraParamsSetting.SampleDirection = Camera.GetSampleDirection();
                        break;
                    case EnumParamType.BandDirection:
                        CameraParamsSetting.BandDirection = Camera.GetBandDirection();
                        break;
                }
            }

            //再触发界面刷新
            foreach (var paramType in paramTypes)
            {
                // Only these five types raise notifications; the rest update data silently. A
                // pixel format change is reported as Limit.
                switch (paramType)
                {
                    case EnumParamType.PixelFormat:
                        ChangeValue(E_PropertyType.Limit);
                        break;
                    case EnumParamType.Wavelength:
                        ChangeValue(E_PropertyType.Wavelength);
                        break;
                    case EnumParamType.BandROI:
                        ChangeValue(E_PropertyType.ROI);
                        break;
                    case EnumParamType.Samples:
                        ChangeValue(E_PropertyType.LineZone);
                        break;
                    case EnumParamType.Bands:
                        ChangeValue(E_PropertyType.Spectrum);
                        break;
                }
            }
        }

        /// <summary>
        /// Only the selected service notifies, so changes on background cameras do not refresh the
        /// shared interface.
        /// </summary>
        private void ChangeValue(E_PropertyType type)
        {
            if (CamerasHelper.CameraServiceSelected == null) { return; }

            if (this != CamerasHelper.CameraServiceSelected)
            {
                return;
            }

            //触发界面对应组件刷新
            PropertyChanged?.Invoke(type, null);
        }

        /// <summary>
        /// Overwrites all three per-serial files with the current in-memory settings.
        /// </summary>
        public void SaveConfig()
        {
            FileInfoHelper.SaveModelToFile(DisplaySetting, FileInfoHelper.GetDisplayConfigFileName(CameraInfo.InstrumentSN));
            FileInfoHelper.SaveModelToFile(CorrectSetting, FileInfoHelper.GetCorrectConfigFileName(CameraInfo.InstrumentSN));
            FileInfoHelper.SaveModelToFile(CameraParamsSetting, FileInfoHelper.GetCameraConfigFileName(CameraInfo.InstrumentSN));
        }

        /// <summary>
        /// 界面配置的波长值 需要转换成当前相机合适的通道通道
        /// </summary>
        public void RefreshDisplaySetting()
        {
            // Each configured channel is replaced by the value and index pair returned for it from
            // the camera's wavelength list, so every Channel and Index pair refers to the same
            // entry of that list.
            var (valueR, indexR) = CameraParamsSetting.WaveLength.GetAbsNearValue(DisplaySetting.ChannelR);
            var (valueG, indexG) = CameraParamsSetting.WaveLength.GetAbsNearValue(DisplaySetting.ChannelG);
            var (valueB, indexB) = CameraParamsSetting.WaveLength.GetAbsNearValue(DisplaySetting.ChannelB);
            var (valueGrey, indexGrey) = CameraParamsSetting.WaveLength.GetAbsNearValue(DisplaySetting.ChannelGrey);

            DisplaySetting.ChannelR = valueR;
            DisplaySetting.IndexR = indexR;

            DisplaySetting.ChannelG = valueG;
            DisplaySetting.IndexG = indexG;

            DisplaySetting.ChannelB = valueB;
            DisplaySetting.IndexB = indexB;

            DisplaySetting.ChannelGrey = valueGrey;
            DisplaySetting.IndexGrey = indexGrey;
        }
    }
}
