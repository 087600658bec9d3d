/*
 * Lists the Zenlano cameras that can be reached by opening each enumerated device in turn and
 * reading its serial number and USB speed. Each call runs Init and UnInit around the scan. A
 * device that fails to open or reports an empty serial is left out. An exception is logged and the
 * list built so far is returned.
 */
using System;
using System.Collections.Generic;
using Cameras.Zenlano.Entitys;
using Cameras.Zenlano.Expands;
using Cameras.Tools;

namespace Cameras.Zenlano
{
    public class ZenlanoEnumerate : Enumerate
    {
        /// <summary>
        /// Built with a null FigSpecInf; here it is only used to enumerate and query devices.
        /// </summary>
        private readonly ZenlanoCameraCmdExtern cameraCmd = new ZenlanoCameraCmdExtern(null);

        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> result = new List<ICameraInfo>();
            Logger.WriteLog("开始读取相机");
            try
            {
                cameraCmd.Init();
                Logger.WriteLog("Init");
                var devices = cameraCmd.EnumDevices();
                Logger.WriteLog($"EnumDevices={devices.Length}");
                // With no devices, the SDK is uninitialised before the early return.
                if (devices.Length == 0) { cameraCmd.UnInit(); return result; }

                foreach (var device in devices)
                {
                    if (cameraCmd.OpenDevice(device))
                    {
                        Logger.WriteLog($"OpenDevice");
                        if (cameraCmd.GetCamSN(out var sn) && !string.IsNullOrEmpty(sn))
                        {
                            Logger.WriteLog($"GetCamSN={sn}");
                            bool usb3 = cameraCmd.GetUSB3();
                            Logger.WriteLog($"USB3={usb3}");
                            result.Add(new ZenlanoCameraInfo
                            {
                                Device = device,
                                SensorType = EnumSensorType.VNIR,
                                SensorSN = sn,
                                ConnectionMethod = usb3 ? EnumConnectionMethod.USB3_0 : EnumConnectionMethod.USB2_0
                            });
                        }
                        // Every device that opened is closed again, including one whose serial
                        // read failed.
                        cameraCmd.CloseDevice();
                        Logger.WriteLog($"CloseDevice");
                    }
                }
                cameraCmd.UnInit();
                Logger.WriteLog($"UnInit");
            }
            catch (Exception ex)
            {
                // A device left open when the exception was thrown is not closed here, and UnInit
                // is skipped.
                Logger.WriteLog("错误信息：" + ex.Message);
            }
            return result;
        }
    }
}
