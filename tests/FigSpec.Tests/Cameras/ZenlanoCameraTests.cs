/*
 * Runs the ZenlanoCamera driver and CameraEnumerate against the native SDK library. It covers
 * enumeration by serial, the open/grab/close lifecycle and its events, exposure and frame-rate
 * coupling, and parameter round-trips with ParamChanged. It also covers binning with band-ROI
 * scaling, fixed-wavelength band selection and GrabDataHandler.SKIPBank. The expected serial is
 * taken from FIGSPEC_SENSOR_SN or a default, parsed as hex and printed back as upper-case hex
 * without leading zeros. Open requires exactly one enumerated device, and GrabOne waits up to 3 s
 * for one frame, then always stops grabbing and detaches its collector. The SDK's binning mask is
 * global, so the test that changes it restores it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Cameras;
using Cameras.Enumerates;
using Cameras.Parms;
using Cameras.Zenlano;
using Cameras.Zenlano.Expands;
using Xunit;

namespace FigSpec.Tests.Cameras
{
    /// <summary>The Zenlano driver on the SDK stand-in (stubs/native/ZenlanoCam.c), and CameraEnumerate.</summary>
    [Collection("Cameras")]
    public class ZenlanoCameraTests
    {
        // as the driver shows the SDK's 32-bit number: upper-case hex without leading zeros
        internal static readonly string SensorSN = Convert.ToUInt32(Environment.GetEnvironmentVariable("FIGSPEC_SENSOR_SN") ?? "2024A001", 16).ToString("X").TrimStart('0');

        /// <summary>
        /// Sets the SDK's process-wide mask of supported binnings, which GetSampleBinning and
        /// GetBandBinning then report.
        /// </summary>
        [DllImport("ZenlanoCam.dll")] private static extern void ZenlanoSim_SetBinningList(int mask);

        private static ZenlanoCamera Open(FigSpecInf inf = null)
        {
            // Single fails the test when zero or several devices are enumerated.
            var camera = new ZenlanoCamera(new ZenlanoEnumerate().GetCameras().Single(), inf);
            camera.OpenCamera();
            return camera;
        }

        private static GrabData GrabOne(Camera camera)
        {
            var frames = new BlockingCollection<GrabData>();
            camera.GrabedData += frames.Add;
            camera.StartGrab();
            try
            {
                // The frame arrives on the grab thread, and a 3000 ms timeout turns a stalled grab
                // into a failed assertion rather than a hang.
                Assert.True(frames.TryTake(out GrabData data, 3000));
                return data;
            }
            finally
            {
                // These run even when the assertion fails, so the camera is never left grabbing.
                // Removing frames.Add works because two delegates for the same method on the same
                // target compare equal.
                camera.StopGrab();
                camera.GrabedData -= frames.Add;
            }
        }

        [Fact]
        public void Enumerate_ListsTheSensorBySerialNumber()
        {
            var info = Assert.Single(new ZenlanoEnumerate().GetCameras());
            Assert.Equal(SensorSN, info.SensorSN);
            Assert.Equal(EnumSensorType.VNIR, info.SensorType);
            Assert.Equal(EnumConnectionMethod.USB3_0, info.ConnectionMethod);
        }

        [Fact]
        public void CameraEnumerate_PairsByTypeAndSerial()
        {
            // CameraEnumerate returns a camera only when both the sensor type and the serial match
            // a connected device; either one wrong gives an empty result.
            var camera = Assert.Single(CameraEnumerate.GetCameras(new FigSpecInf { SensorType = EnumSensorType.VNIR, SensorSN = SensorSN }));
            Assert.IsType<ZenlanoCamera>(camera);
            Assert.Equal(SensorSN, camera.Info.SensorSN);
            Assert.Empty(CameraEnumerate.GetCameras(new FigSpecInf { SensorType = EnumSensorType.VNIR, SensorSN = "1234" }));
            Assert.Empty(CameraEnumerate.GetCameras(new FigSpecInf { SensorType = EnumSensorType.M8, SensorSN = SensorSN }));
        }

        [Fact]
        public void OpenGrabClose_DeliversFramesOfTheCurrentSize()
        {
            var cmd = new ZenlanoCameraCmdExtern(null);
            Assert.True(cmd.Init());
            // An unknown driver id makes OpenDevice return false rather than throw.
            Assert.False(cmd.OpenDevice(new ZenlanoCam_Device { driverId = "ZL-USB3-9" }));   // not plugged in
            var camera = Open();
            int closed = 0;
            // CameraClosed must be raised exactly once, by CloseCamera.
            camera.CameraClosed += () => closed++;
            Assert.True(camera.IsOpen);
            var data = GrabOne(camera);
            Assert.Equal((int)camera.GetSamples().Value, data.Samples);
            Assert.Equal((int)camera.GetBands().Value, data.Bands);
            // Mono12 values travel in 16-bit words, hence samples × bands × 2 bytes.
            Assert.Equal(data.Samples * data.Bands * 2, data.Values.Length);
            Assert.Equal(EnumPixelFormat.Mono12, data.PixelFormat);
            // GrabOne's StopGrab must have cleared IsGrab before the camera is closed.
            Assert.False(camera.IsGrab);
            camera.CloseCamera();
            Assert.False(camera.IsOpen);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void CloseWhileGrabbing_EndsTheGrab()
        {
            var camera = Open();
            int frames = 0;
            // The handler runs on the grab thread, so the count is kept with Interlocked.
            camera.GrabedData += _ => Interlocked.Increment(ref frames);
            camera.StartGrab();
            camera.CloseCamera();
            Assert.False(camera.IsGrab);
            // The first camera's handler stays attached after closing. Zeroing the count here
            // means any frame counted in the next 300 ms was delivered to that closed camera by
            // the reopened device.
            frames = 0;
            var other = Open();     // the device opened and grabbing again
            other.StartGrab();
            Thread.Sleep(300);
            other.StopGrab();
            other.CloseCamera();
            Assert.Equal(0, frames);
        }

        [Fact]
        public void ExposureAndFrameRate_ReadBackWithinTheirRanges()
        {
            var camera = Open();
            try
            {
                Assert.True(camera.SetExposureTime(1000));
                Assert.True(camera.SetAcquisitionFrameRate(100));
                Assert.True(camera.SetExposureTime(5000));
                var exposure = camera.GetExposureTime();
                Assert.Equal(5000, exposure.Value);
                Assert.True(exposure.Min < exposure.Value && exposure.Value < exposure.Max);
                var frameRate = camera.GetAcquisitionFrameRate();
                Assert.Equal(100, frameRate.Value);
                Assert.Equal(200, frameRate.Max);   // one frame must hold the exposure
                // At 5000 μs the ceiling is 200 frames/s, so 250 is rejected.
                Assert.False(camera.SetAcquisitionFrameRate(250));
                Assert.True(camera.SetExposureTime(20000));     // lowers the frame rate first
                // A 20000 μs exposure needs 20 ms per frame, so the rate drops from 100 to 1 000
                // 000 / 20000 = 50.
                Assert.Equal(50, camera.GetAcquisitionFrameRate().Value);
                // Restores the short exposure so the device is left as the other tests expect.
                Assert.True(camera.SetExposureTime(1000));
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void Parameters_SetAndGet()
        {
            var camera = Open();
            try
            {
                EnumParamType[] changed = null;
                // The handler keeps only the last array of changed parameters, so each assertion
                // sees the most recent event.
                camera.ParamChanged += p => changed = p;
                Assert.True(camera.SetGain(4));
                Assert.Equal(4, camera.GetGain().Value);
                Assert.Equal(new[] { EnumParamType.Gain }, changed);
                // A gain of 99 is outside the allowed range, so it is refused and the gain stays
                // 4.
                Assert.False(camera.SetGain(99));
                Assert.True(camera.SetGain(1));

                Assert.True(camera.SetTriggerMode(EnumTriggerMode.On));
                Assert.Equal(EnumTriggerMode.On, camera.GetTriggerMode().Value);
                Assert.True(camera.SetTriggerActivation(EnumTriggerActivation.FallingEdge));
                var activation = camera.GetTriggerActivation();
                Assert.Equal(EnumTriggerActivation.FallingEdge, activation.Value);
                // The activation choices hold four entries.
                Assert.Equal(4, activation.Items.Count);
                Assert.True(camera.SetTriggerMode(EnumTriggerMode.Off));
                Assert.Equal(EnumTriggerMode.Off, camera.GetTriggerMode().Value);

                Assert.True(camera.SetSampleDirection(EnumDirection.Reverse));
                var direction = camera.GetSampleDirection();
                Assert.Equal(EnumDirection.Reverse, direction.Value);
                Assert.Contains(direction.Value, direction.Items);
                Assert.True(camera.SetBandDirection(EnumDirection.Reverse));
                // A band-direction change is announced together with BandROI, in that order, as
                // one event.
                Assert.Equal(new[] { EnumParamType.BandDirection, EnumParamType.BandROI }, changed);
                Assert.Contains(camera.GetBandDirection().Value, camera.GetBandDirection().Items);
                // Directions go back to Forward so later grabs in this process see unflipped
                // frames.
                camera.SetSampleDirection(EnumDirection.Forward);
                camera.SetBandDirection(EnumDirection.Forward);

                Assert.True(camera.SetExposureMode(EnumExposureMode.Timed));
                Assert.Equal(EnumExposureMode.Timed, camera.GetExposureMode().Value);

                // Mono12 is the only pixel format accepted; Mono8 is refused.
                Assert.Equal(EnumPixelFormat.Mono12, camera.GetPixelFormat().Value);
                Assert.True(camera.SetPixelFormat(EnumPixelFormat.Mono12));
                Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono8));
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void Binning_ChangesTheFrameSize_AndScalesTheRoi()
        {
            // Opens with 256 bands and a requested window of 240 rows starting at row 8.
            var camera = Open(new FigSpecInf { Bands = 256, BandStart = 8, BandNumber = 240 });
            try
            {
                uint samples = camera.GetSamples().Value, bands = camera.GetBands().Value;
                Assert.True(camera.SetSampleBinning(EnumBinning.Two));
                Assert.True(camera.SetBandBinning(EnumBinning.Four));
                Assert.Equal(EnumBinning.Two, camera.GetSampleBinning().Value);
                Assert.Equal(EnumBinning.Four, camera.GetBandBinning().Value);
                var data = GrabOne(camera);
                // Sample binning 2 halves the samples per frame, and band binning 4 quarters the
                // bands.
                Assert.Equal(samples / 2, (uint)data.Samples);
                Assert.Equal(bands / 4, (uint)data.Bands);

                // the band ROI is given in binned rows and kept by the camera in sensor rows
                Assert.True(camera.SetBandROI(new BandZone(0, true, new Integer(0, 0, 2, 10), new Integer(0, 0, 2, 20))));
                uint s = 0, b = 0, sl = 0, bl = 0;
                // Reads the ROI straight from the SDK, in sensor rows: offset 10 and size 20
                // binned rows × 4 = rows 40 and 80.
                ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref s, ref b, ref sl, ref bl);
                Assert.Equal((40u, 80u), (b, bl));
                var zone = camera.GetBandROI().BandZones[0];
                Assert.True(zone.Enable);
                Assert.Equal((10, 20), (zone.Offset.Value, zone.Size.Value));
                // The band count follows the ROI size in binned rows: 20.
                Assert.Equal(20u, camera.GetBands().Value);

                Assert.True(camera.SetBandROI(new BandZone(0, false, zone.Offset, zone.Size)));
                Assert.False(camera.GetBandROI().BandZones[0].Enable);
                // With the zone disabled the frame spans the full binned height again: bands / 4.
                Assert.Equal(bands / 4, camera.GetBands().Value);
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void BinningChoices_FollowTheSdkMask()
        {
            var camera = Open();
            try
            {
                ZenlanoSim_SetBinningList(0x10);        // 1 x 2
                Assert.Equal(new[] { EnumBinning.One, EnumBinning.Two }, camera.GetSampleBinning().Items);
                Assert.Equal(new[] { EnumBinning.One }, camera.GetBandBinning().Items);
                ZenlanoSim_SetBinningList(0x1000100);   // 2 x 2, 2 x 4
                Assert.Equal(new[] { EnumBinning.One, EnumBinning.Two, EnumBinning.Four }, camera.GetSampleBinning().Items);
                Assert.Equal(new[] { EnumBinning.One, EnumBinning.Two }, camera.GetBandBinning().Items);
                // The current mask offers no band binning of Four, so setting it fails.
                Assert.False(camera.SetBandBinning(EnumBinning.Four));
            }
            finally
            {
                // Puts the global mask back before closing so tests that run later see the binning
                // choices they rely on.
                ZenlanoSim_SetBinningList(0x11111111);
                camera.CloseCamera();
            }
        }

        [Fact]
        public void FixedWavelengths_SelectTheNearestBands()
        {
            // The coefficients give wavelength = 400 + 2 × band. 500 nm falls exactly on band 50.
            // For 600.7 nm, band 100 (600) is 0.7 away and band 101 (602) is 1.3 away, so band 100
            // is chosen.
            var inf = new FigSpecInf { Coefficients = new float[] { 400, 2 }, Bands = 256, FixedWavelengths = new[] { 500f, 600.7f } };
            var camera = Open(inf);
            try
            {
                var wavelength = camera.GetWavelength();
                Assert.Equal(256, wavelength.Items.Length);
                Assert.Equal(420, wavelength.Items[10]);
                Assert.Equal(new[] { 50, 100 }, camera.FixedWaveIndexs);
                // Value reports the chosen bands' own wavelengths, not the requested ones.
                Assert.Equal(new[] { 500f, 600f }, wavelength.Value);
                // With fixed wavelengths set, a grabbed frame keeps only the two selected bands.
                Assert.Equal(2, GrabOne(camera).Bands);

                Assert.True(camera.SetBandBinning(EnumBinning.Two));    // a band's wavelength is that of its two rows' middle
                // With binning 2, binned band 25 covers sensor rows 50 and 51, whose middle 50.5
                // gives 400 + 2 × 50.5 = 501. The indexes halve to 25 and 50.
                Assert.Equal(new[] { 501f, 601f }, camera.GetWavelength().Value);
                Assert.Equal(new[] { 25, 50 }, camera.FixedWaveIndexs);
            }
            finally { camera.CloseCamera(); }
        }

        [Fact]
        public void SKIPBank_KeepsTheGivenBandsInOrder()
        {
            // Each band row is 2 samples × 2 bytes = 4 bytes, so bytes 0–3 are band 0, 4–7 band 1
            // and 8–11 band 2.
            var data = new GrabData { Samples = 2, Bands = 3, PixelFormat = EnumPixelFormat.Mono12, Values = Enumerable.Range(0, 12).Select(i => (byte)i).ToArray() };
            // SKIPBank rewrites data in place, keeping band 2's bytes then band 0's, and sets
            // Bands to 2.
            GrabDataHandler.SKIPBank(data, new[] { 2, 0 });
            Assert.Equal(2, data.Bands);
            Assert.Equal(new byte[] { 8, 9, 10, 11, 0, 1, 2, 3 }, data.Values);
        }
    }
}
