// Stand-in of the frame grabber SDK (namespace DALSA.SaperaLT.SapClassBasic) with only the members the
// CameraLink driver (RalsavelCameraLinkExtern) calls. One server "Grabber_1" with one acquisition
// resource "CameraLink Full Mono #1". The acquisition reads its buffer size and bit depth from the .ccf file
// (an INI file, section [Acquisition]); the buffer holds 2 bytes per pixel. While grabbing, the transfer
// fills the buffer with a frame of the camera as it is set (its registers read through CameraLinkCmd.dll,
// stubs/native/CameraLinkCmd.c): the ROI's rows and samples from the top left of the buffer, a spectrum
// along the sensor rows times a pattern moving along the samples, the level following exposure and gain;
// one frame per period of the camera's frame rate. It raises XferNotify at end of frame and measures its
// live rate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DALSA.SaperaLT.SapClassBasic
{
    /// <summary>The CameraLink camera's registers, through its serial command library (one camera on any port).</summary>
    internal static class CameraLinkCmd
    {
        [DllImport("CameraLinkCmd.dll")] private static extern IntPtr CamL_Init(int portNum, int baudRate);
        [DllImport("CameraLinkCmd.dll")] internal static extern void CamL_GetRoi(IntPtr h, out int x, out int y, out int width, out int height);
        [DllImport("CameraLinkCmd.dll")] internal static extern int CamL_GetExpoTime(IntPtr h);
        [DllImport("CameraLinkCmd.dll")] internal static extern int CamL_GetCG(IntPtr h);
        [DllImport("CameraLinkCmd.dll")] internal static extern int CamL_GetFrameRate(IntPtr h);

        internal static readonly IntPtr Camera = CamL_Init(0, 115200);
    }

    public static class SapManager
    {
        public enum ResourceType { Acq, AcqDevice }

        private const string Server = "Grabber_1";
        private static readonly string[] acqResources = { "CameraLink Full Mono #1" };
        internal static readonly HashSet<int> InUse = new HashSet<int>();

        public static int GetServerCount() => 1;
        public static string GetServerName(int index) => index == 0 ? Server : null;
        public static int GetResourceCount(int serverIndex, ResourceType type) => GetResourceCount(GetServerName(serverIndex), type);
        public static int GetResourceCount(string serverName, ResourceType type) => serverName == Server && type == ResourceType.Acq ? acqResources.Length : 0;

        public static string GetResourceName(string serverName, ResourceType type, int index)
        {
            return index >= 0 && index < GetResourceCount(serverName, type) ? acqResources[index] : null;
        }

        public static bool IsResourceAvailable(string serverName, ResourceType type, int index)
        {
            lock (InUse) return GetResourceName(serverName, type, index) != null && !InUse.Contains(index);
        }

        public static string GetSerialNumber(SapLocation loc)
        {
            return GetResourceName(loc.ServerName, ResourceType.Acq, loc.ResourceIndex) != null ? $"SG{loc.ResourceIndex + 1:D6}" : null;
        }
    }

    public class SapLocation
    {
        public SapLocation(string serverName, int resourceIndex)
        {
            ServerName = serverName;
            ResourceIndex = resourceIndex;
        }
        public string ServerName { get; }
        public int ResourceIndex { get; }
    }

    public class SapAcquisition
    {
        private readonly SapLocation location;
        private readonly string configFile;

        public SapAcquisition(SapLocation loc, string configFile)
        {
            location = loc;
            this.configFile = configFile;
        }

        public bool Initialized { get; private set; }
        internal int Width { get; private set; }
        internal int Height { get; private set; }
        internal int PixelDepth { get; private set; }

        /// <summary>Reads the configuration file; fails when it is missing or the resource is taken.</summary>
        public bool Create()
        {
            if (!File.Exists(configFile) || !SapManager.IsResourceAvailable(location.ServerName, SapManager.ResourceType.Acq, location.ResourceIndex))
            {
                return false;
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(configFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith(";"))
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            int Read(string key, int def) => values.TryGetValue(key, out string v) && int.TryParse(v, out int n) && n > 0 ? n : def;
            Width = Read("Width", 640);
            Height = Read("Height", 512);
            PixelDepth = Read("PixelDepth", 12);
            lock (SapManager.InUse) SapManager.InUse.Add(location.ResourceIndex);
            return Initialized = true;
        }

        public bool Destroy()
        {
            if (Initialized)
            {
                lock (SapManager.InUse) SapManager.InUse.Remove(location.ResourceIndex);
            }
            Initialized = false;
            return true;
        }
    }

    public class SapBuffer
    {
        public enum MemoryType { ScatterGather, ScatterGatherPhysical }

        private readonly SapAcquisition acquisition;
        private ushort[] data;

        public SapBuffer(int count, SapAcquisition acquisition, MemoryType type)
        {
            this.acquisition = acquisition;
        }

        public static bool IsBufferTypeSupported(SapLocation loc, MemoryType type) => type == MemoryType.ScatterGather;

        public bool Initialized => data != null;
        public int BytesPerPixel => 2;
        public int Width => acquisition.Width;
        public int Height => acquisition.Height;

        public bool Create()
        {
            if (!acquisition.Initialized) return false;
            data = new ushort[Width * Height];
            return true;
        }

        public bool Clear()
        {
            if (data != null) Array.Clear(data, 0, data.Length);
            return data != null;
        }

        public bool Destroy()
        {
            data = null;
            return true;
        }

        /// <summary>Copies the rectangle, row by row, to dest (2 bytes per pixel).</summary>
        public bool ReadRect(int x, int y, int width, int height, IntPtr dest)
        {
            if (data == null || x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
            {
                throw new ArgumentOutOfRangeException(nameof(width), "rectangle outside the buffer");
            }
            byte[] row = new byte[width * 2];
            for (int r = 0; r < height; r++)
            {
                Buffer.BlockCopy(data, ((y + r) * Width + x) * 2, row, 0, row.Length);
                Marshal.Copy(row, 0, dest + r * row.Length, row.Length);
            }
            return true;
        }

        /// <summary>
        /// One frame of the camera's ROI, placed from the top left of the buffer: a spectrum along the sensor rows
        /// times a pattern moving along the samples, at 0.8 of full scale at 1000 µs and the lowest gain (raw CG 2),
        /// proportional to exposure, doubling with each gain step, saturating at full scale.
        /// </summary>
        internal void Fill(long frame)
        {
            CameraLinkCmd.CamL_GetRoi(CameraLinkCmd.Camera, out int x0, out int y0, out int width, out int height);
            int max = (1 << acquisition.PixelDepth) - 1;
            double level = max * 0.8 * CameraLinkCmd.CamL_GetExpoTime(CameraLinkCmd.Camera) / 1000.0 * (1 << (2 - CameraLinkCmd.CamL_GetCG(CameraLinkCmd.Camera)));
            double[] cols = new double[width];
            for (int c = 0; c < width; c++)
            {
                cols[c] = level * (0.75 + 0.25 * Math.Sin((x0 + c + frame * 8) * 2 * Math.PI / Width));
            }
            for (int r = 0; r < height; r++)
            {
                double spectrum = 0.15 + 0.85 * Math.Exp(-Math.Pow((y0 + r - Height * 0.45) / (Height * 0.2), 2));
                for (int c = 0; c < width; c++)
                {
                    data[r * Width + c] = (ushort)Math.Min(max, spectrum * cols[c]);
                }
            }
        }
    }

    public class SapXferPair
    {
        public enum XferEventType { None, StartOfFrame, EndOfFrame }
        public XferEventType EventType { get; set; }
    }

    public class SapXferNotifyEventArgs : EventArgs
    {
        public SapXferPair.XferEventType EventType { get; internal set; }
        public bool Trash { get; internal set; }
        public object Context { get; internal set; }
    }

    public delegate void SapXferNotifyHandler(object sender, SapXferNotifyEventArgs e);

    public class SapXferFrameRateInfo
    {
        public float LiveFrameRate { get; internal set; }
    }

    public abstract class SapTransfer
    {
        private readonly SapAcquisition acquisition;
        private readonly SapBuffer buffer;
        private Thread thread;
        private volatile bool grabbing;

        protected SapTransfer(SapAcquisition acquisition, SapBuffer buffer)
        {
            this.acquisition = acquisition;
            this.buffer = buffer;
        }

        public SapXferPair[] Pairs { get; } = { new SapXferPair() };
        public event SapXferNotifyHandler XferNotify;
        public object XferNotifyContext { get; set; }
        public SapXferFrameRateInfo FrameRateStatistics { get; } = new SapXferFrameRateInfo();
        public bool Initialized { get; private set; }
        public bool Grabbing => grabbing;

        public bool Create() => Initialized = acquisition.Initialized && buffer.Initialized;

        public bool Destroy()
        {
            Freeze();
            Initialized = false;
            return true;
        }

        /// <summary>Starts continuous transfer: one frame per period of the camera's frame rate into the buffer.</summary>
        public bool Grab()
        {
            if (!Initialized || grabbing) return false;
            grabbing = true;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
            return true;
        }

        public bool Freeze()
        {
            grabbing = false;
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            thread = null;
            FrameRateStatistics.LiveFrameRate = 0;
            return true;
        }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0, due = 0;
            for (long frame = 0; grabbing; frame++)
            {
                // a frame rate set while grabbing applies from the next frame; more than a period late restarts the count
                double period = 1000.0 / CameraLinkCmd.CamL_GetFrameRate(CameraLinkCmd.Camera);
                due = (clock.Elapsed.TotalMilliseconds - due > period ? clock.Elapsed.TotalMilliseconds : due) + period;
                while (grabbing && clock.Elapsed.TotalMilliseconds < due)
                {
                    Thread.Sleep(Math.Max(1, (int)(due - clock.Elapsed.TotalMilliseconds)));
                }
                if (!grabbing) break;
                buffer.Fill(frame);
                double now = clock.Elapsed.TotalMilliseconds, rate = 1000.0 / Math.Max(0.001, now - last);
                last = now;
                FrameRateStatistics.LiveFrameRate = frame == 0 ? (float)rate : (float)(FrameRateStatistics.LiveFrameRate * 0.8 + rate * 0.2);
                if (Pairs[0].EventType == SapXferPair.XferEventType.EndOfFrame)
                {
                    XferNotify?.Invoke(this, new SapXferNotifyEventArgs { EventType = SapXferPair.XferEventType.EndOfFrame, Context = XferNotifyContext });
                }
            }
        }
    }

    public class SapAcqToBuf : SapTransfer
    {
        public SapAcqToBuf(SapAcquisition acquisition, SapBuffer buffer) : base(acquisition, buffer) { }
    }
}
