/*
 * Wraps the static native calls around one stored camera handle, so callers never pass the handle
 * themselves. InitCmd opens the handle on a thread-pool thread and waits about 500 ms for it.
 * Every other method passes the stored field, so they depend on a successful InitCmd first, and
 * UnInit clears the handle. Gain values are remapped by CastGain in both directions. Text values
 * are read into fixed-size byte buffers and converted with CmdHelper.Bytes2String.
 */
using PanTilt.Utils;
using System;
using System.Text;
using System.Threading;

namespace Cameras.RalsavelCameraLink.Expands
{
    internal class RalsavelCameraCmdExtern
    {
        /// <summary>
        /// Holds IntPtr.Zero while no device is open. It is set only by the worker in InitCmd and
        /// cleared by UnInit.
        /// </summary>
        private IntPtr camera;

        /// <summary>
        /// Returns true when camera is non-zero after the wait ends.
        /// </summary>
        public bool InitCmd(int port = 2, int baudRate = 115200)
        {
            // The loop below takes 10 off this every 10 ms, so 500 gives at most about 50 rounds,
            // roughly half a second.
            int timeout = 500;
            object gate = new object();
            // timeout is a captured local shared by both threads. The worker sets it to 0 to end
            // the wait early, and the loop counting it down tells the worker it came too late;
            // gate keeps the worker's check and store apart from the count-down.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // CamL_Init runs on the pool thread, so the caller's wait stays bounded even
                    // if this call blocks.
                    IntPtr handle = RalsavelCameraCmd.CamL_Init(port, baudRate);
                    lock (gate)
                    {
                        // The handle is kept only if it is above 1 and the wait has not run out.
                        // Suppose the DLL returns after the loop has already brought timeout to 0:
                        // the handle is then released below and camera stays zero.
                        if (handle.ToInt64() > 1L && timeout > 0)
                        {
                            camera = handle;
                            // Returning from inside try still runs finally, which ends the
                            // caller's wait at once.
                            return;
                        }
                    }
                    // Reached when the handle was rejected or came too late, so no handle is left
                    // open.
                    RalsavelCameraCmd.CamL_UnInit(handle);
                }
                catch
                {
                }
                finally
                {
                    // Runs on success, rejection or exception alike. The waiting loop therefore
                    // exits as soon as the worker finishes.
                    timeout = 0;
                }
            });
            while (timeout > 0)
            {
                // The count-down takes the same gate as the worker's check, so the two never
                // interleave.
                lock (gate) timeout -= 10;
                Thread.Sleep(10);
            }
            return camera != IntPtr.Zero;
        }

        /// <summary>
        /// Calling this twice is harmless, because the handle is zeroed after the first release.
        /// </summary>
        public void UnInit()
        {
            if (camera != IntPtr.Zero)
            {
                RalsavelCameraCmd.CamL_UnInit(camera);
                camera = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Turns auto exposure off and then writes the minimum exposure time reported by the DLL.
        /// Gain 0 is written straight to CamL_SetCG without CastGain, so GetGain afterwards returns
        /// CastGain(0) = 2.
        /// </summary>
        public void Reset()
        {
            RalsavelCameraCmd.CamL_SetRoi(camera, 0, 0, 0, 0);
            RalsavelCameraCmd.CamL_EnableDenoise(camera, enable: false);
            RalsavelCameraCmd.CamL_SetCG(camera, 0);
            RalsavelCameraCmd.CamL_SetFrameRate(camera, 700);
            RalsavelCameraCmd.CamL_EnableAutoExposure(camera, enable: false);
            RalsavelCameraCmd.CamL_GetExpoTimeRange(camera, out int min, out int max, out int def);
            RalsavelCameraCmd.CamL_SetExpoTime(camera, min);
        }

        /// <summary>
        /// Both buffers are 16 bytes and are converted even when the DLL returns false.
        /// </summary>
        public bool GetFpgaVersion(out string fpgaVer, out string fpgaDate)
        {
            byte[] fpgaVerBytes = new byte[16];
            byte[] fpgaDateBytes = new byte[16];
            bool result = RalsavelCameraCmd.CamL_GetFpgaVersion(camera, fpgaVerBytes, fpgaDateBytes);
            fpgaVer = CmdHelper.Bytes2String(fpgaVerBytes);
            fpgaDate = CmdHelper.Bytes2String(fpgaDateBytes);
            return result;
        }

        public string GetPN()
        {
            byte[] pnBytes = new byte[16];
            RalsavelCameraCmd.CamL_GetPN(camera, pnBytes);
            return CmdHelper.Bytes2String(pnBytes);
        }

        /// <summary>
        /// Uses a 64-byte buffer, compared with 16 for the PN.
        /// </summary>
        public string GetSN()
        {
            byte[] snBytes = new byte[64];
            RalsavelCameraCmd.CamL_GetSN(camera, snBytes);
            return CmdHelper.Bytes2String(snBytes);
        }

        public void SetAutoExposure(bool enable)
        {
            RalsavelCameraCmd.CamL_EnableAutoExposure(camera, enable);
        }

        public bool GetAutoExposureEnabled()
        {
            return RalsavelCameraCmd.CamL_IsAutoExposureEnabled(camera);
        }

        /// <summary>
        /// Worked example: SetGain(0) sends 2 to the DLL, and SetGain(1) sends 1.
        /// </summary>
        public void SetGain(int gain)
        {
            RalsavelCameraCmd.CamL_SetCG(camera, CastGain(gain));
        }

        /// <summary>
        /// Applies the same mapping on the way back, so a native 2 reads as 0.
        /// </summary>
        public int GetGain()
        {
            return CastGain(RalsavelCameraCmd.CamL_GetCG(camera));
        }

        /// <summary>
        /// Only def is remapped: a native default of 2 comes back as 0. The values nin and max are
        /// returned as the DLL gives them.
        /// </summary>
        public void GetGainRange(out int nin, out int max, out int def)
        {
            RalsavelCameraCmd.CamL_GetCGRange(camera, out nin, out max, out def);
            def = CastGain(def);
        }

        /// <summary>
        /// Swaps 0 and 2, keeps 1, and passes any other value unchanged. The mapping is its own
        /// inverse, so a set followed by a get returns the original value.
        /// </summary>
        private int CastGain(int gain)
        {
            switch (gain)
            {
                case 0:
                    return 2;
                case 1:
                    return 1;
                case 2:
                    return 0;
                default:
                    return gain;
            }
        }

        /// <summary>
        /// Passes time straight through. GetExpoTimeRange gives the limits to check it against.
        /// </summary>
        public void SetExpoTime(int time)
        {
            RalsavelCameraCmd.CamL_SetExpoTime(camera, time);
        }

        public int GetExpoTime()
        {
            return RalsavelCameraCmd.CamL_GetExpoTime(camera);
        }

        public void GetExpoTimeRange(out int min, out int max, out int def)
        {
            RalsavelCameraCmd.CamL_GetExpoTimeRange(camera, out min, out max, out def);
        }

        /// <summary>
        /// Check this before using SetExpoReadMode or GetExpoReadMode.
        /// </summary>
        public bool IsSupportExpoReadMode()
        {
            return RalsavelCameraCmd.CamL_IsSupportExpoReadMode(camera);
        }

        public void SetExpoReadMode(int mode)
        {
            RalsavelCameraCmd.CamL_SetExpoReadMode(camera, mode);
        }

        public int GetExpoReadMode()
        {
            return RalsavelCameraCmd.CamL_GetExpoReadMode(camera);
        }

        public void SetFrameRate(int frameRate)
        {
            RalsavelCameraCmd.CamL_SetFrameRate(camera, frameRate);
        }

        public int GetFrameRate()
        {
            return RalsavelCameraCmd.CamL_GetFrameRate(camera);
        }

        /// <summary>
        /// Upper bound to compare against before calling SetFrameRate.
        /// </summary>
        public int GetMaxFrameRate()
        {
            return RalsavelCameraCmd.CamL_GetMaxFrameRate(camera);
        }

        public void GetSize(out int width, out int height)
        {
            RalsavelCameraCmd.CamL_GetSize(camera, out width, out height);
        }

        public void GetROI(out int x, out int y, out int width, out int height)
        {
            RalsavelCameraCmd.CamL_GetRoi(camera, out x, out y, out width, out height);
        }

        /// <summary>
        /// Reset calls the native SetRoi with all zeros.
        /// </summary>
        public void SetROI(int x, int y, int width, int height)
        {
            RalsavelCameraCmd.CamL_SetRoi(camera, x, y, width, height);
        }

        /// <summary>
        /// Same on/off pattern as SetAutoExposure.
        /// </summary>
        public void EnableTrigger(bool enable)
        {
            RalsavelCameraCmd.CamL_EnableTrigger(camera, enable);
        }

        public bool IsTriggerEnabled()
        {
            return RalsavelCameraCmd.CamL_IsTriggerEnabled(camera);
        }

        public void SetTriggerSource(int source)
        {
            RalsavelCameraCmd.CamL_SetTriggerSource(camera, source);
        }

        public int GetTriggerSource()
        {
            return RalsavelCameraCmd.CamL_GetTriggerSource(camera);
        }

        public void SetInputActivation(int val)
        {
            RalsavelCameraCmd.CamL_SetInputActivation(camera, val);
        }

        public int GetInputActivation()
        {
            return RalsavelCameraCmd.CamL_GetInputActivation(camera);
        }

        /// <summary>
        /// Vertical and horizontal flip are read and written independently.
        /// </summary>
        public bool IsVFlip()
        {
            return RalsavelCameraCmd.CamL_IsVFlip(camera);
        }

        public void SetVFlip(bool bVFlip)
        {
            RalsavelCameraCmd.CamL_SetVFlip(camera, bVFlip);
        }

        public bool IsHFlip()
        {
            return RalsavelCameraCmd.CamL_IsHFlip(camera);
        }

        public void SetHFlip(bool bHFlip)
        {
            RalsavelCameraCmd.CamL_SetHFlip(camera, bHFlip);
        }
    }
}
