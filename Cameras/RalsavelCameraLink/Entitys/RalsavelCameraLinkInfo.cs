/*
 * Holds one camera's settings behind ICameraInfo: its AcqResource, PortNum, SensorType, SensorSN
 * and ConnectionMethod, all plain settable properties.
 */
using Cameras;
using Cameras.RalsavelCameraLink.Expands;

namespace Cameras.RalsavelCameraLink.Entitys
{
    public class RalsavelCameraLinkInfo : ICameraInfo
    {
        public AcqResource Resource { get; set; }
        public int PortNum { get; set; }
        public EnumSensorType SensorType { get; set; }
        public string SensorSN { get; set; }
        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
