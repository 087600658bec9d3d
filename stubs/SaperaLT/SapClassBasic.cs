// Stand-in of the frame grabber SDK (namespace DALSA.SaperaLT.SapClassBasic) with only the members the
// CameraLink driver (004, RalsavelCameraLinkExtern) calls. One server "Grabber_1" with one acquisition
// resource "CameraLink Full Mono #1". The acquisition reads its frame size, bit depth and frame rate from the
// .ccf file (an INI file, section [Acquisition]); the buffer holds 2 bytes per pixel; while grabbing, the
// transfer fills the buffer with a frame of the camera's light (a spectrum along the rows, a moving
// pattern along the samples) at the frame rate, raises XferNotify at end of frame and measures its live rate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DALSA.SaperaLT.SapClassBasic
{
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
        internal float FrameRate { get; private set; }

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
            FrameRate = Read("FrameRate", 50);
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

        /// <summary>One frame: a spectrum along the rows times a pattern moving along the samples.</summary>
        internal void Fill(long frame)
        {
            int max = (1 << acquisition.PixelDepth) - 1;
            double[] cols = new double[Width];
            for (int c = 0; c < Width; c++)
            {
                cols[c] = max * 0.8 * (0.75 + 0.25 * Math.Sin((c + frame * 8) * 2 * Math.PI / Width));
            }
            for (int r = 0; r < Height; r++)
            {
                double spectrum = 0.15 + 0.85 * Math.Exp(-Math.Pow((r - Height * 0.45) / (Height * 0.2), 2));
                for (int c = 0; c < Width; c++)
                {
                    data[r * Width + c] = (ushort)(spectrum * cols[c]);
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

        /// <summary>Starts continuous transfer: one frame every 1/FrameRate s into the buffer.</summary>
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
            double period = 1000.0 / acquisition.FrameRate;
            var clock = Stopwatch.StartNew();
            double last = 0;
            for (long frame = 0; grabbing; frame++)
            {
                double due = (frame + 1) * period;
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
