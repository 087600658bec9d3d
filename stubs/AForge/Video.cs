// Stand-in for the AForge.Video namespace: the frame event data and the reason a capture ends,
// as PreviewCameras uses them.
using System;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }

        /// <summary>Owned by the device: valid only until the handler returns.</summary>
        public Bitmap Frame { get; }
    }

    public enum ReasonToFinishPlaying
    {
        StoppedByUser,
    }
}
