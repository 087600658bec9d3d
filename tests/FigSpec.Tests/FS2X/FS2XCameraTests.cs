/*
 * Runs the FS2XCamera wrapper over the harness's serial ports. It covers discovery on the board
 * port, InitCamera with a given working mode or one read from the board, and open and close
 * events. It also covers grabbing in computer-cam and computer-scan modes, auto-exposure and how
 * it restores settings, working mode, reset and restart, lens and laser commands, and
 * camera-parameter bridges. The rest covers click and disconnect events, the private max-signal
 * helper and the frame-rate limit from motor speed. The instrument's info is enumerated once and
 * cached in a static field. Each test's camera is disposed in finally so the board port is free
 * for the next test. Wait polls a condition every 20 ms until it holds or the time runs out.
 */
using Cameras;
using FS2XCameras;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace FigSpec.Tests.FS2X
{
    /// <summary>
    /// The tests on the harness's serial ports. They run alone, after the parallel collections: the
    /// FS2X tests also use the Zenlano SDK stand-in's global state (as the collection "Cameras" does).
    /// </summary>
    [CollectionDefinition("SerialPorts", DisableParallelization = true)]
    public class SerialPortsCollection : ICollectionFixture<SerialPortsCollection>
    {
        // SerialPortHelper waits for replies on a pool thread and the port raises DataReceived on
        // another: with the suite's parallel tests on 2 cores the pool must not starve, also when a
        // serial test runs first in its process.
        public SerialPortsCollection() => ThreadPool.SetMinThreads(16, 16);
    }

    /// <summary>
    /// The FS2X instrument on the harness: the board stand-in on /dev/ttyUSB1, the pan-tilt head on
    /// /dev/ttyUSB0, the Zenlano SDK stand-in as its camera.
    /// </summary>
    [Collection("SerialPorts")]
    public class FS2XCameraTests
    {
        static FS2XCameraInfo info;
        /// <summary>
        /// ??= enumerates only while the field is null, so port probing runs once per process and
        /// later tests reuse the result.
        /// </summary>
        static FS2XCameraInfo Info => info ??= FS2XEnumerate.GetCameras().Single();

        static FS2XCamera Open(EnumWorkingMode mode)
        {
            var camera = FS2XEnumerate.InitCamera(Info, mode);
            camera.OpenCamera();
            return camera;
        }

        /// <summary>
        /// Wait calls done once more after the loop, so a condition that becomes true at the
        /// deadline still counts. It also means a done with side effects runs again after it first
        /// succeeds, and any exception from done propagates instead of being retried.
        /// </summary>
        static bool Wait(Func<bool> done, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) Thread.Sleep(20);
            return done();
        }

        /// <summary>
        /// setenv writes the native process environment that native getenv reads; on Unix, .NET's
        /// Environment.SetEnvironmentVariable changes only its own copy.
        /// </summary>
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        [Fact]
        public void GetCameras_FindsTheInstrumentOnTheBoardPortOnly()
        {
            var found = FS2XEnumerate.GetCameras().Single();
            Assert.Equal("/dev/ttyUSB1", found.PortName);
            Assert.Equal("FS2X20240001", found.InstrumentSN);
            // The sensor serial the board reports must equal the one the Zenlano tests expect from
            // the SDK.
            Assert.Equal(FigSpec.Tests.Cameras.ZenlanoCameraTests.SensorSN, found.SensorSN);
            Assert.Equal(EnumSensorType.VNIR, found.SensorType);
        }

        [Fact]
        public void InitCamera_SendsTheGivenWorkingModeOrReadsItFromTheBoard()
        {
            foreach (var mode in new[] { EnumWorkingMode.CAM_COMPUTER_SCAN, EnumWorkingMode.CAM_COMPUTER_CAM })
            {
                // InitCamera with a mode sends that mode to the board. Disposing frees the port so
                // the next InitCamera without a mode can read the stored mode back.
                FS2XEnumerate.InitCamera(Info, mode).Dispose();
                var camera = FS2XEnumerate.InitCamera(Info);
                try
                {
                    Assert.Equal(mode, camera.workingMode);
                    Assert.Equal(100, camera.Info.MaxSpeed);
                    Assert.Equal(2f, camera.Info.Pitch);
                    // The first band's wavelength, c0 + c1 × BandStart, must equal 400 + 2.7 × 16
                    // = 443.2 to three decimals.
                    Assert.Equal(400 + 2.7f * 16, camera.camera.Inf.Coefficients[0] + camera.camera.Inf.Coefficients[1] * camera.camera.Inf.BandStart, 3);
                }
                finally { camera.Dispose(); }
            }
        }

        [Fact]
        public void InitCamera_WithoutAPairedCamera_FailsAndFreesTheBoard()
        {
            string sn = Environment.GetEnvironmentVariable("FIGSPEC_SENSOR_SN");
            // With serial "1" no enumerated camera matches the board's sensor, so pairing fails.
            setenv("FIGSPEC_SENSOR_SN", "1", 1);   // the Zenlano SDK stand-in reads it at each call
            try
            {
                var e = Assert.Throws<Exception>(() => FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_CAM));
                Assert.Equal(ResultErrorMessage.Invoke(EnumResultErrorCode.QUERY_CAMERA_FROM_FIGSPECINF_FAILED), e.Message);
            }
            finally { setenv("FIGSPEC_SENSOR_SN", sn, 1); }
            // This lambda either returns true or throws, so Wait runs it exactly twice. Both runs
            // must open and free the board, proving the failed InitCamera released the port.
            Assert.True(Wait(() => { var c = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_CAM); c.Dispose(); return true; }));
        }

        [Fact]
        public void OpenCamera_SetsTheTriggerOfTheWorkingMode_CloseCameraCloses()
        {
            var camera = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_CAM);
            int opened = 0, closed = 0;
            camera.CameraOpened += () => opened++;
            camera.CameraClosed += () => closed++;
            try
            {
                camera.OpenCamera();
                Assert.True(camera.IsOpen);
                // In CAM_COMPUTER_CAM mode, opening switches the inner camera's trigger On.
                Assert.Equal(EnumTriggerMode.On, camera.camera.GetTriggerMode().Value);
                camera.CloseCamera();
                Assert.False(camera.IsOpen);
                // Each event must fire exactly once across one open and one close.
                Assert.Equal((1, 1), (opened, closed));
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void StartGrab_ComputerCam_DeliversFramesUntilTheBoardCompletesTheMeasure()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_CAM);
            int frames = 0, stopped = 0;
            camera.GrabedData += d => frames++;
            camera.GrabStopped += () => stopped++;
            try
            {
                camera.StartGrab(100, 30, 1);
                Assert.True(camera.IsGrab);
                // The board ends the measure by itself; GrabStopped then fires once and IsGrab
                // drops.
                Assert.True(Wait(() => stopped == 1));
                Assert.False(camera.IsGrab);
                Assert.InRange(frames, 1, 100);
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void StartGrab_ComputerScan_GrabsUntilStopGrab_AndRefusesZeroArguments()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_SCAN);
            int frames = 0;
            camera.GrabedData += d => frames++;
            try
            {
                // A zero first or third argument throws before any grab starts, leaving IsGrab
                // false.
                Assert.Throws<Exception>(() => camera.StartGrab(0, 10, 1));
                Assert.Throws<Exception>(() => camera.StartGrab(50, 10, 0));
                Assert.False(camera.IsGrab);
                camera.StartGrab(50, 10, 1);
                Assert.True(Wait(() => frames > 3));
                // In scan mode nothing ends the grab on its own, so it must still be running after
                // more frames and 300 ms.
                Thread.Sleep(300);
                Assert.True(camera.IsGrab);
                camera.StopGrab();
                Assert.False(camera.IsGrab);
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void AutoExposure_ConvergesOnTheSignal_AndRestoresTriggerExposureAndFrameRate()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_CAM);
            int events = 0;
            camera.GrabStarted += () => events++;
            camera.GrabedData += d => events++;
            try
            {
                // These are the settings AutoExposure must put back afterwards.
                Assert.True(camera.SetGain(1) && camera.SetExposureTime(300) && camera.SetAcquisitionFrameRate(50));
                Assert.True(camera.AutoExposure(out float exposure));
                // the stand-in's brightest samples give about 2 counts/μs: 0.8 × 4096 at ~1650 μs
                Assert.InRange(exposure, 1400, 1900);
                Assert.Equal(300, camera.GetExposureTime().Value);
                Assert.Equal(50, camera.GetAcquisitionFrameRate().Value);
                Assert.Equal(EnumTriggerMode.On, camera.camera.GetTriggerMode().Value);
                // Auto-exposure's own grabbing must raise neither GrabStarted nor GrabedData to
                // subscribers, so the counter stays 0.
                Assert.False(camera.IsGrab);
                Assert.Equal(0, events);
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void AutoExposure_WhenACameraReadFails_LeavesFramesAndEventsToSubscribers()
        {
            var camera = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_SCAN);
            int frames = 0, started = 0;
            camera.GrabedData += d => frames++;
            camera.GrabStarted += () => started++;
            try
            {
                // the camera isn't open yet, so its parameter reads fail
                Assert.Throws<Exception>(() => camera.AutoExposure(out _));
                // After the failed AutoExposure, subscribers still receive the next grab's frames
                // and exactly one GrabStarted.
                camera.OpenCamera();
                camera.StartGrab(50, 10, 1);
                Assert.True(Wait(() => frames > 3));
                Assert.Equal(1, started);
                camera.StopGrab();
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void WorkingMode_SetSendsToTheBoard_GetReadsIt()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_CAM);
            try
            {
                Assert.True(camera.SetWorkingMode(EnumWorkingMode.CAM_COMPUTER_SCAN));
                // Switching to computer-scan mode also sets the inner camera's trigger Off.
                Assert.Equal(EnumTriggerMode.Off, camera.camera.GetTriggerMode().Value);
                // Overwriting the field proves GetWorkingMode asks the board rather than returning
                // the field.
                camera.workingMode = EnumWorkingMode.CAM_COMPUTER_CAM;
                Assert.Equal(EnumWorkingMode.CAM_COMPUTER_SCAN, camera.GetWorkingMode());
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void ResetAndRestart_AreAcknowledged_TheBoardIsSilentWhileRestarting()
        {
            var camera = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_CAM);
            try
            {
                Assert.True(camera.SetReset());
                Assert.True(camera.SetRestart());
                // While the board restarts it doesn't answer, so SetReset returns false until Wait
                // sees it acknowledged again; Wait's extra call then sends one more reset.
                Assert.False(camera.SetReset());
                Assert.True(Wait(camera.SetReset));
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void LensFocusApertureAndLaserBridges_ReachTheBoard()
        {
            var camera = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_CAM);
            try
            {
                Assert.True(camera.GetLensSupport());
                Assert.True(camera.SetCameraPreviewPosition());
                Assert.True(camera.SetLensFocusIncrease(10) && camera.SetLensFocusReduction(10) && camera.SetLensFocusMax() && camera.SetLensFocusMin());
                Assert.True(camera.SetLensApertureIncrease(1) && camera.SetLensApertureReduction(1) && camera.SetLensApertureMax());
                Assert.True(camera.SetLaserAutofocus());
                // The laser distance read back from the board must be 1500.
                Assert.Equal(1500f, camera.GetLaserDistance());
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void ParameterBridges_ReachTheCamera()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_SCAN);
            try
            {
                Assert.True(camera.SetExposureTime(2000) && camera.SetGain(2) && camera.SetAcquisitionFrameRate(80));
                Assert.Equal((2000f, 2f, 80f), (camera.GetExposureTime().Value, camera.GetGain().Value, camera.GetAcquisitionFrameRate().Value));
                Assert.Equal(224u, camera.GetBands().Value);
                // The first wavelength must equal 443.2 to one decimal, matching the value
                // InitCamera derives.
                Assert.Equal(400 + 2.7f * 16, camera.GetWavelength().Value[0], 1);
                // The last, coarsest sample binning must shrink the frame below 1024 samples; the
                // first choice is then restored.
                Assert.True(camera.SetSampleBinning(camera.GetSampleBinning().Items.Last()));
                Assert.True(camera.GetSamples().Value < 1024);
                Assert.True(camera.SetSampleBinning(camera.GetSampleBinning().Items.First()));
            }
            finally { camera.Dispose(); }
        }

        [Fact]
        public void Click_IsForwarded_AndTheBoardsConnectionLossIsReportedAsCameraClosed()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_CAM);
            int clicks = 0, closed = 0;
            camera.Click += () => clicks++;
            camera.CameraClosed += () => closed++;
            try
            {
                // Writing "1" to the file named by FIGSPEC_BOARD_CLICK makes the board report a
                // click, which must reach the Click handler once.
                File.WriteAllText(Environment.GetEnvironmentVariable("FIGSPEC_BOARD_CLICK"), "1");
                Assert.True(Wait(() => clicks == 1));
                // Removing the port's sysfs entry makes the board connection drop, which the
                // camera must report as CameraClosed and a closed state.
                Directory.Delete("/sys/class/tty/ttyUSB1", true);   // the board's USB port goes away
                Assert.True(Wait(() => closed == 1));
                Assert.False(camera.IsOpen);
            }
            finally
            {
                // Recreates the entry so later tests see the port again.
                Directory.CreateDirectory("/sys/class/tty/ttyUSB1/device/tty");
                camera.Dispose();
            }
        }

        [Fact]
        public void GetSamplesMaxSignal_TakesEachSamplesMaximumOverTheBands()
        {
            // GetUninitializedObject skips the constructor, so the private helper runs without
            // hardware and can use only the GrabData it is given.
            var camera = (FS2XCamera)RuntimeHelpers.GetUninitializedObject(typeof(FS2XCamera));
            var method = typeof(FS2XCamera).GetMethod("GetSamplesMaxSignal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ushort[] Max(EnumPixelFormat format, byte[] values) => (ushort[])method.Invoke(camera, new object[] { new GrabData { Bands = 2, Samples = 3, PixelFormat = format, Values = values } });
            // In Mono8 each byte is one value: band 0 holds {1, 2, 7} and band 1 holds {9, 0, 3},
            // so the per-sample maxima are {9, 2, 7}.
            Assert.Equal(new ushort[] { 9, 2, 7 }, Max(EnumPixelFormat.Mono8, new byte[] { 1, 2, 7, 9, 0, 3 }));
            ushort[] words = { 4000, 2, 7, 9, 300, 3 };
            // In Mono12 each value is two bytes in BitConverter's order: band 0 holds {4000, 2, 7}
            // and band 1 holds {9, 300, 3}, giving {4000, 300, 7}.
            Assert.Equal(new ushort[] { 4000, 300, 7 }, Max(EnumPixelFormat.Mono12, words.SelectMany(BitConverter.GetBytes).ToArray()));
        }

        [Fact]
        public void StartGrab_LimitsTheFrameRateToTheMotorSpeed_AndSendsM8AnExtraLine()
        {
            var camera = Open(EnumWorkingMode.CAM_COMPUTER_CAM);
            int stopped = 0;
            camera.GrabStopped += () => stopped++;
            try
            {
                // 100 steps/s × 2 mm / 200 steps × 1000 / 5.86 μm = 170.6 lines/s
                camera.StartGrab(250, 17, 1, true);
                // The requested 250 lines/s is capped at the motor-limited 170.6 lines/s, checked
                // to one decimal.
                Assert.Equal(170.6f, camera.GetAcquisitionFrameRate().Value, 1);
                Assert.True(Wait(() => stopped == 1));
                camera.StartGrab(250, 17, 1);
                // Without the fourth argument no cap applies, so the requested 250 stays.
                Assert.Equal(250f, camera.GetAcquisitionFrameRate().Value);
                Assert.True(Wait(() => stopped == 2));

                // Switching the inner camera's sensor type to M8 adds one line to the grab.
                camera.camera.Info.SensorType = EnumSensorType.M8;
                var sw = Stopwatch.StartNew();
                camera.StartGrab(2, 1, 1);   // two lines at 2 lines/s
                Assert.True(Wait(() => stopped == 3));
                // Two lines at 2 lines/s take about one second. At least 900 ms, leaving timing
                // slack, shows the extra line was really sent.
                Assert.True(sw.ElapsedMilliseconds >= 900, $"{sw.ElapsedMilliseconds} ms");
            }
            finally { camera.Dispose(); }
        }
    }
}
