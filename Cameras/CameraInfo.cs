/*
 * Describes cameras found by enumeration and the abstract enumerator that finds them. CameraInfo
 * implements the three ICameraInfo members and adds fields for the whole instrument. Each
 * Enumerate subclass lists one kind of camera, and CameraEnumerate filters that list by SensorSN.
 */
using System.Collections.Generic;

namespace Cameras
{
    /// <summary>
    /// 枚举到的相机（传感器）信息
    /// </summary>
    public interface ICameraInfo
    {
        EnumSensorType SensorType { get; set; }
        string SensorSN { get; set; }
        EnumConnectionMethod ConnectionMethod { get; set; }
    }

    /// <summary>
    /// 整机相机信息
    /// </summary>
    public class CameraInfo : ICameraInfo
    {
        public string DeviceCode { get; set; }      //电路板编码
        public string DisplayModel { get; set; }    //整机型号
        public string InstrumentSN { get; set; }    //仪器序列号
        public string SensorSN { get; set; }        //相机序列号
        public EnumSensorType SensorType { get; set; }
        public float PixelSize { get; set; }        //像素大小 μm
        public EnumConnectionMethod ConnectionMethod { get; set; }
        public bool BlackCalibrationShutter { get; set; }   //是否有暗校正快门
    }

    /// <summary>
    /// 一类相机的枚举器
    /// </summary>
    public abstract class Enumerate
    {
        /// <summary>
        /// Returns interface items, so callers test the concrete type to choose a driver.
        /// </summary>
        public abstract List<ICameraInfo> GetCameras();
    }
}
