using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using Cameras;
using Cameras.RalsavelCameraLink;
using Cameras.RalsavelCameraLink.Entitys;
using Cameras.RalsavelCameraLink.Expands;

namespace Examples
{
    /// <summary>
    /// cameralink: open the CameraLink camera on the stand-ins (its info built by hand, since the port scan
    /// expects Windows COMn names), read its parameters, grab a few frames, draw them with DrawFrames and
    /// print the image size and one spectrum.
    /// </summary>
    internal static class CameraLinkExample
    {
        public static int Run()
        {
            AcqResource resource = RalsavelCameraLinkExtern.GetServers().SelectMany(s => s.Resources).First(r => r.ResourceName.Contains("CameraLink Full Mono"));
            var info = new RalsavelCameraLinkInfo { Resource = resource, PortNum = 1, SensorType = EnumSensorType.LNIR, ConnectionMethod = EnumConnectionMethod.CameraLink };
            var camera = new RalsavelCameraLinkCamera(info, null);
            var frames = new BlockingCollection<GrabData>();
            camera.GrabedData += frames.Add;

            camera.OpenCamera();
            var exposure = camera.GetExposureTime();
            var frameRate = camera.GetAcquisitionFrameRate();
            Console.WriteLine($"ExposureTime {exposure.Value} us ({exposure.Min}..{exposure.Max}), FrameRate {frameRate.Value} ({frameRate.Min}..{frameRate.Max})");
            Console.WriteLine($"Gain {camera.GetGain().Value}, PixelFormat {camera.GetPixelFormat().Value}, TriggerMode {camera.GetTriggerMode().Value}, " +
                              $"Samples {camera.GetSamples().Value}, Bands {camera.GetBands().Value}");

            camera.StartGrab();
            var grabbed = Enumerable.Range(0, 10).Select(_ => frames.TryTake(out GrabData d, 2000) ? d : null).Where(d => d != null).ToList();
            camera.StopGrab();
            Console.WriteLine($"Grabbed {grabbed.Count} frames of {grabbed.FirstOrDefault()?.Samples} samples x {grabbed.FirstOrDefault()?.Bands} bands");
            if (grabbed.Count == 0) return 1;

            int bands = grabbed[0].Bands;
            Bitmap image = RalsavelCameraLinkCamera.camera.DrawFrames(grabbed.Select(d => d.Values).ToArray(), new[] { bands * 3 / 4, bands / 2, bands / 4 }, new float[] { 4095, 4095, 4095 });
            Console.WriteLine($"DrawFrames: image {image.Width} x {image.Height}");
            ushort[] spectrum = RalsavelCameraLinkCamera.camera.GetSpec(grabbed[0].Values, grabbed[0].Samples / 2);
            Console.WriteLine($"GetSpec (sample {grabbed[0].Samples / 2}, every 32nd band): {string.Join(" ", spectrum.Where((v, i) => i % 32 == 0))}");
            camera.CloseCamera();
            return 0;
        }
    }
}
