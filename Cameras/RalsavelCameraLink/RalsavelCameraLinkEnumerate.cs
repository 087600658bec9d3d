/*
 * Finds cameras by probing serial ports named COMn at 115200 baud and reading a serial number from
 * each. At the first port that answers with one, it searches the grabber servers for a resource
 * whose name contains "CameraLink Full Mono" and pairs the first such resource with that port. It
 * then closes the port and stops scanning, so at most one camera is returned.
 */
using Cameras.RalsavelCameraLink.Entitys;
using Cameras.RalsavelCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Cameras.RalsavelCameraLink
{
    public class RalsavelCameraLinkEnumerate : Enumerate
    {
        private RalsavelCameraCmdExtern cmd = new RalsavelCameraCmdExtern();
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> result = new List<ICameraInfo>();

            string[] portNames = SerialPort.GetPortNames();
            foreach (string portName in portNames)
            {
                // Takes port names of the form COMn; strips the prefix letters to get the
                // number. A name in any other form (e.g. /dev/ttyUSB0) is skipped.
                if (!int.TryParse(portName.TrimStart('C', 'O', 'M'), out int portNum)) continue;
                //串口命令初始化
                bool status = cmd.InitCmd(portNum, 115200);
                // A port that opens but returns no serial number is released, and the next port is
                // tried.
                if (status)
                {
                    //第一次获取设备流水号
                    string sn = cmd.GetSN();
                    if (!string.IsNullOrEmpty(sn))
                    {
                        // Servers are searched in order and the search stops at the first one
                        // holding a matching resource.
                        foreach (var server in RalsavelCameraLinkExtern.GetServers())
                        {
                            List<AcqResource> resource = server.Resources.Where(x=>x.ResourceName.Contains("CameraLink Full Mono")).ToList();
                            if (resource.Count > 0)
                            {
                                result.Add(new RalsavelCameraLinkInfo()
                                {
                                    SensorSN = sn,
                                    SensorType = EnumSensorType.LNIR,
                                    PortNum = portNum,
                                    Resource = resource[0],
                                    ConnectionMethod = EnumConnectionMethod.CameraLink,
                                });
                                break;
                            }
                        }

                        cmd.UnInit();

                        // Scanning ends at the first port with a serial number even when no
                        // matching resource was found, in which case the list comes back empty.
                        break;
                    }
                    cmd.UnInit();
                }
            }


            return result;

        }

    }
}
