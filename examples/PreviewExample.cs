/*
 * Exercises the camera preview library from start to finish. It lists the cameras and opens the
 * first one, then counts the frames delivered over one second of preview. Next it writes an
 * exposure and reads it back, and finally it stops and disposes the camera. It returns 0 only if
 * at least one frame arrived and the exposure read back equals the value written; otherwise it
 * returns 1.
 */
using System;
using System.Linq;
using System.Threading;
using PreviewCameras;

namespace Examples
{
    /// <summary>preview: list the cameras, open the first, preview for a second, set and read back the exposure, stop.</summary>
    internal static class PreviewExample
    {
        public static int Run()
        {
            var cameras = PreviewCameraEnumerate.GetCameras();
            foreach (var info in cameras)
                Console.WriteLine($"camera: {info.Name} ({info.MonikerString})");
            // The list is printed first, so with no camera the output is empty and the run fails.
            if (cameras.Count == 0)
                return 1;

            var camera = PreviewCameraEnumerate.InitCamera(cameras[0]);
            Console.WriteLine("resolutions: " + string.Join(", ", camera.GetResolutions().Select(s => $"{s.Width}x{s.Height}")));
            camera.GetExposureRange(out bool autoDefault, out int min, out int max, out int step, out int def);
            Console.WriteLine($"exposure range: {min}..{max} step {step}, default {def} (auto {autoDefault})");

            int frames = 0;
            var finished = new ManualResetEventSlim();
            // Frames arrive on another thread, so the count is incremented atomically, and each
            // frame is disposed inside the handler.
            camera.NewFrameReceived += (s, frame) => { using (frame) Interlocked.Increment(ref frames); };
            camera.PlayingFinishedReceived += (s, reason) => { Console.WriteLine($"stopped, reason {reason}"); finished.Set(); };
            camera.Start();
            Thread.Sleep(1000);
            Console.WriteLine($"frames in 1 s: {frames}");

            camera.SetExposure(max - 2, false);
            camera.GetExposure(out int exposure, out bool auto);
            Console.WriteLine($"exposure read back: {exposure} (auto {auto})");

            camera.Stop();
            // Waits at most 2 s for the finished event, so a lost event cannot hang the run; the
            // wait result is ignored.
            finished.Wait(2000);
            camera.Dispose();
            return frames > 0 && exposure == max - 2 ? 0 : 1;
        }
    }
}
