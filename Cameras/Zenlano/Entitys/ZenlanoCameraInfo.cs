/*
 * Plain data holders: ROIEntity pairs an offset with a size, and ZenlanoCameraInfo bundles a
 * driver device record with sensor type, sensor serial and connection method.
 */
using Cameras.Zenlano.Expands;


namespace Cameras.Zenlano.Entitys
{
    internal class ROIEntity
    {
        public ROIEntity() { }

        public int Offset { get; set; }
        public int Size { get; set; }
    }
    public class ZenlanoCameraInfo : ICameraInfo
    {
        public ZenlanoCam_Device Device { get; set; }

        public EnumSensorType SensorType { get; set; }
        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
