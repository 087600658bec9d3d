/*
 * Finds and opens spectral cameras that are reached through a controller board on a serial port.
 * GetCameras tries each serial port with one reused Singlechip and lists only boards that report
 * wavelength and motor support. InitCamera opens the board named in an FS2XCameraInfo, reads its
 * wavelength and calibration data, and writes that data into the info object in place. It then
 * builds a FigSpecInf to find the matching camera, and either reads or sets the working mode. On
 * success the open board and the camera go to a new FS2XCamera; on failure the board is closed.
 */
using Cameras.Enumerates;
using PanTilt.Utils;
using Singlechips;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FS2XCameras
{
    public class FS2XEnumerate
    {
        /// <summary>
        /// 查询电脑相机设备
        /// </summary>
        public static List<FS2XCameraInfo> GetCameras()
        {
            // One controller object serves every port, and it is closed after each successful
            // open, so the next port starts from a closed state.
            var singlechip = new Singlechip();
            var infos = new List<FS2XCameraInfo>();
            // Distinct makes each port name be tried once; when there are no ports, an empty list
            // is returned.
            foreach (var port in SerialPort.GetPortNames().Distinct())
            {
                // Task.Run plus GetResult blocks until the open finishes and rethrows the task's
                // own exception, not an AggregateException. A port that fails to open is skipped.
                var ret = Task.Run(() => singlechip.Open(port)).GetAwaiter().GetResult();
                if (ret)
                {
                    var waveLength = Task.Run(() => singlechip.ReadWaveLength()).GetAwaiter().GetResult();
                    // A board that answers but lacks wavelength or motor support, or whose
                    // wavelength read failed, is left out of the list but still closed below.
                    if (singlechip.Info.EnableWavelength && singlechip.Info.EnableMotor && waveLength.Success)
                    {
                        // If the sensor type code has no matching name, the parse fails and sensorType
                        // keeps its default value.
                        Enum.TryParse(waveLength.Value.SensorType.ToString(), out Cameras.EnumSensorType sensorType);
                        infos.Add(new FS2XCameraInfo
                        {
                            DeviceCode = singlechip.Info.DeviceCode,
                            DisplayModel = singlechip.Info.DisplayModel,
                            PortName = port,
                            InstrumentSN = singlechip.Info.SerialNumber,
                            SoftwareVersion = singlechip.Info.SoftwareVersion,
                            HardwareVersion = singlechip.Info.HardwareVersion,
                            SensorSN = CmdHelper.Bytes2String(waveLength.Value.SensorSN),
                            SensorType = sensorType,
                            PixelSize = waveLength.Value.PixelSize,
                        });
                    }
                    // Closing here releases the port, so InitCamera can open it again through its
                    // own Singlechip.
                    singlechip.Close();
                }
            }
            return infos;
        }

        /// <summary>
        /// 根据相机信息，打开相机
        /// </summary>
        /// <param name="workingMode">工作方式，为空时读取设备当前工作方式</param>
        /// <exception cref="Exception"></exception>
        public static FS2XCamera InitCamera(FS2XCameraInfo info, EnumWorkingMode? workingMode = null)
        {
            // On success this instance passes to the returned FS2XCamera; any failure reaches the
            // catch block, which closes it.
            var singlechip = new Singlechip();
            Cameras.Camera camera;
            try
            {
                //1.打开串口
                if (!singlechip.IsConnected && !Task.Run(() => singlechip.Open(info.PortName)).GetAwaiter().GetResult())
                {
                    throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.OPEN_SERIALPORT_FAILED));
                }

                //2.读取波长，电机，相机信息
                var waveLength = Task.Run(() => singlechip.ReadWaveLength()).GetAwaiter().GetResult();
                // Each failed read throws at once, and the catch below closes the port before the
                // exception reaches the caller.
                if (!waveLength.Success)
                {
                    throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.READ_WAVELENGTH_ERROR));
                }

                var caliberInfo = Task.Run(() => singlechip.ReadCaliberInfo()).GetAwaiter().GetResult();
                if (!caliberInfo.Success)
                {
                    throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.READ_CALIBERINFO_ERROR));
                }
                // These writes change the caller's FS2XCameraInfo in place, so it keeps the
                // calibration and sensor values even if a later step throws.
                info.MaxSpeed = caliberInfo.Value.Motor_MaxSpeed;  //读取电机最大转速
                info.Pitch = caliberInfo.Value.Pitch;  //读取光栅螺距
                info.PixelSize = waveLength.Value.PixelSize;  //相机像素大小
                info.SensorSN = CmdHelper.Bytes2String(waveLength.Value.SensorSN);  //相机序列号
                // Same sensor type conversion as in GetCameras; the result goes to both info and
                // figSpecInf.
                Enum.TryParse(waveLength.Value.SensorType.ToString(), out Cameras.EnumSensorType sensorType);
                info.SensorType = sensorType; //相机类型编码


                // Describes the device to the camera enumerator below. It takes values from the
                // board info, from the wavelength block and from the sensor values just set on
                // info.
                var figSpecInf = new Cameras.FigSpecInf
                {
                    DeviceCode = singlechip.Info.DeviceCode,        //电路板编码
                    InternalSN = singlechip.Info.InternalNumber,    //电路板序列号
                    InstrumentSN = singlechip.Info.SerialNumber,    //仪器序列号
                    SensorSN = info.SensorSN,                       //相机序列号
                    Coefficients = new float[] { waveLength.Value.E, waveLength.Value.D, waveLength.Value.C, waveLength.Value.B, waveLength.Value.A },           //波长校正系数
                    SoftwareVersion = singlechip.Info.SoftwareVersion,  //软件版本
                    HardwareVersion = singlechip.Info.HardwareVersion,  //电路板硬件版本
                    Wavelengths = waveLength.Value.Wavelengths,               //波长数组
                    Pixels = waveLength.Value.Pixels,                         //像素
                    DisplayModel = singlechip.Info.DisplayModel,        //整机型号
                    Bands = waveLength.Value.Bands,                           //波段数
                    Binning = waveLength.Value.Binning,                       //合并波段数
                    CreateTime = DateTime.Now,          //创建时间
                    Description = string.Empty,         //描述
                    IsNeutral = singlechip.Info.IsNeutral,      //是否中性包装
                    IsPrototype = singlechip.Info.IsPrototype,  //原形机
                    BandNumber = (int)waveLength.Value.BandNumber,    //波段号
                    BandStart = (int)waveLength.Value.BandStart,      //起始波段
                    PixelSize = waveLength.Value.PixelSize,           //像素大小
                    ReverseX = waveLength.Value.ReverseX == 1,        //x轴翻转坐标
                    ReverseY = waveLength.Value.ReverseY == 1,        //y轴翻转坐标
                    SensorType = sensorType, //相机类型编码
                };

                // With no mode given, the board's current settings decide it. A Standalone
                // connection type gives CAM_STANDALONE whatever the motor mode is; otherwise an
                // Auto motor mode gives CAM_COMPUTER_CAM and any other motor mode gives
                // CAM_COMPUTER_SCAN. Example: Computer plus Hand gives CAM_COMPUTER_SCAN.
                if (workingMode == null)
                {
                    var checkConnectionType = Task.Run(() => singlechip.ReadConnectionType()).GetAwaiter().GetResult();
                    if (!checkConnectionType.Success)
                    {
                        throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.READ_CONNECTIONTYPE_ERROR));
                    }

                    var checkMotorMode = Task.Run(() => singlechip.ReadMotorMode()).GetAwaiter().GetResult();
                    if (!checkMotorMode.Success)
                    {
                        throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.READ_CONNECTIONTYPE_ERROR));
                    }

                    workingMode = checkConnectionType.Value == EnumConnectionType.Standalone ? EnumWorkingMode.CAM_STANDALONE :
                                    checkMotorMode.Value == EnumMotorMode.Auto ? EnumWorkingMode.CAM_COMPUTER_CAM : EnumWorkingMode.CAM_COMPUTER_SCAN;
                }
                else
                {
                    // A given mode is written as the motor mode first and then the connection
                    // type. A value outside the three named members sends nothing.
                    switch (workingMode)
                    {
                        case EnumWorkingMode.CAM_COMPUTER_CAM:
                            {
                                Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.Auto)).GetAwaiter().GetResult();
                                Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.Computer)).GetAwaiter().GetResult();
                                break;
                            }
                        case EnumWorkingMode.CAM_COMPUTER_SCAN:
                            {
                                Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.Hand)).GetAwaiter().GetResult();
                                Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.Computer)).GetAwaiter().GetResult();
                                break;
                            }
                        case EnumWorkingMode.CAM_STANDALONE:
                            {
                                Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.Auto)).GetAwaiter().GetResult();
                                Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.Standalone)).GetAwaiter().GetResult();
                                // After the switch to standalone, the board gets 3000 ms before
                                // the camera search starts.
                                Thread.Sleep(3000);
                                break;
                            }
                    }
                }

                //尝试3次查找相机
                int i = 3;
                // The loop runs at most three times, because i goes 3, 2, 1 and the loop stops
                // when --i reaches 0. Each empty search asks the board to restart and, if that
                // request succeeds, waits 3000 ms. This also happens after the third miss.
                do
                {
                    camera = Cameras.Enumerates.CameraEnumerate.GetCameras(figSpecInf).FirstOrDefault();
                    if (camera != null)
                    {
                        // A camera found over an INDIRECT connection stops the search at once with
                        // an error, without retrying.
                        if (camera.Info.ConnectionMethod != Cameras.EnumConnectionMethod.INDIRECT)
                        {
                            break;
                        }
                        else
                        {
                            //相机设备的连接方式错误
                            throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.CAMERA_CONNECTION_TYPE_ERROR));
                        }
                    }
                    else
                    {
                        if (Task.Run(() => singlechip.SendRestart()).GetAwaiter().GetResult())
                        {
                            Thread.Sleep(3000);
                        }
                    }
                } while (--i > 0);

                if (camera == null)
                {
                    //连接FS2X相机设备失败，设备类型不支持、连接被其他程序占用等其他错误
                    throw new Exception(Cameras.ResultErrorMessage.Invoke(Cameras.EnumResultErrorCode.QUERY_CAMERA_FROM_FIGSPECINF_FAILED));
                }
            }
            catch
            {
                // A bare throw after closing keeps the original exception and its stack trace.
                singlechip.Close();
                throw;
            }

            // workingMode is non-null here, because it was either passed in or set from the board
            // above.
            return new FS2XCamera(workingMode.Value, info, singlechip, camera);
        }
    }
}
