/*
 * Declares P/Invoke entry points into the native CameraLinkCmd.dll. CamL_Init takes a port number
 * and baud rate and returns an IntPtr handle. Every other function takes that handle as its first
 * argument, and CamL_UnInit releases it. The functions are grouped into device info, exposure,
 * frame rate, ROI, denoise and sharpen, temperature, IO and triggering, counters, flip, DFC, DPC
 * and Cds. Most come as Set/Get pairs, and several numeric settings have a Get...Range call that
 * reports min, max and default through out parameters. RalsavelCameraCmdExtern is the wrapper that
 * stores the handle and calls these.
 */
using System;
using System.Runtime.InteropServices;

namespace Cameras.RalsavelCameraLink.Expands
{
    public class RalsavelCameraCmd
    {
        /// <summary>
        /// Every declaration below uses this library name, so changing it here moves all of them at
        /// once. The DLL is found by the normal Windows search and loaded on the first call.
        /// </summary>
        const string dll = "CameraLinkCmd.dll";

        /// <summary>
        /// RalsavelCameraCmdExtern.InitCmd accepts only a returned handle whose value is above 1.
        /// It releases any other result with CamL_UnInit.
        /// </summary>
        [DllImport(dll)]
        public static extern IntPtr CamL_Init(int portNum, int baudRate);

        /// <summary>
        /// After this call the handle must not be passed to any other function here. The wrapper
        /// zeroes its copy for that reason.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_UnInit(IntPtr h);

        /// <summary>
        /// Each byte[] is passed as a pointer to its first element with no length, so the DLL
        /// writes straight into the caller's buffer. The caller must size it large enough; the
        /// wrapper uses 16 bytes each. MarshalAs I1 reads the result as a one-byte C bool instead
        /// of the default four-byte BOOL.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_GetFpgaVersion(IntPtr h, byte[] fpgaVer, byte[] fpgaDate);

        /// <summary>
        /// The caller allocates the buffer and passes no length, so it must hold whatever the DLL
        /// writes.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_GetModel(IntPtr h, byte[] mode);

        /// <summary>
        /// Returns nothing, so there is no failure signal. The wrapper passes a 16-byte buffer.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetPN(IntPtr h, byte[] pn);

        /// <summary>
        /// The wrapper passes a 64-byte buffer here, larger than the one it uses for the PN.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetSN(IntPtr h, byte[] sn);

        /// <summary>
        /// The bytes are passed as a raw pointer with no length.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetSN(IntPtr h, byte[] sn);

