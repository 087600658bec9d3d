namespace Singlechips.Entities
{
    /// <summary>
    /// 电路板信息（ReadDeviceInfo，81 字节：标志位 1，设备编码/整机型号/仪器序列号/电路板序列号各 16，软件/硬件版本各 8）
    /// </summary>
    public class SinglechipInfo
    {
        public bool EnableWavelength { get; set; }  //标志位 bit0 支持波长
        public bool EnableMotor { get; set; }       //bit1 支持电机
        public bool IsNeutral { get; set; }         //bit2 中性包装
        public bool IsPrototype { get; set; }       //bit3 原型机
        public string DeviceCode { get; set; }
        public string DisplayModel { get; set; }
        public string SerialNumber { get; set; }
        public string InternalNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string HardwareVersion { get; set; }
    }

    /// <summary>
    /// 波长信息（ReadWaveLength，179 字节，对应 WebAPI 的 DeviceSettingWaveLengthInfo）：
    /// 相机类型 1，相机序列号 16，像素大小 4，A~E 各 4，波段数 2，合并 1，起始波段 2，波段数量 2，
    /// X/Y 翻转各 1，标定点数 1，标定波长 16×4，标定像素 16×4（小端）
    /// </summary>
    public class WaveLengthInfo
    {
        public const int MaxFitItems = 16;
        public byte SensorType { get; set; }
        public byte[] SensorSN { get; set; }
        public float PixelSize { get; set; }
        public float A { get; set; }
        public float B { get; set; }
        public float C { get; set; }
        public float D { get; set; }
        public float E { get; set; }
        public int Bands { get; set; }
        public byte Binning { get; set; }
        public ushort BandStart { get; set; }
        public ushort BandNumber { get; set; }
        public byte ReverseX { get; set; }
        public byte ReverseY { get; set; }
        public float[] Wavelengths { get; set; }
        public float[] Pixels { get; set; }
    }

    /// <summary>
    /// 校准信息（ReadCaliberInfo，8 字节）：电机最大速度 步/秒 4，推扫导轨螺距 mm 4
    /// </summary>
    public class CaliberInfo
    {
        public int Motor_MaxSpeed { get; set; }
        public float Pitch { get; set; }
    }

    /// <summary>
    /// 推扫参数（SendGrabParams，9 字节）：帧率 4，推扫行数 4，空间合并 1
    /// </summary>
    public struct StructGrabParams
    {
        public float AcquisitionFrameRate { get; set; }
        public int SpatialPixel { get; set; }
        public byte SpatialBinning { get; set; }
    }
}
