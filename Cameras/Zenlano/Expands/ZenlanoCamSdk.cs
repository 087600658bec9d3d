/*
 * Declares the native camera library's entry points and reads its device list into managed
 * records. The functions fall into four groups: driver lifecycle, capability queries, getters that
 * write through ref arguments, and setters taking plain values. Ptr2Device turns the buffer filled
 * by EnumDrivers into an array.
 */
using System;
using System.Runtime.InteropServices;

namespace Cameras.Zenlano.Expands
{
    /// <summary>
    /// 相机SDK的导出函数（ZenlanoCam.dll）。bool 按4字节传递，设备记录为两个字符串指针（名称、ID）。
    /// </summary>
    public static class ZenlanoCamSdk
    {
        /// <summary>
        /// Resolved by file name through the usual native library search, so the DLL must be
        /// loadable by the process. A missing file throws DllNotFoundException on the first call.
        /// </summary>
        const string dll = "ZenlanoCam.dll";

        [DllImport(dll)] public static extern bool ZenlanoCam_DriverInit();
        [DllImport(dll)] public static extern bool ZenlanoCam_DriverUninit();
        /// <summary>
        /// Receives only a pointer, with no size. The buffer must exist before the call and be
        /// large enough for whatever the library writes.
        /// </summary>
        [DllImport(dll)] public static extern int ZenlanoCam_EnumDrivers(IntPtr pDevices);
        /// <summary>
        /// The id is marshalled as a null-terminated string in the DllImport default character set.
        /// </summary>
        [DllImport(dll)] public static extern int ZenlanoCam_OpenDriver(string driverId);
        [DllImport(dll)] public static extern int ZenlanoCam_CloseDriver();
        [DllImport(dll)] public static extern int ZenlanoCam_DriverStart();
        [DllImport(dll)] public static extern int ZenlanoCam_DriverStop();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnUSBType();
        /// <summary>
        /// Returns a bare pointer with no length, so this call does not say how many bytes can be
        /// read.
        /// </summary>
        [DllImport(dll)] public static extern IntPtr ZenlanoCam_GetFrameData();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnMaxWidth();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnMaxHeight();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnBitList();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnBinningList();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnRioList();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnTriggerPolarityList();
        [DllImport(dll)] public static extern int ZenlanoCam_ReturnTriggerPolarity();
        [DllImport(dll)] public static extern bool ZenlanoCam_SendTriggerPolarity(int polarity);
        /// <summary>
        /// Getters pass the variable by reference, so the library writes into it through a pointer.
        /// If nothing is written, the caller's variable keeps its earlier value.
        /// </summary>
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFpsInf(ref float value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnMinFpsInf(ref float value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnMaxFpsInf(ref float value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnExposureInf(ref float value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnMinExposureInf(ref float value);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFps(float fps);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendExposure(float exposureTime);
        /// <summary>
        /// The serial number arrives as an unsigned 32-bit integer, while SensorSN elsewhere is a
        /// string.
        /// </summary>
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnCamSN(ref uint sn);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnGainInf(ref uint value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnMaxGainInf(ref uint value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnMinGainInf(ref uint value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnBinningVSizeInf(ref uint value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnBinningHSizeInf(ref uint value);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFidRoiInf(ref uint value);
        /// <summary>
        /// Gain is an unsigned integer here, while the Gain parameter type holds floats.
        /// </summary>
        [DllImport(dll)] public static extern bool ZenlanoCam_SendGain(uint gain);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendBinningHSize(uint size);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendBinningVSize(uint size);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnBinningModeInf(ref bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendBinningMode(bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnTriggerInf(ref bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendTrigger(bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnAgcInf(ref bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendAgc(bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnHFlipInf(ref bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendHFlip(bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnVFlipInf(ref bool enable);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendVFlip(bool enable);
        /// <summary>
        /// Argument order is sample start, band start, sample length, band length. SendVRoi and
        /// SendHRoi each set one axis.
        /// </summary>
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnRoiInf(ref uint sampleStart, ref uint bandStart, ref uint sampleLen, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendRoi(uint sampleStart, uint bandStart, uint sampleLen, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendVRoi(uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendHRoi(uint sampleStart, uint sampleLen);
        /// <summary>
        /// Eight numbered copies of the same call, each taking an enable flag, a start row and a
        /// row count. Only the number in the name selects the region.
        /// </summary>
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid0VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid0VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid1VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid1VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid2VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid2VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid3VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid3VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid4VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid4VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid5VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid5VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid6VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid6VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_SendFid7VRoi(bool enable, uint bandStart, uint bandLen);
        [DllImport(dll)] public static extern bool ZenlanoCam_ReturnFid7VRoiInf(ref bool enable, ref uint bandStart, ref uint bandLen);

        /// <summary>把 EnumDrivers 填写的 count 个设备记录转换为数组</summary>
        public static ZenlanoCam_Device[] Ptr2Device(IntPtr pDevices, uint count)
        {
            // A count of 0 gives an empty array and reads nothing.
            var devices = new ZenlanoCam_Device[count];
            // Records lie back to back, so record i starts at i times the marshalled size; the
            // third record starts at 2 * size.
            int size = Marshal.SizeOf<ZenlanoCam_Device>();
            for (int i = 0; i < count; i++)
            {
                // Copies each record into a managed struct, which requires pDevices to hold at
                // least count records.
                devices[i] = Marshal.PtrToStructure<ZenlanoCam_Device>(pDevices + i * size);
            }
            return devices;
        }
    }
}
