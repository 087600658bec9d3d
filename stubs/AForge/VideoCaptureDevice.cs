// Stand-in for AForge.Video.DirectShow (DirectShow capture devices, Windows only), written from
// the calls of PreviewCameras. It enumerates two virtual video input devices; a started
// device raises NewFrame on its own thread with real 24-bit Bitmaps of the selected resolution,
// a moving pattern whose brightness follows the exposure value.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = Guid.NewGuid();
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString) { Name = name; MonikerString = monikerString; }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>The devices of a category; only video input devices exist here.</summary>
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        internal static readonly FilterInfo[] Devices =
        {
            new FilterInfo("Virtual Camera 0", @"@device:virtual\camera0"),
            new FilterInfo("Virtual Camera 1", @"@device:virtual\camera1"),
        };

        public FilterInfoCollection(Guid category)
            : base(category == FilterCategory.VideoInputDevice ? Devices : new FilterInfo[0]) { }
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(int width, int height) { FrameSize = new Size(width, height); }

        public Size FrameSize { get; }
    }

    public enum CameraControlProperty
    {
        Exposure,
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0,
        Auto = 1,
        Manual = 2,
    }

    public class VideoCaptureDevice
    {
        // Exposure in steps of the device; the pattern's brightness grows linearly over the range.
        const int ExposureMin = -13, ExposureMax = -1, ExposureStep = 1, ExposureDefault = -6;

        int exposure = ExposureDefault;
        CameraControlFlags exposureFlags = CameraControlFlags.Auto;
        volatile bool stopping, running;
        Thread thread;

        public event EventHandler<NewFrameEventArgs> NewFrame;
        public event EventHandler<ReasonToFinishPlaying> PlayingFinished;

        public VideoCaptureDevice(string deviceMoniker)
        {
            if (!FilterInfoCollection.Devices.Any(d => d.MonikerString == deviceMoniker))
                throw new ArgumentException("No video input device " + deviceMoniker, nameof(deviceMoniker));
            // Listed in the device's own order, not by size.
            VideoCapabilities = new[] { new VideoCapabilities(640, 480), new VideoCapabilities(320, 240), new VideoCapabilities(1280, 720) };
            VideoResolution = VideoCapabilities[0];
        }

        public VideoCapabilities[] VideoCapabilities { get; }

        /// <summary>Read by Start: a change while running applies from the next Start.</summary>
        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning => running;

        public void Start()
        {
            if (IsRunning)
                return;
            stopping = false;
            running = true;
            Size size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            thread = new Thread(() => Capture(size)) { IsBackground = true, Name = "VideoCaptureDevice" };
            thread.Start();
        }

        /// <summary>Blocks until the capture thread has ended.</summary>
        public void WaitForStop() => thread?.Join();

        /// <summary>Returns at once; the capture thread ends and raises PlayingFinished.</summary>
        public void SignalToStop() => stopping = true;

        public bool SetCameraProperty(CameraControlProperty property, int value, CameraControlFlags controlFlags)
        {
            if (property != CameraControlProperty.Exposure || value < ExposureMin || value > ExposureMax)
                return false;
            exposure = value;
            exposureFlags = controlFlags;
            return true;
        }

        public bool GetCameraProperty(CameraControlProperty property, out int value, out CameraControlFlags controlFlags)
        {
            value = exposure;
            controlFlags = exposureFlags;
            return property == CameraControlProperty.Exposure;
        }

        /// <summary>controlFlags: the device's default mode.</summary>
        public bool GetCameraPropertyRange(CameraControlProperty property, out int minValue, out int maxValue,
            out int stepSize, out int defaultValue, out CameraControlFlags controlFlags)
        {
            minValue = ExposureMin;
            maxValue = ExposureMax;
            stepSize = ExposureStep;
            defaultValue = ExposureDefault;
            controlFlags = CameraControlFlags.Auto;
            return property == CameraControlProperty.Exposure;
        }

        void Capture(Size size)
        {
            // One buffer for the whole run, reused for every frame.
            using (var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
            {
                for (int n = 0; !stopping; n++)
                {
                    Draw(frame, n);
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    Thread.Sleep(33);
                }
            }
            running = false;
            PlayingFinished?.Invoke(this, ReasonToFinishPlaying.StoppedByUser);
        }

        unsafe void Draw(Bitmap frame, int n)
        {
            int level = (exposure - ExposureMin) * 192 / (ExposureMax - ExposureMin);
            var data = frame.LockBits(new Rectangle(Point.Empty, frame.Size), ImageLockMode.WriteOnly, frame.PixelFormat);
            try
            {
                for (int y = 0; y < data.Height; y++)
                {
                    byte* row = (byte*)data.Scan0 + y * data.Stride;
                    for (int x = 0; x < data.Width; x++)
                        row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = (byte)(level + ((x + y + 4 * n) & 63));
                }
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }
    }
}
