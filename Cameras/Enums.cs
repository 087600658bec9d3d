/*
 * Defines the value sets shared by the camera drivers, plus a lookup that turns error codes into
 * display text. Several enums give one value many names, so the different spellings drivers use
 * compare equal. EnumBinning and EnumPixelFormat carry their factor and bit depth as the numeric
 * value, so casting to int gives a usable number.
 */
using System.Collections.Generic;

namespace Cameras
{
    /// <summary>
    /// 相机传感器类型
    /// </summary>
    public enum EnumSensorType
    {
        Unknown = 0,
        VNIR = 1,   //可见近红外
        LNIR = 2,   //短波红外
        M8 = 3,
    }

    /// <summary>
    /// 相机连接方式
    /// </summary>
    public enum EnumConnectionMethod
    {
        USB2_0 = 0,
        USB3_0 = 1,
        CameraLink = 2,
        INDIRECT = 3,   //间接连接（不支持）
    }

    /// <summary>
    /// 参数类型，同一参数的多个名称取同一值
    /// </summary>
    public enum EnumParamType
    {
        /// <summary>
        /// A member without an explicit value takes the previous member's value plus one, so each
        /// alias sits right after its target. An alias inserted elsewhere would restart the count
        /// and make later members collide.
        /// </summary>
        PixelFormat,
        ExposureTime,
        FrameRate,
        Framerate = FrameRate,
        AcquisitionFrameRate = FrameRate,
        /// <summary>
        /// For example, AcquisitionFrameRate equals FrameRate (2), so Gain becomes 3 and BandROI 9.
        /// Inserting a member above shifts every later value.
        /// </summary>
        Gain,
        ExposureMode,
        TriggerMode,
        TriggerActivation,
        SampleBinning,
        BandBinning,
        BandROI,
        BandROIChanged = BandROI,
        Samples,
        Bands,
        Wavelength,
        SampleDirection,
        SampleScanDirection = SampleDirection,
        BandDirection,
        BandScanDirection = BandDirection,
        BandDirectionChanged = BandDirection,
    }

    /// <summary>
    /// 合并倍数，值即倍数
    /// </summary>
    public enum EnumBinning
    {
        /// <summary>
        /// Casting gives the factor directly: (int)EnumBinning.Two is 2, which ZenlanoCamera uses
        /// to multiply a binned row number back to a sensor row.
        /// </summary>
        One = 1,
        x01 = One,
        Binning_1 = One,
        Two = 2,
        Four = 4,
    }

    /// <summary>
    /// 像素格式，值即位深
    /// </summary>
    public enum EnumPixelFormat
    {
        /// <summary>
        /// GrabData stores Mono8 in one byte per sample and every other format in two.
        /// </summary>
        Mono8 = 8,
        Octet = Mono8,
        Mono12 = 12,
        Mono14 = 14,
        Mono16 = 16,
    }

    public enum EnumTriggerMode
    {
        Off = 0,
        TriggerModeOff = Off,
        On = 1,
        TriggerModeOn = On,
        PositiveEdge = 2,   //上升沿触发（CameraLink相机开启触发时的读数）
    }

    public enum EnumTriggerActivation
    {
        RisingEdge,
        FallingEdge,
        AnyEdge,
        LevelHigh,
        LevelLow,
    }

    public enum EnumExposureMode
    {
        Off,
        Timed,
        Once,
        Continuous,
    }

    /// <summary>
    /// 扫描方向：正向（Normal、Forward、Left）与反向（Reverse、Right）
    /// </summary>
    public enum EnumDirection
    {
        Normal = 0,
        Forward = Normal,
        Left = Normal,
        Reverse = 1,
        Right = Reverse,
    }

    /// <summary>
    /// 错误码
    /// </summary>
    public enum EnumResultErrorCode
    {
        /// <summary>
        /// Codes count up from 1001 (OpStart) to 1010 (GetParamFailed), and the numbers appear in
        /// user messages, so new members belong at the end of their group.
        /// </summary>
        OpStart = 1001,
        OpStop,
        CameraConfigMissing,
        CameraCreateFailed,
        CameraConnectFailed,
        CameraOpenFailed,
        CameraParamSetFailed,
        CameraStartGrabFailed,
        CameraEndGrabFailed,
        GetParamFailed,
        /// <summary>
        /// This group runs from 2001 to 2009.
        /// </summary>
        OPEN_SERIALPORT_FAILED = 2001,
        READ_WAVELENGTH_ERROR,
        READ_CALIBERINFO_ERROR,
        READ_CONNECTIONTYPE_ERROR,
        READ_DATA,
        SEND_COMMAND_FAILED,
        FILE_INVALID,
        CAMERA_CONNECTION_TYPE_ERROR,
        QUERY_CAMERA_FROM_FIGSPECINF_FAILED,
    }

    /// <summary>
    /// 错误码对应的提示文字
    /// </summary>
    public static class ResultErrorMessage
    {
        private static readonly Dictionary<EnumResultErrorCode, string> messages = new Dictionary<EnumResultErrorCode, string>
        {
            { EnumResultErrorCode.OpStart, "相机未打开，无法开始采集" },
            { EnumResultErrorCode.OpStop, "相机未打开，无法停止采集" },
            { EnumResultErrorCode.CameraConfigMissing, "相机配置文件缺失" },
            { EnumResultErrorCode.CameraCreateFailed, "相机驱动初始化失败" },
            { EnumResultErrorCode.CameraConnectFailed, "相机连接失败" },
            { EnumResultErrorCode.CameraOpenFailed, "相机打开失败" },
            { EnumResultErrorCode.CameraParamSetFailed, "相机参数设置失败" },
            { EnumResultErrorCode.CameraStartGrabFailed, "相机开始采集失败" },
            { EnumResultErrorCode.CameraEndGrabFailed, "相机停止采集失败" },
            { EnumResultErrorCode.GetParamFailed, "相机参数读取失败" },
            { EnumResultErrorCode.OPEN_SERIALPORT_FAILED, "串口打开失败" },
            { EnumResultErrorCode.READ_WAVELENGTH_ERROR, "读取波长信息失败" },
            { EnumResultErrorCode.READ_CALIBERINFO_ERROR, "读取校准信息失败" },
            { EnumResultErrorCode.READ_CONNECTIONTYPE_ERROR, "读取连接方式失败" },
            { EnumResultErrorCode.READ_DATA, "发送采集参数失败" },
            { EnumResultErrorCode.SEND_COMMAND_FAILED, "发送指令失败" },
            { EnumResultErrorCode.FILE_INVALID, "参数无效" },
            { EnumResultErrorCode.CAMERA_CONNECTION_TYPE_ERROR, "相机设备的连接方式错误" },
            { EnumResultErrorCode.QUERY_CAMERA_FROM_FIGSPECINF_FAILED, "连接FS2X相机设备失败，设备类型不支持或被其他程序占用" },
        };

        /// <summary>
        /// Appends the numeric code to the text, so CameraOpenFailed gives "相机打开失败(1006)". A value
        /// with no entry, such as a cast integer 5, gives "错误(5)".
        /// </summary>
        public static string Invoke(EnumResultErrorCode code)
        {
            return messages.TryGetValue(code, out string text) ? $"{text}({(int)code})" : $"错误({(int)code})";
        }
    }
}
