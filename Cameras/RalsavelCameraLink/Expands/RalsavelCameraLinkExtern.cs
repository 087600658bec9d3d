/*
 * Wraps a Sapera LT frame grabber. Static discovery lists servers and their resources. A
 * constructor builds an acquisition, a one-frame buffer and an acquisition-to-buffer transfer, and
 * Start and Stop run and freeze the grab. On each end-of-frame notification, the buffer region is
 * copied into a new byte array and passed to EndOfFrameHandler, while Copying and Stopping let
 * Stop wait for copies in progress. Frames are read as band rows of 16-bit samples, and DrawFrames
 * turns a series of frames into a false-colour bitmap with one column per frame.
 */
using DALSA.SaperaLT.SapClassBasic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cameras.RalsavelCameraLink.Expands
{
    public class RalsavelCameraLinkExtern : IDisposable
    {
        #region Members

        internal static bool IsFirstInit = true;

        private SapAcquisition Acquisition;
        private SapBuffer Buffer;
        private SapTransfer Transfer;

        public static int ComPort = 2;
        public static int ComBaudRate = 115200;

        /// <summary>
        /// Top-left offset of the rectangle ToBytes reads from the buffer; Width and Height give
        /// its size and are replaced by Start.
        /// </summary>
        public int X;
        public int Y;
        public int Width = 640;
        public int Height = 512;

        /// <summary>
        /// Receives each copied frame from the transfer callback; when it is null no copy is made.
        /// </summary>
        public Action<byte[]> EndOfFrameHandler;

        /// <summary>
        /// Number of ToBytes calls currently reading the buffer; Stop waits until it drops to zero
        /// before freezing the transfer.
        /// </summary>
        public int Copying;
        /// <summary>
        /// True only inside Stop, so the callback and GetLiveFrameRate skip work while the transfer
        /// is being frozen.
        /// </summary>
        public bool Stopping;

        #endregion

        #region Constructor

        /// <summary>
        /// A frame's rows are bands and its columns are samples, so Height counts bands and Width
        /// counts samples.
        /// </summary>
        public int Bands => Height;
        public int Samples => Width;

        /// <summary>
        /// False whenever no transfer exists.
        /// </summary>
        public bool Running => Transfer?.Grabbing ?? false;

        /// <summary>
        /// auto discern
        /// </summary>
        /// <returns></returns>
        public static List<AcqServer> GetServers()
        {
            int serverCount = SapManager.GetServerCount();
            List<AcqServer> servers = new List<AcqServer>();

            for (int i = 0; i < serverCount; i++)
            {
                // A server with Acq resources is always listed; a server with only AcqDevice
                // resources is listed unless its name contains CameraLink_, LP1 or LP2.
                bool showAcq = SapManager.GetResourceCount(i, SapManager.ResourceType.Acq) > 0;
                bool showAcqDevice = SapManager.GetResourceCount(i, SapManager.ResourceType.AcqDevice) > 0 &&
                                     SapManager.GetResourceCount(i, SapManager.ResourceType.Acq) == 0;                

                string svrName = SapManager.GetServerName(i);

                if (showAcq ||
                    (showAcqDevice && !svrName.Contains("CameraLink_") && !svrName.Contains("LP1") && !svrName.Contains("LP2")))
                {
                    AcqServer server = new AcqServer()
                    {
                        ServerName = svrName,
                        Resources = new List<AcqResource>(),
                    };

                    // The listed type matches the test that admitted the server, so a server with
                    // Acq resources lists only those.
                    SapManager.ResourceType resType = showAcq ? SapManager.ResourceType.Acq : SapManager.ResourceType.AcqDevice;

                    // show available resources
                    int resourceCount = SapManager.GetResourceCount(svrName, resType);

                    for (int j = 0; j < resourceCount; j++)
                    {
                        string resName = SapManager.GetResourceName(svrName, resType, j);
                        // Index is the position within this server and type, which GetLocation
                        // later pairs with ServerName.
                        AcqResource res = new AcqResource()
                        {
                            Index = j,
                            ResourceName = resName,
                            ServerName = svrName,
                            Type = resType,
                        };

                        server.Resources.Add(res);
                    }


                    servers.Add(server);
                }
            }

            return servers;
        }

        /// <summary>
        /// Builds the acquisition from a location and configuration file, one buffer matching its
        /// format, and a transfer that reports EndOfFrame events to this instance.
        /// </summary>
        public RalsavelCameraLinkExtern(SapLocation loc, string conf)
        {
            Acquisition = new SapAcquisition(loc, conf);
            // Scatter-gather memory is preferred; when the location does not support it, the
            // physical scatter-gather type is used.
            if (SapBuffer.IsBufferTypeSupported(loc, SapBuffer.MemoryType.ScatterGather))
            {
                Buffer = new SapBuffer(1, Acquisition, SapBuffer.MemoryType.ScatterGather);
            }
            else
            {
                Buffer = new SapBuffer(1, Acquisition, SapBuffer.MemoryType.ScatterGatherPhysical);
            }
            Transfer = new SapAcqToBuf(Acquisition, Buffer);

            Transfer.Pairs[0].EventType = SapXferPair.XferEventType.EndOfFrame;  // End of frame event
            Transfer.XferNotify += Transfer_XferNotify;
            Transfer.XferNotifyContext = this;

            // The transfer is created last because it links the acquisition to the buffer.
            Acquisition.Create();
            Buffer.Create();
            Buffer.Clear();
            Transfer.Create();
        }
        #endregion
        /// <summary>
        /// Same setup as the location constructor, with the location built from a discovered
        /// resource's server name and index.
        /// </summary>
        public RalsavelCameraLinkExtern(AcqResource res, string conf)
        {
            SapLocation loc = res.GetLocation();

            Acquisition = new SapAcquisition(loc, conf);
            if (SapBuffer.IsBufferTypeSupported(loc, SapBuffer.MemoryType.ScatterGather))
            {
                Buffer = new SapBuffer(1, Acquisition, SapBuffer.MemoryType.ScatterGather);
            }
            else
            {
                Buffer = new SapBuffer(1, Acquisition, SapBuffer.MemoryType.ScatterGatherPhysical);
            }
            Transfer = new SapAcqToBuf(Acquisition, Buffer);

            Transfer.Pairs[0].EventType = SapXferPair.XferEventType.EndOfFrame;  // End of frame event
            Transfer.XferNotify += Transfer_XferNotify;
            Transfer.XferNotifyContext = this;

            Acquisition.Create();
            Buffer.Create();
            Buffer.Clear();
            Transfer.Create();
        }
        /// <summary>
        /// Width and Height are set before grabbing so ToBytes reads a rectangle of this size;
        /// returns false when there is no transfer or Grab fails.
        /// </summary>
        public bool Start(int width, int height)
        {
            Width = width;
            Height = height;

            return Transfer?.Grab() ?? false;
        }
        public bool Stop()
        {
            // Raising Stopping first stops the callback from starting new copies; the loop then
            // polls every 100 ms until current copies finish, and only then is the transfer
            // frozen.
            Stopping = true;
            while (Copying > 0)
            {
                Thread.Sleep(100);
            }

            Transfer?.Freeze();
            Stopping = false;
            return true;
        }

        public float GetLiveFrameRate()
        {
            // Reports 0 when not grabbing or while Stop is running.
            if (Running && !Stopping)
            {
                return Transfer.FrameRateStatistics.LiveFrameRate;
            }

            return 0;
        }

        private void Transfer_XferNotify(object sender, SapXferNotifyEventArgs e)
        {
            #region Frame notice
            // Exceptions from copying or from the handler are swallowed so they do not leave the
            // notification callback.
            try
            {
                // Frames are ignored while stopping, before the buffer is initialized or when not
                // grabbing, as are trash frames and other event types.
                if (Buffer != null && Buffer.Initialized && Running && !Stopping)
                {
                    if (!e.Trash)
                    {
                        if (e.EventType == SapXferPair.XferEventType.EndOfFrame)
                        {
                            // The null-conditional call skips evaluating its argument, so ToBytes
                            // runs only when a handler is attached.
                            EndOfFrameHandler?.Invoke(ToBytes());
                        }
                    }
                }
            }
            catch
            {
            }
            #endregion
        }

        public unsafe byte[] ToBytes()
        {
            // Size follows the current Width, Height and pixel depth: 640 by 512 at 2 bytes per
            // pixel gives 655,360 bytes.
            int bytes = Width * Height * Buffer.BytesPerPixel;
            byte[] nData = new byte[bytes];

            // The array is pinned so ReadRect can write straight into it through a raw pointer.
            fixed (byte* buffer = nData)
            {
                IntPtr pBuffer = (IntPtr)buffer;
                try
                {
                    // Copying is raised around the read so Stop waits for it; the finally block
                    // lowers it even if ReadRect throws.
                    ++Copying;

                    Buffer.ReadRect(X, Y, Width, Height, pBuffer);
                }
                finally
                {
                    --Copying;
                }
            }

            return nData;
        }


        /// <summary>
        /// The instance wrappers pass this camera's Samples and Bands to the static helpers.
        /// </summary>
        public Bitmap DrawFrames(byte[][] frames, int[] pBands, float[] thresholds)
        {
            return DrawFrames(frames, Samples, Bands, pBands, thresholds);
        }

        public ushort[] GetValues(byte[] frame, int y, int[] pBands)
        {
            return GetValues(frame, y, pBands, Bands, Samples);
        }

        public ushort[] GetSpec(byte[] frame, int y)
        {
            return GetSpec(frame, y, Bands, Samples);
        }


        /// <summary>
        /// Each frame becomes one bitmap column, so width is the frame count and height is samples;
        /// pBands picks the bands for red, green and blue, and thresholds sets each one's
        /// full-scale value.
        /// </summary>
        public static Bitmap DrawFrames(byte[][] frames, int samples, int bands, int[] pBands, float[] thresholds)
        {
            if (pBands.Length != 3)
            {
                throw new ArgumentException($"bands length must be 3 but got {pBands.Length}");
            }

            if (thresholds.Length != 3)
            {
                throw new ArgumentException($"thresholds length must be 3 but got {thresholds.Length}");
            }

            if (pBands.Length != thresholds.Length)
            {
                throw new ArgumentException($"thresholds length {thresholds} != bands length {pBands.Length}");
            }

            int wid = frames.Length;

            Bitmap bitmap = new Bitmap(wid, samples, PixelFormat.Format24bppRgb);

            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, wid, samples), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // Stride is the padded byte length of one bitmap row, so the staging array holds
            // samples rows of that length and is copied into the bitmap in one step.
            int bytes = data.Stride;

            byte[] nData = new byte[samples * Math.Abs(bytes)];

            // Frames run in parallel, and frame x writes only bytes x * 3 to x * 3 + 2 of each
            // row, so writes do not overlap.
            Parallel.ForEach(frames, (frame, state, x) =>
            {
                for (int y = 0; y < samples; y++)
                {
                    long pixel = y * bytes + x * 3;
                    ushort[] vals = GetValues(frame, y, pBands, bands, samples);

                    // Each value is scaled against its threshold and capped at 255: a value of
                    // 2000 with threshold 4000 gives 127.5, which the byte cast stores as 127.
                    byte r = (byte)Math.Min(vals[0] / thresholds[0] * 255, 255);
                    byte g = (byte)Math.Min(vals[1] / thresholds[1] * 255, 255);
                    byte b = (byte)Math.Min(vals[2] / thresholds[2] * 255, 255);

                    // Format24bppRgb keeps each pixel as blue, green, red.
                    nData[pixel] = b;
                    nData[pixel + 1] = g;
                    nData[pixel + 2] = r;
                }
            });

            Marshal.Copy(nData, 0, data.Scan0, nData.Length);

            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Reads 16-bit values laid out band row after band row; x is the sample index, so for band
        /// b the value sits at ushort index b * samples + x.
        /// </summary>
        private static unsafe ushort[] GetValues(byte[] frame, int x, int[] pBands, int bands, int samples)
        {
            ushort[] ans = new ushort[pBands.Length];
            fixed (byte* ptr = frame)
            {
                ushort* pVal = ((ushort*)ptr) + x;


                for (int z = 0; z < pBands.Length; z++)
                {
                    int b = pBands[z];
                    // Steps by b band rows of samples ushorts each.
                    ushort* pUsh = pVal + (b * samples);

                    ans[z] = *pUsh;
                }
            }

            return ans;
        }

        /// <summary>
        /// Returns the spectrum at sample x, with entry z taken from band row z.
        /// </summary>
        private static unsafe ushort[] GetSpec(byte[] frame, int x, int bands, int samples)
        {
            ushort[] ans = new ushort[bands];
            fixed (byte* ptr = frame)
            {
                ushort* pVal = ((ushort*)ptr) + x;

                for (int z = 0; z < bands; z++)
                {
                    ans[z] = *pVal;
                    // Moves to the same sample in the next band row; reads bands values in total.
                    pVal += samples;
                }
            }

            return ans;
        }

        public void ClearBuffer()
        {
            // Clearing is skipped when the buffer is missing or not created.
            if (Buffer != null && Buffer.Initialized)
            {
                Buffer.Clear();
            }
        }

        /// <summary>
        /// Stops a running grab first, then destroys transfer, buffer and acquisition in the
        /// reverse of creation order, each only when initialized.
        /// </summary>
        public void Destroy()
        {
            if (Running)
                Stop();

            if (Transfer != null && Transfer.Initialized)
                Transfer.Destroy();

            if (Buffer != null && Buffer.Initialized)
                Buffer.Destroy();

            if (Acquisition != null && Acquisition.Initialized)
                Acquisition.Destroy();
        }

        /// <summary>
        /// Disposal performs the same teardown as Destroy.
        /// </summary>
        public void Dispose()
        {
            Destroy();
        }
    }

    /// <summary>
    /// One server from GetServers, listing resources of the type that admitted it.
    /// </summary>
    public struct AcqServer
    {
        public string ServerName;
        public List<AcqResource> Resources;
    }

    /// <summary>
    /// Identifies a resource by server name, index and type; its location, availability and serial
    /// number are all looked up from these fields.
    /// </summary>
    public struct AcqResource
    {
        public int Index;
        public string ServerName;
        public string ResourceName;
        public SapManager.ResourceType Type;

        public SapLocation GetLocation()
        {
            return new SapLocation(ServerName, Index);
        }

        public bool IsAvailable()
        {
            return SapManager.IsResourceAvailable(ServerName, Type, Index);
        }

        public string GetSN()
        {
            return SapManager.GetSerialNumber(GetLocation());
        }
    }
}
