/*
 * Defines the byte-sized codes used to talk to the single-chip controller: the motor and
 * connection modes, the grab-complete status the controller reports on its own, and the command
 * codes that follow the AA header in each frame. Alias names share the value of their main name,
 * so either name compares equal.
 */
namespace Singlechips
{
    /// <summary>
    /// 电机模式
    /// </summary>
    public enum EnumMotorMode : byte
    {
        /// <summary>
        /// 自动扫描（仅相机，电机不推扫）
        /// </summary>
        Ionly = 0,
        /// <summary>
        /// Auto has the same value as Ionly, so both names compare equal and a cast from 0 matches
        /// either.
        /// </summary>
        Auto = Ionly,
        /// <summary>
        /// 手动/推扫（电机推扫）
        /// </summary>
        Motor = 1,
        Hand = Motor,
    }

    /// <summary>
    /// 连接方式
    /// </summary>
    public enum EnumConnectionType : byte
    {
        /// <summary>
        /// 单机
        /// </summary>
        Standalone = 0,
        /// <summary>
        /// 电脑相机
        /// </summary>
        Computer = 1,
        CAM = Computer,
    }
}

namespace Singlechips.Enums
{
    /// <summary>
    /// 推扫完成状态（单片机主动上报）
    /// </summary>
    public enum EnumGrabCompleteStatus : byte
    {
        Success = 0,
        Stopped = 1,
        Failed = 2,
    }

    /// <summary>
    /// 单片机指令码：AA 指令码 长度 数据... 校验和
    /// </summary>
    public enum EnumSinglechipCmd : byte
    {
        /// <summary>
        /// Read commands use 0x01 to 0x07 and send commands 0x10 to 0x20. Codes the controller
        /// reports unprompted start at 0x80.
        /// </summary>
        ReadDeviceInfo = 0x01,
        ReadWaveLength = 0x02,
        ReadCaliberInfo = 0x03,
        ReadConnectionType = 0x04,
        ReadMotorMode = 0x05,
        ReadLaserDistance = 0x06,
        ReadLensParameters = 0x07,
        SendMotorMode = 0x10,
        SendConnectionType = 0x11,
        SendRestart = 0x12,
        SendReset = 0x13,
        SendStop = 0x14,
        SendMeasure = 0x15,
        SendGrabParams = 0x16,
        SendLensCenterPosition = 0x17,
        SendPreviewPosition = 0x18,
        SendLensFocusIncrease = 0x19,
        SendLensFocusReduction = 0x1A,
        SendLensFocusMax = 0x1B,
        SendLensFocusMin = 0x1C,
        SendLensApertureIncrease = 0x1D,
        SendLensApertureReduction = 0x1E,
        SendLensApertureMax = 0x1F,
        SendLaserAutofocus = 0x20,
        /// <summary>
        /// 推扫完成（主动上报）：数据 1 字节 EnumGrabCompleteStatus
        /// </summary>
        MeasureComplete = 0x80,
        /// <summary>
        /// 按键单击（主动上报）：无数据
        /// </summary>
        Click = 0x81,
    }
}
