/*
 * Holds what a spectrometer board reports about itself and its wavelength calibration, and
 * converts the calibrated band window between binning factors. CameraEnumerate matches cameras on
 * SensorType and SensorSN. The CameraLink driver places its row window using GetBandStart and
 * GetBandNumber.
 */
using System;

namespace Cameras
{
    /// <summary>
    /// 整机（光谱仪）信息：电路板读出的身份、波长标定与波段窗口。
    /// 标定（Coefficients、Bands、BandStart、BandNumber）均以 Binning 倍合并后的行为单位。
    /// </summary>
    public class FigSpecInf
    {
        public string DeviceCode { get; set; }      //电路板编码
        public string InternalSN { get; set; }      //电路板序列号
        public string InstrumentSN { get; set; }    //仪器序列号
        public string SensorSN { get; set; }        //相机序列号
        public EnumSensorType SensorType { get; set; }
        public string SoftwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string DisplayModel { get; set; }    //整机型号
        public DateTime CreateTime { get; set; }
        public string Description { get; set; }
        public bool IsNeutral { get; set; }         //是否中性包装
        public bool IsPrototype { get; set; }       //原型机
        public float PixelSize { get; set; }
        public bool ReverseX { get; set; }
        public bool ReverseY { get; set; }

        /// <summary>波长校正系数，Coefficients[i] 为行号 i 次方的系数（E, D, C, B, A）</summary>
        public float[] Coefficients { get; set; }
        public float[] Wavelengths { get; set; }    //标定点波长
        public float[] Pixels { get; set; }         //标定点像素
        public int Bands { get; set; }              //波段数
        /// <summary>
        /// Defaults to 1, and the conversions read any value below 1 as 1.
        /// </summary>
        public int Binning { get; set; } = 1;       //标定时的合并波段数
        public int BandStart { get; set; }          //起始波段
        public int BandNumber { get; set; }         //波段个数

        public int FixedCount { get; set; }         //固定波段数（大于0时为相机的最大高度）
        public float[] FixedWavelengths { get; set; }   //固定波长，只输出最接近这些波长的波段

        /// <summary>起始波段换算到 binning 倍合并后的行号</summary>
        public int GetBandStart(int binning)
        {
            // Multiplies before dividing, so a finer binning keeps full precision. BandStart 100
            // at Binning 2 gives 200 for binning 1 and 50 for binning 4. Integer division
            // truncates, so 3 at Binning 1 gives 1 for binning 2.
            return BandStart * Math.Max(1, Binning) / Math.Max(1, binning);
        }

        /// <summary>波段个数换算到 binning 倍合并后的行数</summary>
        public int GetBandNumber(int binning)
        {
            // Same conversion as GetBandStart, applied to the window length.
            return BandNumber * Math.Max(1, Binning) / Math.Max(1, binning);
        }
    }
}
