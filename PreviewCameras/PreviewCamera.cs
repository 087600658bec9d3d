/*
 * Wraps one DirectShow capture device for live preview: the constructor opens it by moniker and
 * picks its lowest-height resolution, Start and Stop begin and end capture, and the device's
 * frames and end-of-playback reasons are passed on through this class's own events. Exposure reads
 * and writes work only while capture runs, whereas the exposure range and resolution calls need
 * only an open device. After Dispose the device reference is null, so every method then does
 * nothing or reports false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AForge.Video;
using AForge.Video.DirectShow;

namespace PreviewCameras
{
    public class PreviewCamera
    {
        /// <summary>
        /// Null only after Dispose; every member checks it, or IsPreview, before touching the
        /// device.
        /// </summary>
        AForge.Video.DirectShow.VideoCaptureDevice videoSource;

        public event EventHandler<Bitmap> NewFrameReceived;
        public event EventHandler<int> PlayingFinishedReceived;

        public bool IsOpenCamera => videoSource != null;

        public bool IsPreview => videoSource != null && videoSource.IsRunning;

        public PreviewCamera(PreviewCameraInfo info)
        {
            videoSource = new AForge.Video.DirectShow.VideoCaptureDevice(info.MonikerString);
            videoSource.NewFrame += VideoSource_NewFrame;
            videoSource.PlayingFinished += VideoSource_PlayingFinished;

            // OrderBy is stable, so among equal heights the device's listed order wins; for
            // example, capabilities 1280x720 and 640x480 give 640x480. With no capabilities the
            // device's own default stays.
            var resolutions = this.GetResolutions()?.OrderBy(i => i.Height)?.ToArray();
            if (resolutions!=null && resolutions.Length > 0)
            {
                SetResolution(resolutions[0]);
            }
        }

        public void Dispose()
        {
            Stop();
            videoSource = null;
        }

        private void VideoSource_PlayingFinished(object sender, AForge.Video.ReasonToFinishPlaying reason)
        {
            // The reason is passed as its integer value, so subscribers compare it against
            // ReasonToFinishPlaying values.
            PlayingFinishedReceived?.Invoke(this, (int)reason);
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            if (eventArgs?.Frame == null)
                return;

            // Each frame is copied into a new Bitmap, which the subscriber then owns and may keep
            // after this handler returns.
            NewFrameReceived?.Invoke(this, new System.Drawing.Bitmap(eventArgs.Frame));
        }

        public void SetExposure(int exposureValue, bool autoExposure)
        {
            // When capture is not running, the request is dropped silently, with no error or
            // return value.
            if (IsPreview)
            {
                var cameraControlFlags = autoExposure ? CameraControlFlags.Auto : CameraControlFlags.Manual;
                this.videoSource.SetCameraProperty(CameraControlProperty.Exposure, exposureValue, cameraControlFlags);
            }
        }

        public bool GetExposure(out int exposureValue, out bool autoExposure)
        {
            if (IsPreview)
            {
                CameraControlFlags cameraControlFlags;
                this.videoSource.GetCameraProperty(CameraControlProperty.Exposure, out exposureValue, out cameraControlFlags);
                // Any flag value other than exactly Auto is reported as manual.
                autoExposure = (cameraControlFlags == CameraControlFlags.Auto);
                return true;
            }
            else
            {
                exposureValue = 0;
                autoExposure = false;
                return false;
            }
        }

        public bool GetExposureRange(out bool autoExposure, out int minValue, out int maxValue, out int stepSize,out int defaultValue)
        {
            // Unlike GetExposure, this needs only an open device, not a running capture; all
            // outputs are zero when it returns false.
            if (this.videoSource != null)
            {
                CameraControlFlags cameraControlFlags;
                this.videoSource.GetCameraPropertyRange(CameraControlProperty.Exposure, out minValue, out maxValue, out stepSize,out defaultValue, out cameraControlFlags);
                autoExposure = (cameraControlFlags == CameraControlFlags.Auto);
                return true;
            }
            else
            {
                minValue = 0;
                maxValue = 0;
                stepSize = 0;
                defaultValue = 0;
                autoExposure = false;
                return false;
            }
        }

        public List<Size> GetResolutions()
        {
            var result = new List<Size>();
            if (this.videoSource != null)
            {
                var capabilities = videoSource.VideoCapabilities;
                foreach (var cap in capabilities)
                    result.Add(cap.FrameSize);
            }
            return result;
        }

        public void SetResolution(Size resolution)
        {
            if (this.videoSource != null)
            {
                // A size the device does not list is ignored, and the current resolution stays
                // unchanged.
                if (this.videoSource.VideoCapabilities.Any(cap => cap.FrameSize == resolution))
                {
                    this.videoSource.VideoResolution = this.videoSource.VideoCapabilities.First(cap => cap.FrameSize == resolution);
                }
            }
        }

        public void Start()
        {
            if (this.videoSource != null)
            {
                // Calling Start twice is harmless, and after Dispose it does nothing.
                if (!videoSource.IsRunning)
                {
                    videoSource.Start();
                }
            }
        }

        public void Stop()
        {
            if (IsPreview)
            {
                // Waits for the capture thread to end (it raises PlayingFinished), so a Start
                // right after starts anew.
                videoSource.SignalToStop();
                videoSource.WaitForStop();
            }
        }
    }
}
