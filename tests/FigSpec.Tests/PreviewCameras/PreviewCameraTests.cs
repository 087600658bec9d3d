/*
 * Tests PreviewCamera on the first video input device PreviewCameraEnumerate lists, using AForge's
 * finish reasons. Frames subscribes to NewFrameReceived, starts the camera and waits up to 5 s for
 * each frame. StopAndWait runs a stop action and waits for PlayingFinishedReceived, returning its
 * reason number. The tests cover enumeration, the lowest-resolution default, copied frames,
 * exposure that reads only while previewing, resolution changes applied at the next Start, and
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using AForge.Video;
using PreviewCameras;
using Xunit;

namespace FigSpec.Tests.PreviewCameras
{
    public class PreviewCameraTests
    {
        /// <summary>
        /// Each test opens its own camera from the first listed device.
        /// </summary>
        static PreviewCamera Open() => PreviewCameraEnumerate.InitCamera(PreviewCameraEnumerate.GetCameras()[0]);

        // Starts the camera and returns the first `count` frames it hands on.
        static Bitmap[] Frames(PreviewCamera camera, int count)
        {
            // The collection lets the test thread wait, with a timeout, for frames the event
            // handler adds.
            var frames = new BlockingCollection<Bitmap>();
            EventHandler<Bitmap> onFrame = (s, f) => frames.Add(f);
            camera.NewFrameReceived += onFrame;
            camera.Start();
            var result = new Bitmap[count];
            for (int i = 0; i < count; i++)
                Assert.True(frames.TryTake(out result[i], 5000), "no frame");
            // Only the handler is removed and the camera keeps running, so callers stop it.
            camera.NewFrameReceived -= onFrame;
            return result;
        }

        static int StopAndWait(PreviewCamera camera, Action stop)
        {
            // Stays -1 if the event never fires, but the assert below fails first.
            int reason = -1;
            var finished = new ManualResetEventSlim();
            camera.PlayingFinishedReceived += (s, r) => { reason = r; finished.Set(); };
            stop();
            Assert.True(finished.Wait(5000), "PlayingFinishedReceived not raised");
            return reason;
        }

        [Fact]
        public void GetCameras_ListsTheVideoInputDevices()
        {
            var cameras = PreviewCameraEnumerate.GetCameras();
            Assert.NotEmpty(cameras);
            Assert.All(cameras, c => Assert.False(string.IsNullOrEmpty(c.Name) || string.IsNullOrEmpty(c.MonikerString)));
        }

        [Fact]
        public void InitCamera_PicksLowestResolution_StartDeliversCopiesTheReceiverOwns()
        {
            var camera = Open();
            Assert.True(camera.IsOpenCamera);
            Assert.False(camera.IsPreview);
            var lowest = camera.GetResolutions().OrderBy(s => s.Height).First();
            // The first listed size is not the lowest, so choosing the lowest is deliberate.
            Assert.NotEqual(lowest, camera.GetResolutions()[0]);

            var frames = Frames(camera, 2);
            Assert.True(camera.IsPreview);
            StopAndWait(camera, camera.Stop);

            // Still readable after the device dropped its buffer, and each frame its own.
            Assert.All(frames, f => Assert.Equal(lowest, f.Size));
            Assert.NotSame(frames[0], frames[1]);
            // Different first pixels show each frame holds its own content.
            Assert.NotEqual(frames[0].GetPixel(0, 0), frames[1].GetPixel(0, 0));
        }

        [Fact]
        public void Stop_RaisesPlayingFinishedWithTheReasonNumber()
        {
            var camera = Open();
            Frames(camera, 1);
            Assert.Equal((int)ReasonToFinishPlaying.StoppedByUser, StopAndWait(camera, camera.Stop));
            Assert.False(camera.IsPreview);
            Assert.True(camera.IsOpenCamera);
        }

        [Fact]
        public void Exposure_RoundTripsWhilePreviewing_RefusedOtherwise()
        {
            var camera = Open();
            Assert.True(camera.GetExposureRange(out _, out int min, out _, out _, out int def));
            // Before preview, GetExposure fails and reports 0 with auto off.
            camera.SetExposure(min, false);
            Assert.False(camera.GetExposure(out int value, out bool auto));
            Assert.Equal((0, false), (value, auto));

            Frames(camera, 1);
            Assert.True(camera.GetExposure(out value, out auto));
            // Once previewing, it reports the default with auto on, not the minimum set earlier.
            Assert.Equal((def, true), (value, auto));
            camera.SetExposure(def + 2, false);
            Assert.True(camera.GetExposure(out value, out auto));
            Assert.Equal((def + 2, false), (value, auto));
            StopAndWait(camera, camera.Stop);
        }

        [Fact]
        public void GetExposureRange_NeedsAnOpenDeviceOnly()
        {
            var camera = Open();
            Assert.True(camera.GetExposureRange(out bool auto, out int min, out int max, out int step, out int def));
            Assert.True(min < max && step > 0 && def >= min && def <= max && auto);
            camera.Dispose();
            // After Dispose, the range query fails and zeroes every output.
            Assert.False(camera.GetExposureRange(out auto, out min, out max, out step, out def));
            Assert.Equal((false, 0, 0, 0, 0), (auto, min, max, step, def));
        }

        [Fact]
        public void SetResolution_AppliesListedSizes_IgnoresOthers()
        {
            var camera = Open();
            var sizes = camera.GetResolutions().OrderBy(s => s.Height);
            camera.SetResolution(sizes.Last());
            // A size not in the list is ignored, so the largest stays selected.
            camera.SetResolution(new Size(123, 45));
            Assert.Equal(sizes.Last(), Frames(camera, 1)[0].Size);

            // Applied by a Start right after a Stop.
            camera.SetResolution(sizes.First());
            // The stop is not awaited, yet the next Start still delivers the new size.
            camera.Stop();
            Assert.Equal(sizes.First(), Frames(camera, 1)[0].Size);
            StopAndWait(camera, camera.Stop);
        }

        [Fact]
        public void Dispose_StopsThePreviewAndClosesTheCamera()
        {
            var camera = Open();
            Frames(camera, 1);
            StopAndWait(camera, camera.Dispose);
            Assert.False(camera.IsOpenCamera);
            Assert.False(camera.IsPreview);
            // Closing the camera also empties the resolution list.
            Assert.Empty(camera.GetResolutions());
        }
    }
}
