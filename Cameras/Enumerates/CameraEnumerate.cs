/*
 * Turns an instrument record into camera drivers. The sensor type picks one enumerator, and its
 * list is narrowed to entries whose SensorSN equals the record's. Each match is wrapped in a
 * driver built from both the entry and the record.
 */
using Cameras.RalsavelCameraLink;
using Cameras.RalsavelCameraLink.Entitys;
using Cameras.Zenlano;
using Cameras.Zenlano.Entitys;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Enumerates
{
    /// <summary>
    /// 按整机信息查找相机：按传感器类型选枚举器（LNIR → CameraLink，VNIR → Zenlano），
    /// 取序列号相同的相机，各生成对应驱动的 Camera。
    /// </summary>
    public static class CameraEnumerate
    {
        public static List<Camera> GetCameras(FigSpecInf inf)
        {
            Enumerate enumerate = inf.SensorType == EnumSensorType.LNIR ? new RalsavelCameraLinkEnumerate()
                                : inf.SensorType == EnumSensorType.VNIR ? new ZenlanoEnumerate()
                                : (Enumerate)null;
            // Any other sensor type, Unknown included, yields an empty list, the same result as
            // finding no matching camera.
            if (enumerate == null)
            {
                return new List<Camera>();
            }
            return enumerate.GetCameras()
                .Where(info => info.SensorSN == inf.SensorSN)
                .Select(info => info is RalsavelCameraLinkInfo ? new RalsavelCameraLinkCamera(info, inf) : (Camera)new ZenlanoCamera(info, inf))
                .ToList();
        }
    }
}
