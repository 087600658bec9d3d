/*
 * Runs the CameraLink driver through its error paths, grabbing, parameter round-trips, gain
 * mapping and frame drawing. Each test gets its camera from Create, which uses the first
 * frame-grabber resource whose name contains "CameraLink Full Mono", on port 1, as an LNIR sensor.
 * Tests that open the camera close it in a finally block. The native switch
 * CamLSim_SetExpoReadModeSupport is process-wide, so the test that clears it sets it back in a
 * finally block. Tests in the "Cameras" collection run one after another, never in parallel with
 * each other.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Cameras;
using Cameras.Enumerates;
using Cameras.Parms;
using Cameras.RalsavelCameraLink;
using Cameras.RalsavelCameraLink.Entitys;
using Cameras.RalsavelCameraLink.Expands;
using Xunit;

namespace FigSpec.Tests.Cameras
{
    /// <summary>
    /// The CameraLink driver on the stand-ins (stubs/SaperaLT, stubs/native/CameraLinkCmd.c), opened from an
    /// info built by hand: its port scan expects Windows COMn names.
    /// </summary>
    [Collection("Cameras")]
    public class CameraLinkCameraTests
    {
        // RalsavelCameraCmdExtern.InitCmd gives the thread pool 500 ms to run the serial open; the test runner keeps
        // the pool's few threads busy, so it gets spare ones.
        static CameraLinkCameraTests() => System.Threading.ThreadPool.SetMinThreads(8, 8);

        /// <summary>
        /// The bool is marshalled as a single byte (I1), not as the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("CameraLinkCmd.dll")] private static extern void CamLSim_SetExpoReadModeSupport([MarshalAs(UnmanagedType.I1)] bool supported);

        /// <summary>
        /// The optional FigSpecInf is passed straight to the camera, so a null inf reaches the
        /// constructor unchanged.
        /// </summary>
        private static RalsavelCameraLinkCamera Create(FigSpecInf inf = null)
        {
            // First throws when no server lists a matching resource, so a missing grabber fails
            // the test here rather than yielding a null resource.
            var resource = RalsavelCameraLinkExtern.GetServers().SelectMany(s => s.Resources).First(r => r.ResourceName.Contains("CameraLink Full Mono"));
            return new RalsavelCameraLinkCamera(new RalsavelCameraLinkInfo { Resource = resource, PortNum = 1, SensorType = EnumSensorType.LNIR }, inf);
        }

        [Fact]
        public void Enumerate_SkipsPortsNotNamedCom()
        {
            // the harness's ports are /dev/ttyUSBn: none is a COMn port, so no camera, and no throw
            Assert.Empty(CameraEnumerate.GetCameras(new FigSpecInf { SensorType = EnumSensorType.LNIR, SensorSN = "LN640CL0001" }));
        }

        [Fact]
        public void Open_FailsWithoutConfigFileOrExposureReadMode()
        {
            // Single requires exactly one .ccf beside the test binaries. Renaming it hides it from
            // OpenCamera, and the finally block renames it back so later opens find it.
            string ccf = Directory.GetFiles(AppContext.BaseDirectory, "*.ccf").Single();
            File.Move(ccf, ccf + ".off");
            try
            {
                // Assert.Throws<Exception> matches the exact type Exception only, so a subclass
                // thrown by the driver would fail the assertion.
                var e = Assert.Throws<Exception>(() => Create().OpenCamera());
                Assert.Equal(ResultErrorMessage.Invoke(EnumResultErrorCode.CameraConfigMissing), e.Message);
            }
            finally { File.Move(ccf + ".off", ccf); }

            // With exposure-read-mode support off, the open gets past the config file but fails
            // while setting parameters.
            CamLSim_SetExpoReadModeSupport(false);
            try
            {
                var camera = Create();
                var e = Assert.Throws<Exception>(() => camera.OpenCamera());
                Assert.Equal(ResultErrorMessage.Invoke(EnumResultErrorCode.CameraParamSetFailed), e.Message);
                // A failed open must leave IsOpen false, and CloseCamera must still be callable on
                // that camera without throwing.
                Assert.False(camera.IsOpen);
                camera.CloseCamera();
            }
            finally { CamLSim_SetExpoReadModeSupport(true); }
        }

        [Fact]
        public void OpenGrab_DeliversFramesOfTheRoi_AndDrawsThem()
        {
            // This asks for an odd window, 301 rows from row 101, which the camera turns into 300
            // rows.
            var camera = Create(new FigSpecInf { BandStart = 101, BandNumber = 301 });
            // Frames arrive on the driver's grab thread. TryTake with a 3000 ms timeout yields
            // null instead of hanging, and the null then fails Assert.All.
            var frames = new BlockingCollection<GrabData>();
            camera.GrabedData += frames.Add;
            camera.OpenCamera();
            try
            {
                Assert.Equal(300u, camera.GetBands().Value);     // window aligned to even rows
                camera.StartGrab();
                var grabbed = Enumerable.Range(0, 3).Select(_ => frames.TryTake(out GrabData d, 3000) ? d : null).ToArray();
                camera.StopGrab();
                // 640 samples × 300 bands × 2 bytes per 16-bit value = 384000 bytes per frame.
                Assert.All(grabbed, d => Assert.Equal(640 * 300 * 2, d?.Values.Length));
                Assert.Equal(300, grabbed[0].Bands);

                // Each frame becomes one image column and each sample one row, so 3 frames of 640
                // samples give a 3 × 640 bitmap. Bands 0, 150 and 299 feed red, green and blue,
                // with 4095 as each channel's full scale.
                Bitmap image = RalsavelCameraLinkCamera.camera.DrawFrames(grabbed.Select(d => d.Values).ToArray(), new[] { 0, 150, 299 }, new float[] { 4095, 4095, 4095 });
                Assert.Equal((3, 640), (image.Width, image.Height));
                // GetSpec takes sample 10 across every band, giving one value per band: 300 here.
                ushort[] spectrum = RalsavelCameraLinkCamera.camera.GetSpec(grabbed[0].Values, 10);
                Assert.Equal(300, spectrum.Length);
                // Frames are stored band after band, so band 150, sample 10 sits at byte (150 ×
                // 640 + 10) × 2 = 192020.
                Assert.Equal(BitConverter.ToUInt16(grabbed[0].Values, (150 * 640 + 10) * 2), spectrum[150]);
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void Parameters_SetAndGet()
        {
            var camera = Create();
            camera.OpenCamera();
            try
            {
                Assert.True(camera.SetExposureTime(5000));
                Assert.Equal(5000, camera.GetExposureTime().Value);
                // At 5000 μs a frame lasts at least 5 ms, so the rate tops out at 1 000 000 / 5000
                // = 200.
                Assert.Equal(200, camera.GetAcquisitionFrameRate().Max);   // one frame must hold the exposure
                Assert.True(camera.SetAcquisitionFrameRate(150));
                Assert.Equal(150, camera.GetAcquisitionFrameRate().Value);
                camera.SetExposureTime(1000);

                Assert.True(camera.SetTriggerMode(EnumTriggerMode.On));
                // Trigger mode On reads back as PositiveEdge on this camera, not as On.
                Assert.Equal(EnumTriggerMode.PositiveEdge, camera.GetTriggerMode().Value);
                Assert.True(camera.SetTriggerActivation(EnumTriggerActivation.AnyEdge));
                Assert.Equal(EnumTriggerActivation.AnyEdge, camera.GetTriggerActivation().Value);
                camera.SetTriggerMode(EnumTriggerMode.Off);
                Assert.True(camera.SetExposureMode(EnumExposureMode.Continuous));
                Assert.Equal(EnumExposureMode.Continuous, camera.GetExposureMode().Value);
                camera.SetExposureMode(EnumExposureMode.Off);

                // This camera accepts only band binning One and rejects the sample binning and
                // pixel format tried here.
                Assert.False(camera.SetSampleBinning(EnumBinning.Two));
                Assert.True(camera.SetBandBinning(EnumBinning.One));
                Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono12));

                // The last argument of each Integer is the value that reads back as Offset.Value
                // and Size.Value.
                Assert.True(camera.SetBandROI(new BandZone(0, true, new Integer(0, 0, 2, 100), new Integer(0, 0, 2, 200))));
                var zone = camera.GetBandROI().BandZones.Single();
                Assert.Equal((true, 100, 200), (zone.Enable, zone.Offset.Value, zone.Size.Value));
                Assert.Equal(200u, camera.GetBands().Value);
                // Disabling the zone brings back the full sensor height of 512 bands, whatever
                // offset and size it still carries.
                Assert.True(camera.SetBandROI(new BandZone(0, false, zone.Offset, zone.Size)));
                Assert.Equal(512u, camera.GetBands().Value);
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void Gain_IsMirroredBetweenScreenAndCamera()
        {
            var camera = Create();
            camera.OpenCamera();
            try
            {
                // A second handle on port 1 at 115200 baud reads the camera's own gain register,
                // independent of the driver's mapping.
                IntPtr h = RalsavelCameraCmd.CamL_Init(1, 115200);
                // Screen gain 0, 1 and 2 are stored on the camera as 2, 1 and 0, so camera value =
                // 2 − screen value, and reads map back.
                Assert.True(camera.SetGain(0));
                Assert.Equal(2, RalsavelCameraCmd.CamL_GetCG(h));
                Assert.Equal(0, camera.GetGain().Value);
                Assert.True(camera.SetGain(1));
                Assert.Equal(1, RalsavelCameraCmd.CamL_GetCG(h));
                Assert.True(camera.SetGain(2));
                Assert.Equal(0, RalsavelCameraCmd.CamL_GetCG(h));
                Assert.Equal(2, camera.GetGain().Value);
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void DrawFrames_MapsBandsToRedGreenBlue_AndChecksItsArguments()
        {
            // 2 frames of 3 bands x 4 samples; value = 10 * (band + 1) + sample
            byte[] frame = Enumerable.Range(0, 12).SelectMany(i => BitConverter.GetBytes((ushort)(10 * (i / 4 + 1) + i % 4))).ToArray();
            // Two copies of the frame, with 4 samples and 3 bands, give a bitmap 2 frames wide and
            // 4 samples high.
            Bitmap image = RalsavelCameraLinkExtern.DrawFrames(new[] { frame, frame }, 4, 3, new[] { 0, 1, 2 }, new float[] { 100, 100, 100 });
            Assert.Equal((2, 4), (image.Width, image.Height));
            // Pixel (1, 3) is frame 1, sample 3, holding 13, 23 and 33 for bands 0 to 2. Against a
            // full scale of 100, each becomes value × 255 / 100, so 13 × 2.55 = 33.15, truncated
            // to 33.
            Color pixel = image.GetPixel(1, 3);
            Assert.Equal(((byte)(13 * 2.55f), (byte)(23 * 2.55f), (byte)(33 * 2.55f)), (pixel.R, pixel.G, pixel.B));

            // The band list and the full-scale list must each have one entry per colour channel;
            // two entries in either throw ArgumentException.
            Assert.Throws<ArgumentException>(() => RalsavelCameraLinkExtern.DrawFrames(new[] { frame }, 4, 3, new[] { 0, 1 }, new float[] { 1, 1, 1 }));
            Assert.Throws<ArgumentException>(() => RalsavelCameraLinkExtern.DrawFrames(new[] { frame }, 4, 3, new[] { 0, 1, 2 }, new float[] { 1, 1 }));
        }
    }
}
