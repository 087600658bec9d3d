using FigSpecCamHelper;

using FS2XCameras;

using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FigSpecCam
{
    /// <summary>
    /// 程序入口：打开第一台 FS2X 仪器的相机服务，推扫一次后关闭
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            var info = FS2XEnumerate.GetCameras().FirstOrDefault();
            if (info == null)
            {
                Console.Error.WriteLine("No FS2X instrument found.");
                return 1;
            }

            bool saved = File.Exists(FileInfoHelper.GetCameraConfigFileName(info.InstrumentSN));
            var service = new CameraService { CameraInfo = info, Camera = FS2XEnumerate.InitCamera(info, EnumWorkingMode.CAM_COMPUTER_CAM) };
            CamerasHelper.CameraServiceSelected = service;
            service.PropertyChanged += (type, value) => Console.WriteLine($"changed: {type}");
            CamerasHelper.AllCameraConnectedStatusChange += () => Console.WriteLine($"connected: {service.Connected}");

            service.OpenCamera();
            service.InitCameraConfig();

            var setting = service.CameraParamsSetting;
            var display = service.DisplaySetting;
            Console.WriteLine($"{service.Caption} ({(saved ? "saved settings" : "first use: defaults")}, {FileInfoHelper.SettingsFolder})");
            Console.WriteLine($"wavelength: {setting.WaveLength.First():F1}-{setting.WaveLength.Last():F1} nm, {setting.Bands.Value} bands, {setting.Samples.Value} samples");
            Console.WriteLine($"display: R {display.ChannelR:F1} nm (#{display.IndexR}), G {display.ChannelG:F1} nm (#{display.IndexG}), B {display.ChannelB:F1} nm (#{display.IndexB}), grey {display.ChannelGrey:F1} nm (#{display.IndexGrey})");
            Console.WriteLine($"exposure {setting.ExposureTime.Value} us, frame rate {setting.FrameRate.Value} fps, sample binning {setting.SampleBinning.Value}");

            // 推扫：电路板扫完后发测量完成，相机随之停止采集
            int frames = 0, lines = 50;
            var stopped = new ManualResetEventSlim();
            service.Camera.GrabedData += data => Interlocked.Increment(ref frames);
            service.Camera.GrabStopped += () => stopped.Set();
            service.Camera.StartGrab(setting.FrameRate.Value, lines, (int)setting.SampleBinning.Value);
            bool complete = stopped.Wait(TimeSpan.FromSeconds(lines / setting.FrameRate.Value + 10));
            Console.WriteLine($"scan: {frames} frames, {(complete ? "measure complete" : "no measure-complete")}");

            service.CloseCamera();
            return complete ? 0 : 1;
        }
    }
}
