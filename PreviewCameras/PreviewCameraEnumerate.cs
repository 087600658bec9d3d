/*
 * Lists the system's DirectShow video input devices as name and moniker pairs, and turns a chosen
 * pair into a PreviewCamera that opens that device.
 */
using System.Collections.Generic;
using AForge.Video.DirectShow;

namespace PreviewCameras
{
    public class PreviewCameraInfo
    {
        public PreviewCameraInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; set; }
        public string MonikerString { get; set; }
    }

    public static class PreviewCameraEnumerate
    {
        public static List<PreviewCameraInfo> GetCameras()
        {
            var result = new List<PreviewCameraInfo>();
            // Each call queries the devices anew, so the list reflects what is attached at that
            // moment.
            var videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo fi in videoDevices)
            {
                result.Add(new PreviewCameraInfo(fi.Name, fi.MonikerString));
            }
            return result;
        }

        /// <summary>
        /// The moniker, not the name, identifies the device to open.
        /// </summary>
        public static PreviewCamera InitCamera(PreviewCameraInfo cameraInfo)
        {
            return new PreviewCamera(cameraInfo);
        }
    }
}
