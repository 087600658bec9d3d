using Cameras;
using Cameras.Parms;

namespace FigSpecCamModel.Entitys
{
    /// <summary>
    /// 相机参数配置，按仪器序列号保存
    /// </summary>
    public class CameraParamsSetting
    {
        public PixelFormat PixelFormat { get; set; }
        public ExposureTime ExposureTime { get; set; }
        public AcquisitionFrameRate FrameRate { get; set; }
        public Gain Gain { get; set; }
        public SampleBinning SampleBinning { get; set; }
        public BandBinning BandBinning { get; set; }
        public BandROI BandROI { get; set; }
        public Samples Samples { get; set; }
        public Bands Bands { get; set; }
        public SampleDirection SampleDirection { get; set; }
        public BandDirection BandDirection { get; set; }

        public float[] WaveLength { get; set; }     //当前波段的波长
        public float[] AllWaveLength { get; set; }  //传感器全部波段的波长

        /// <summary>
        /// 像素值的范围（2 的位深次方）；像素格式未读到前按 12 位
        /// </summary>
        public int BitSize => 1 << (int)(PixelFormat?.Value ?? EnumPixelFormat.Mono12);

        public LineZone LineZone { get; set; }

        public string DeviceCode { get; set; }
        public string InstrumentSN { get; set; }
        public string DisplayModel { get; set; }
        public bool IsSupportLensSetting { get; set; }
    }

    /// <summary>
    /// 显示配置：RGB 与灰度通道的波长、波段索引、门限
    /// </summary>
    public class DisplaySetting
    {
        public float ChannelR { get; set; }
        public float ChannelG { get; set; }
        public float ChannelB { get; set; }
        public float ChannelGrey { get; set; }

        public int IndexR { get; set; }
        public int IndexG { get; set; }
        public int IndexB { get; set; }
        public int IndexGrey { get; set; }

        public float ThresholdR { get; set; }
        public float ThresholdG { get; set; }
        public float ThresholdB { get; set; }
        public float ThresholdGrey { get; set; }
    }

    /// <summary>
    /// 校正配置
    /// </summary>
    public class CorrectSetting
    {
    }

    /// <summary>
    /// 线区域：AllZoneEnable 时为整行，大小跟随采样点数
    /// </summary>
    public class LineZone
    {
        public float Size { get; set; }
        public bool AllZoneEnable { get; set; } = true;
    }
}
