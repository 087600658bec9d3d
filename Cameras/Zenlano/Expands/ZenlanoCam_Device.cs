//枚举到的设备
public struct ZenlanoCam_Device
{
    public string driverName;
    /// <summary>
    /// OpenDevice passes this id to the driver to open the device.
    /// </summary>
    public string driverId;
}