        /********************************************************************
            // 曝光控制
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_EnableAutoExposure(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Same one-byte bool return as the other Is... queries here.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsAutoExposureEnabled(IntPtr h);


        /// <summary>
        /// The wrapper passes gain through CastGain, which swaps 0 and 2, before it reaches this
        /// call.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetCG(IntPtr h, int gain);

        [DllImport(dll)]
        public static extern int CamL_GetCG(IntPtr h);

        /// <summary>
        /// Fills all three values through out parameters. The first is named nin, not min.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetCGRange(IntPtr h, out int nin, out int max, out int def);

        /// <summary>
        /// Query this before calling CamL_SetExpoReadMode or CamL_GetExpoReadMode.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsSupportExpoReadMode(IntPtr h);

        /// <summary>
        /// The mode is a plain int with no validation on the managed side.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetExpoReadMode(IntPtr h, int mode);

        [DllImport(dll)]
        public static extern int CamL_GetExpoReadMode(IntPtr h);


        /// <summary>
        /// The time is written as given. CamL_GetExpoTimeRange reports the limits to check it
        /// against.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetExpoTime(IntPtr h, int time);

        [DllImport(dll)]
        public static extern int CamL_GetExpoTime(IntPtr h);

        /// <summary>
        /// RalsavelCameraCmdExtern.Reset writes the min value reported here back through
        /// CamL_SetExpoTime.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetExpoTimeRange(IntPtr h, out int min, out int max, out int def);


        /// <summary>
        /// Separate from CamL_SetCG. This gain has its own range call, CamL_GetExpoGainRange.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetExpoGain(IntPtr h, int Gain);

        [DllImport(dll)]
        public static extern int CamL_GetExpoGain(IntPtr h);

        /// <summary>
        /// Same min, max and default out-parameter pattern as the other range calls.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetExpoGainRange(IntPtr h, out int min, out int max, out int def);

        /********************************************************************
            // 幀率控制
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_SetFrameRate(IntPtr h, int frameRate);

        /// <summary>
        /// Returns the value as an int, matching the int passed to CamL_SetFrameRate.
        /// </summary>
        [DllImport(dll)]
        public static extern int CamL_GetFrameRate(IntPtr h);

        /// <summary>
        /// Upper bound to compare against before calling CamL_SetFrameRate.
        /// </summary>
        [DllImport(dll)]
        public static extern int CamL_GetMaxFrameRate(IntPtr h);

        /// <summary>
        /// Both dimensions come back through out parameters in a single call.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetSize(IntPtr h, out int pWidth, out int pHeight);

        /********************************************************************
            // ROI控制
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_SetRoi(IntPtr h, int xOffset, int yOffset, int width, int height);

        /// <summary>
        /// Returns all four values in one call, in the same order CamL_SetRoi takes them.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetRoi(IntPtr h, out int xOffset, out int yOffset, out int width, out int height);

        /// <summary>
        /// Query this before using CamL_SetRoiN or CamL_GetRoiN.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsSupportRoiN(IntPtr h);

        /// <summary>
        /// The four uint arrays are passed as bare pointers. Their lengths must cover what the DLL
        /// reads for the given hNum and vNum counts.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetRoiN(IntPtr h, uint[] xOffset, uint[] yOffset, uint[] xWidth, uint[] yHeight, uint hNum, uint vNum);

        /// <summary>
        /// The caller allocates the four arrays before the call, and the DLL fills them. The counts
        /// come back through hNum and vNum, so the arrays must be big enough before those counts
        /// are known.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetRoiN(IntPtr h, uint[] xOffset, uint[] yOffset, uint[] xWidth, uint[] yHeight, out uint hNum, out uint vNum);

        /********************************************************************
            // 降噪與銳化
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_EnableDenoise(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Same one-byte bool return as the other Is... queries.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsDenoiseEnabled(IntPtr h);


        /// <summary>
        /// The strength is an int. CamL_GetDenoiseRange gives its limits.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetDenoise(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetDenoise(IntPtr h);

        /// <summary>
        /// Min, max and default come back through out parameters.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetDenoiseRange(IntPtr h, out int min, out int max, out int def);


        /// <summary>
        /// The value is an int. CamL_GetSharpenRange gives its limits.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetSharpen(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetSharpen(IntPtr h);

        /// <summary>
        /// The same range pattern as above, with parameters named pMin, pMax and pDef.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_GetSharpenRange(IntPtr h, out int pMin, out int pMax, out int pDef);

        /********************************************************************
            // 溫度控制
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_SetTargetTemperature(IntPtr h, float temp);

        /// <summary>
        /// A float comes back directly as the return value, with no out parameter.
        /// </summary>
        [DllImport(dll)]
        public static extern float CamL_GetTargetTemperature(IntPtr h);

        /// <summary>
        /// Separate from the target temperature set by CamL_SetTargetTemperature.
        /// </summary>
        [DllImport(dll)]
        public static extern float CamL_GetCurrentTemperature(IntPtr h);

        /********************************************************************
            // 外部信号IO控制
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_EnableTrigger(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Reports the state set by CamL_EnableTrigger.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsTriggerEnabled(IntPtr h);


        /// <summary>
        /// The source is a plain int selector.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetTriggerSource(IntPtr h, int source);

        [DllImport(dll)]
        public static extern int CamL_GetTriggerSource(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetInputActivation(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetInputActivation(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetBurstCounter(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetBurstCounter(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetCounterSource(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetCounterSource(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetCounterValue(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetCounterValue(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetPwmSource(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetPwmSource(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetIoDir(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetIoDir(IntPtr h);


        /// <summary>
        /// This call and the others that take ioLineNum act on one IO line at a time. The calls
        /// without it act on a single device-wide value.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetTriggerDelay(IntPtr h, int ioLineNum, int val);

        [DllImport(dll)]
        public static extern int CamL_GetTriggerDelay(IntPtr h, int ioLineNum);

        /// <summary>
        /// Set per IO line through ioLineNum.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetOutputMode(IntPtr h, int ioLineNum, int val);

        [DllImport(dll)]
        public static extern int CamL_GetOutputMode(IntPtr h, int ioLineNum);


        [DllImport(dll)]
        public static extern void CamL_SetStrobDuration(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetStrobDuration(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetStrobPreDelay(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetStrobPreDelay(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetStrobDelay(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetStrobDelay(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetUserValue(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetUserValue(IntPtr h);

        [DllImport(dll)]
        public static extern void CamL_ResetCounter(IntPtr h);

        /// <summary>
        /// Set per IO line, like the trigger delay.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetDebouncerTime(IntPtr h, int ioLineNum, int val);

        [DllImport(dll)]
        public static extern int CamL_GetDebouncerTime(IntPtr h, int ioLineNum);

        /// <summary>
        /// The bool is sent as one byte.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_EnableOutputInverter(IntPtr h, int ioLineNum, [MarshalAs(UnmanagedType.I1)] bool inv);

        /// <summary>
        /// Reads back the per-line state set by CamL_EnableOutputInverter.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsOutputInverter(IntPtr h, int ioLineNum);

        [DllImport(dll)]
        public static extern void CamL_SetOutputCounterValue(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetOutputCounterValue(IntPtr h);


        [DllImport(dll)]
        public static extern void CamL_SetOutputPause(IntPtr h, int val);

        [DllImport(dll)]
        public static extern int CamL_GetOutputPause(IntPtr h);


        /// <summary>
        /// Takes only the handle and returns nothing.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_Trigger(IntPtr h);

        /********************************************************************
            // 時間戳計數器
        ********************************************************************/
        [DllImport(dll)]
        public static extern void CamL_ClearFrameCounter(IntPtr h);

