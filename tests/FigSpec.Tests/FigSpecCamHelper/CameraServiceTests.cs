/*
 * Exercises CameraService against the single camera FS2XEnumerate reports. Most tests go through
 * Open, which deletes the three per-instrument settings files unless told to keep them, builds the
 * camera in computer-scan mode, opens it and can run InitCameraConfig. The tests check the
 * defaults InitCameraConfig derives from the wavelength array, how saved files reach the camera
 * and come back, how parameter changes flow into CameraParamsSetting and DisplaySetting, and what
 * CloseCamera saves. Channel checks use Snapped: a channel must be the band nearest its target and
 * equal the band at its stored index. Tests that open the camera close it again because all of
 * them use the same device.
 */
using Cameras;
using Cameras.Parms;
using FigSpecCamHelper;
using FigSpecCamModel.Entitys;
using FigSpecCamModel.Enums;
using FS2XCameras;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace FigSpec.Tests.FigSpecCamHelper
{
    /// <summary>
    /// CameraService on the harness's FS2X instrument (board stand-in on /dev/ttyUSB1, Zenlano SDK
    /// stand-in as its camera), joined as FigSpecCam/Program.cs joins it.
    /// </summary>
    [Collection("SerialPorts")]
    public class CameraServiceTests
    {
        /// <summary>
        /// Filled on first use by Info. Single throws unless exactly one camera is enumerated, so
        /// every camera test needs that one device.
        /// </summary>
        static FS2XCameraInfo info;
        static FS2XCameraInfo Info => info ??= FS2XEnumerate.GetCameras().Single();
        /// <summary>
        /// Holds the camera, display and correction settings paths in that order, which is why
        /// tests read Files[0] as camera parameters and Files[1] as display settings.
        /// </summary>
        static string[] Files => new[] { FileInfoHelper.GetCameraConfigFileName(Info.InstrumentSN), FileInfoHelper.GetDisplayConfigFileName(Info.InstrumentSN), FileInfoHelper.GetCorrectConfigFileName(Info.InstrumentSN) };

        static void DeleteFiles()
        {
            // Creating the folder first keeps File.Delete from failing on a missing directory.
            // File.Delete ignores a missing file, so both a fresh folder and a used one work.
            Directory.CreateDirectory(FileInfoHelper.SettingsFolder);
            foreach (var f in Files) File.Delete(f);
        }

        static CameraService Open(bool init = true, bool keepFiles = false)
        {
            // With no files, InitCameraConfig takes its first-use path. keepFiles lets a test
            // write files beforehand for OpenCamera to apply.
            if (!keepFiles) DeleteFiles();
            var service = new CameraService { CameraInfo = Info, Camera = FS2XEnumerate.InitCamera(Info, EnumWorkingMode.CAM_COMPUTER_SCAN) };
            service.OpenCamera();
            // With init false, a test can alter the camera before InitCameraConfig reads it.
            if (init) service.InitCameraConfig();
            return service;
        }

        static void Snapped(float[] wavelengths, float wanted, float channel, int index)
        {
            // OrderBy is stable, so a tie goes to the earlier band. For example, bands 400, 500,
            // 600 with wanted 550 give 500, because both neighbours are 50 away.
            Assert.Equal(wavelengths.OrderBy(w => Math.Abs(w - wanted)).First(), channel);
            // The stored index must point at that same band, so channel and index cannot drift
            // apart.
            Assert.Equal(channel, wavelengths[index]);
        }

        [Fact]
        public void InitCameraConfig_FirstUse_DefaultsFromTheWavelengthRange_SnappedToBands_Saved()
        {
            var s = Open();
            try
            {
                var (p, d) = (s.CameraParamsSetting, s.DisplaySetting);
                // The setting's WaveLength must match the camera's array element for element.
                Assert.Equal(s.Camera.GetWavelength().Value, p.WaveLength);
                Assert.InRange(p.WaveLength.First(), 300, 1100);
                // Visible-range defaults are 620, 550 and 450 for red, green and blue and 700 for
                // grey, each moved to its nearest band.
                Snapped(p.WaveLength, 620, d.ChannelR, d.IndexR);
                Snapped(p.WaveLength, 550, d.ChannelG, d.IndexG);
                Snapped(p.WaveLength, 450, d.ChannelB, d.IndexB);
                Snapped(p.WaveLength, 700, d.ChannelGrey, d.IndexGrey);
                // Thresholds are fractions of 4096: red 0.29 gives 1187.84, and grey 0.5 gives
                // 2048.
                Assert.Equal(4096 * 0.29f, d.ThresholdR);
                Assert.Equal(4096 * 0.5f, d.ThresholdGrey);
                // Expects 1024 samples at binning one. The saved-settings test expects 512 after
                // two-fold sample binning.
                Assert.Equal((Info.InstrumentSN, Info.DeviceCode, 1024u), (p.InstrumentSN, p.DeviceCode, p.Samples.Value));
                Assert.True(p.IsSupportLensSetting);

                // On first use, InitCameraConfig writes all three files.
                Assert.All(Files, f => Assert.True(File.Exists(f)));
                Assert.Equal(d.IndexR, FileInfoHelper.GetModelFromFile<DisplaySetting>(Files[1]).IndexR);
                Assert.Equal(Info.InstrumentSN, FileInfoHelper.GetModelFromFile<CameraParamsSetting>(Files[0]).InstrumentSN);
            }
            finally { s.CloseCamera(); }
        }

        [Fact]
        public void InitCameraConfig_OutsideTheVisibleRange_UsesTheSpecialDefaults()
        {
            var s = Open(init: false);
            try
            {
                // Raising the first coefficient lifts the computed bands so the last one passes
                // 1100. That switches InitCameraConfig to its other defaults.
                s.Camera.camera.Inf.Coefficients[0] += 600;   // bands from about 1040 nm on
                s.InitCameraConfig();
                var (p, d) = (s.CameraParamsSetting, s.DisplaySetting);
                Assert.True(p.WaveLength.Last() > 1100);
                foreach (var (channel, index) in new[] { (d.ChannelR, d.IndexR), (d.ChannelG, d.IndexG), (d.ChannelB, d.IndexB), (d.ChannelGrey, d.IndexGrey) })
                {
                    // All four channels share the target 1250, so they land on the same band and
                    // index.
                    Snapped(p.WaveLength, 1250, channel, index);
                }
                // Every threshold is 4096 / 8 = 512.
                Assert.All(new[] { d.ThresholdR, d.ThresholdG, d.ThresholdB, d.ThresholdGrey }, t => Assert.Equal(4096 / 8f, t));
            }
            finally { s.CloseCamera(); }
        }

        [Fact]
        public void SavedSettings_OpenCameraPassesThem_InitCameraConfigPushesAndReadsThemBack()
        {
            // The files are written before Open so OpenCamera finds them, and Open is told to keep
            // them.
            DeleteFiles();
            FileInfoHelper.SaveModelToFile(new CameraParamsSetting
            {
                PixelFormat = new PixelFormat(null, EnumPixelFormat.Mono12),
                ExposureTime = new ExposureTime(0, 0, 2500),
                FrameRate = new AcquisitionFrameRate(0, 0, 40),
                Gain = new Gain(0, 0, 3),
                SampleBinning = new SampleBinning(null, EnumBinning.Two),
                BandBinning = new BandBinning(null, EnumBinning.One),
            }, Files[0]);
            // The display file sets only ChannelR, to 800.
            FileInfoHelper.SaveModelToFile(new DisplaySetting { ChannelR = 800 }, Files[1]);
            var s = Open(init: false, keepFiles: true);
            try
            {
                // OpenCamera has already applied the saved exposure, gain and sample binning
                // before InitCameraConfig runs.
                Assert.Equal((2500f, 3f, EnumBinning.Two), (s.Camera.GetExposureTime().Value, s.Camera.GetGain().Value, s.Camera.GetSampleBinning().Value));

                // Moving the camera off the saved values lets the next check show that
                // InitCameraConfig pushes the file's values again.
                s.Camera.SetExposureTime(1000);
                s.Camera.SetSampleBinning(EnumBinning.One);
                s.InitCameraConfig();
                var p = s.CameraParamsSetting;
                Assert.Equal((2500f, 40f, EnumBinning.Two), (s.Camera.GetExposureTime().Value, s.Camera.GetAcquisitionFrameRate().Value, s.Camera.GetSampleBinning().Value));
                // Two-fold sample binning halves 1024 samples to 512.
                Assert.Equal((2500f, EnumBinning.Two, 512u), (p.ExposureTime.Value, p.SampleBinning.Value, p.Samples.Value));
                Assert.NotEqual(0, p.ExposureTime.Max);   // read back from the camera, not the file's object
                // The saved red channel 800 is snapped to its nearest band.
                Snapped(p.WaveLength, 800, s.DisplaySetting.ChannelR, s.DisplaySetting.IndexR);
            }
            finally
            {
                s.Camera.SetGain(1);   // the SDK stand-in keeps its registers for the next tests
                s.Camera.SetExposureTime(1000);
                s.Camera.SetAcquisitionFrameRate(50);
                s.CloseCamera();
            }
        }

        [Fact]
        public void ParamChange_ReachesTheSetting_AndPropertyChangedOnlyForTheSelectedService()
        {
            var s = Open();
            var changes = new List<E_PropertyType>();
            // Only the property types raised are recorded.
            s.PropertyChanged += (type, value) => changes.Add(type);
            try
            {
                // Events are raised only for the service held in
                // CamerasHelper.CameraServiceSelected, so this one is selected first.
                CamerasHelper.CameraServiceSelected = s;
                // Band binning changes the band count and wavelengths. The service copies both
                // into its setting and re-snaps the display indices.
                s.Camera.SetBandBinning(EnumBinning.Two);
                Assert.Equal(EnumBinning.Two, s.CameraParamsSetting.BandBinning.Value);
                Assert.Equal(s.Camera.GetBands().Value, s.CameraParamsSetting.Bands.Value);
                Assert.Equal(s.Camera.GetWavelength().Value, s.CameraParamsSetting.WaveLength);
                Assert.Equal(s.CameraParamsSetting.WaveLength[s.DisplaySetting.IndexR], s.DisplaySetting.ChannelR);
                // Both sides are sorted, so order does not matter, but each of the three types
                // must be raised exactly once.
                Assert.Equal(new[] { E_PropertyType.Spectrum, E_PropertyType.ROI, E_PropertyType.Wavelength }.OrderBy(t => t), changes.OrderBy(t => t));

                changes.Clear();
                // Selecting another, empty service means the setting still follows the camera but
                // no event reaches this handler.
                CamerasHelper.CameraServiceSelected = new CameraService();
                s.Camera.SetBandBinning(EnumBinning.One);
                Assert.Equal(EnumBinning.One, s.CameraParamsSetting.BandBinning.Value);
                Assert.Empty(changes);
            }
            finally { CamerasHelper.CameraServiceSelected = null; s.CloseCamera(); }
        }

        [Fact]
        public void LineZone_FollowsSamplesWhenWhole_ElseOnlyShrinksToThem()
        {
            var s = Open();
            try
            {
                // A partial zone wider than the sample count after binning.
                s.CameraParamsSetting.LineZone = new LineZone { AllZoneEnable = false, Size = 800 };
                s.Camera.SetSampleBinning(EnumBinning.Two);
                // Binning two leaves 512 samples, so the 800 zone shrinks to 512 and stays
                // partial.
                Assert.Equal((512f, false), (s.CameraParamsSetting.LineZone.Size, s.CameraParamsSetting.LineZone.AllZoneEnable));
                s.CameraParamsSetting.LineZone.Size = 300;
                // Back at 1024 samples, the partial zone of 300 is left alone, because a partial
                // zone only shrinks.
                s.Camera.SetSampleBinning(EnumBinning.One);
                Assert.Equal(300f, s.CameraParamsSetting.LineZone.Size);

                // A whole zone follows the sample count both ways. After binning four then one it
                // ends at the full 1024, whatever Size it held.
                s.CameraParamsSetting.LineZone = new LineZone { AllZoneEnable = true, Size = 300 };
                s.Camera.SetSampleBinning(EnumBinning.Four);
                s.Camera.SetSampleBinning(EnumBinning.One);
                Assert.Equal(1024f, s.CameraParamsSetting.LineZone.Size);
            }
            finally { s.CloseCamera(); }
        }

        [Fact]
        public void SetAllCameraParams_ReadsNothingBackUntilItIsDone()
        {
            var s = Open();
            var changes = new List<E_PropertyType>();
            s.PropertyChanged += (type, value) => changes.Add(type);
            try
            {
                CamerasHelper.CameraServiceSelected = s;
                var p = s.CameraParamsSetting;
                // The Bands object is kept to check by reference that nothing was read back into
                // the setting.
                var bands = p.Bands;
                p.BandBinning = new BandBinning(null, EnumBinning.Two);
                // Writes every parameter, including the new band binning, to the camera without
                // refreshing the setting or raising events.
                s.SetAllCameraParams();
                Assert.Equal(EnumBinning.Two, s.Camera.GetBandBinning().Value);
                Assert.Same(bands, p.Bands);
                Assert.Empty(changes);

                // A single parameter change afterwards raises events again, so the suppression
                // ended with SetAllCameraParams.
                s.Camera.SetBandBinning(EnumBinning.One);
                Assert.NotEmpty(changes);
            }
            finally { CamerasHelper.CameraServiceSelected = null; s.CloseCamera(); }
        }

        [Fact]
        public void CloseCamera_SavesStopsTheGrabAndCloses()
        {
            var s = Open();
            var camera = s.Camera;
            var frames = 0;
            // Frames may arrive off the test thread, so they are counted with Interlocked.
            camera.GrabedData += data => Interlocked.Increment(ref frames);
            camera.StartGrab(50, 10, 1);
            // The 200 ms wait lets the grab deliver frames before the close.
            Thread.Sleep(200);
            Assert.True(camera.IsGrab);
            // The change exists only in memory, so finding it in the file proves CloseCamera
            // saves.
            s.CameraParamsSetting.InstrumentSN = "changed";
            s.CloseCamera();
            // Closing must stop the grab, close the camera and drop its singlechip connection.
            Assert.False(camera.IsGrab || camera.IsOpen || camera.singlechip.IsConnected);
            Assert.True(frames > 0);
            Assert.Equal("changed", FileInfoHelper.GetModelFromFile<CameraParamsSetting>(Files[0]).InstrumentSN);
        }

        [Fact]
        public void CloseCamera_AfterTheConnectionWasLost_OnlySaves()
        {
            var s = Open();
            // No driver raises ConnectionLost here, so its handler is called as the event would.
            typeof(CameraService).GetMethod("Camera_ConnectionLost", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(s, null);
            // The handler marks the service disconnected. CloseCamera then leaves the device alone
            // but still writes the file.
            Assert.False(s.Connected);
            s.CameraParamsSetting.InstrumentSN = "lost";
            s.CloseCamera();
            Assert.Equal("lost", FileInfoHelper.GetModelFromFile<CameraParamsSetting>(Files[0]).InstrumentSN);
        }

        [Fact]
        public void RefreshDisplaySetting_SnapsEachChannelToTheNearestBandAndItsIndex()
        {
            // No camera is needed here, because RefreshDisplaySetting works from the two settings
            // alone.
            var s = new CameraService
            {
                CameraParamsSetting = new CameraParamsSetting { WaveLength = new[] { 400f, 500f, 600f, 700f } },
                DisplaySetting = new DisplaySetting { ChannelR = 640, ChannelG = 520, ChannelB = 380, ChannelGrey = 690 },
            };
            s.RefreshDisplaySetting();
            var d = s.DisplaySetting;
            // 640 becomes 600 at index 2, 520 becomes 500 at 1, 380 (below the first band) becomes
            // 400 at 0, and 690 becomes 700 at 3.
            Assert.Equal((600f, 2, 500f, 1, 400f, 0, 700f, 3), (d.ChannelR, d.IndexR, d.ChannelG, d.IndexG, d.ChannelB, d.IndexB, d.ChannelGrey, d.IndexGrey));
        }
    }
}