        /// <summary>
        /// Clears one counter. CamL_ClearAllCounter clears them together in a single call.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_ClearTriggerCounter(IntPtr h);

        [DllImport(dll)]
        public static extern void CamL_ClearTimeStampCounter(IntPtr h);

        /// <summary>
        /// One call in place of the three separate Clear... calls above.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_ClearAllCounter(IntPtr h);

        /// <summary>
        /// Toggles counting. The related query is CamL_IsCounteEnabled.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_EnableCounte(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsCounteEnabled(IntPtr h);


        /// <summary>
        /// Vertical and horizontal flip are set by separate calls.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetVFlip(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool bVFlip);

        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsVFlip(IntPtr h);


        /// <summary>
        /// The horizontal counterpart of CamL_SetVFlip.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetHFlip(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool bHFlip);

        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsHFlip(IntPtr h);

        /********************************************************************
            // DFC：cmos壞點
        ********************************************************************/
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsDfcEnabled(IntPtr h);

        /// <summary>
        /// The bool is marshaled as one byte, like every other bool parameter here.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_EnableDfc(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool bEnable);

        /********************************************************************
            // DPC：像素智能處理
        ********************************************************************/
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CamL_IsDpcEnabled(IntPtr h);
        
        /// <summary>
        /// Paired with CamL_IsDpcEnabled, the query above.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_EnableDpc(IntPtr h, [MarshalAs(UnmanagedType.I1)] bool bEnable);

        /********************************************************************
            // 設置Cds
        ********************************************************************/
        [DllImport(dll)]
        public static extern int CamL_GetCdsMode(IntPtr h);

        /// <summary>
        /// Takes an int mode, symmetric with CamL_GetCdsMode.
        /// </summary>
        [DllImport(dll)]
        public static extern void CamL_SetCdsMode(IntPtr h, int mode);
    }
}
