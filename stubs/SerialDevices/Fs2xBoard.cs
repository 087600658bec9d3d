// Stand-in for the FS2X controller board, the protocol of FS2XCameras' Singlechips.Cmds:
// frames AA cmd n data[n] sum (sum = bytes 1..n+2 mod 256, data little-endian), replies with the
// same cmd and a fixed length per command. It holds one instrument: identity, the wavelength block
// of its VNIR sensor (serial number from FIGSPEC_SENSOR_SN, as the Zenlano SDK stand-in reports),
// calibration, connection type, motor mode, lens and laser state. It answers every read from that
// state; it acknowledges every send (AA cmd 01 00 sum) and applies it. After a measure it scans
// SpatialPixel lines at the sent frame rate, then sends measure-complete (AA 80 01 00 sum); a stop
// or reset ends a scan silently. Restart: acknowledged, then 1.5 s of silence. Click: write
// anything into the file named by FIGSPEC_BOARD_CLICK and it sends AA 81 00 sum.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace SerialDevices
{
    internal class Fs2xBoard
    {
        private readonly SerialPort port;
        private readonly object gate = new object();
        // in the form the camera driver shows the SDK's 32-bit number: upper-case hex without leading zeros
        private readonly string sensorSN = Convert.ToUInt32(Environment.GetEnvironmentVariable("FIGSPEC_SENSOR_SN") ?? "2024A001", 16).ToString("X").TrimStart('0');
        private readonly string clickFile = Environment.GetEnvironmentVariable("FIGSPEC_BOARD_CLICK");
        private byte connectionType = 1, motorMode = 0, aperture = 5;   // Computer, Ionly
        private short focus = 500;
        private float laserDistance = 1500, frameRate = 100, position;  // mm; fps; scan position (lines)
        private int lines = 100, scan;                                   // scan: id of the running scan, 0 = none
        private DateTime silentUntil;

        public Fs2xBoard(string pty)
        {
            port = new SerialPort(pty, 115200) { ReadTimeout = SerialPort.InfiniteTimeout };
        }

        public void Run()
        {
            port.Open();
            new Thread(WatchClick) { IsBackground = true }.Start();
            var frame = new List<byte>();
            var last = Stopwatch.StartNew();
            while (true)
            {
                byte b = (byte)port.ReadByte();
                if (last.ElapsedMilliseconds > 100) frame.Clear();   // a stale partial frame
                last.Restart();
                if (frame.Count == 0 && b != 0xAA) continue;
                frame.Add(b);
                if (frame.Count == 3 && frame[2] > 16) { frame.Clear(); continue; }
                if (frame.Count < 4 || frame.Count < frame[2] + 4) continue;
                byte[] f = frame.ToArray();
                frame.Clear();
                lock (gate)
                {
                    if (DateTime.Now < silentUntil || f[^1] != Sum(f)) continue;
                    byte[] reply = Handle(f[1], f.Skip(3).Take(f[2]).ToArray());
                    if (reply != null) Write(f[1], reply);
                }
            }
        }

        /// <summary>Answers a read with its data, applies a send and returns its status (00 done).</summary>
        private byte[] Handle(byte cmd, byte[] d)
        {
            switch (cmd)
            {
                case 0x01: return Identity();
                case 0x02: return WaveLength();
                case 0x03: return BitConverter.GetBytes(100).Concat(BitConverter.GetBytes(2f)).ToArray();   // 100 steps/s, 2 mm pitch
                case 0x04: return new[] { connectionType };
                case 0x05: return new[] { motorMode };
                case 0x06: return BitConverter.GetBytes(laserDistance);
                case 0x07: return new byte[] { 1 };
                case 0x10 when d.Length == 1 && d[0] <= 1: motorMode = d[0]; break;
                case 0x11 when d.Length == 1 && d[0] <= 1: connectionType = d[0]; break;
                case 0x12: scan = 0; silentUntil = DateTime.Now.AddSeconds(1.5); break;
                case 0x13: scan = 0; position = 0; break;
                case 0x14: scan = 0; break;
                case 0x15: Measure(); break;
                case 0x16 when d.Length == 9 && BitConverter.ToSingle(d, 0) > 0 && BitConverter.ToInt32(d, 4) > 0:
                    frameRate = BitConverter.ToSingle(d, 0);
                    lines = BitConverter.ToInt32(d, 4);
                    break;
                case 0x17: position = lines / 2f; break;
                case 0x18: position = 0; break;
                case 0x19 when d.Length == 2: focus = (short)Math.Min(1000, focus + BitConverter.ToInt16(d, 0)); break;
                case 0x1A when d.Length == 2: focus = (short)Math.Max(0, focus - BitConverter.ToInt16(d, 0)); break;
                case 0x1B: focus = 1000; break;
                case 0x1C: focus = 0; break;
                case 0x1D when d.Length == 1: aperture = (byte)Math.Min(10, aperture + d[0]); break;
                case 0x1E when d.Length == 1: aperture = (byte)Math.Max(0, aperture - d[0]); break;
                case 0x1F: aperture = 10; break;
                case 0x20: focus = (short)Math.Min(1000, laserDistance / 3); break;
                default: return cmd >= 0x10 && cmd <= 0x20 ? new byte[] { 0xEE } : null;
            }
            return new byte[] { 0x00 };
        }

        /// <summary>Scans lines / frameRate seconds, then reports measure-complete unless stopped.</summary>
        private void Measure()
        {
            int id = ++scan == 0 ? ++scan : scan;
            var duration = TimeSpan.FromSeconds(lines / frameRate);
            new Thread(() =>
            {
                Thread.Sleep(duration);
                lock (gate)
                {
                    if (scan != id) return;
                    scan = 0;
                    position = lines;
                    Write(0x80, new byte[] { 0x00 });
                }
            }) { IsBackground = true }.Start();
        }

        private void WatchClick()
        {
            while (clickFile != null)
            {
                Thread.Sleep(100);
                try
                {
                    if (!File.Exists(clickFile) || new FileInfo(clickFile).Length == 0) continue;
                    File.Delete(clickFile);
                    lock (gate) Write(0x81, new byte[0]);
                }
                catch (IOException) { }
            }
        }

        private byte[] Identity()
        {
            return new byte[] { 0x03 }.Concat(Text("FS2X", 16)).Concat(Text("FigSpec FS-2X", 16)).Concat(Text("FS2X20240001", 16))
                .Concat(Text("PCB20240001", 16)).Concat(Text("1.2.0", 8)).Concat(Text("2.0", 8)).ToArray();
        }

        /// <summary>VNIR sensor, λ = E + D·row (A·row⁴ + … + E) over 224 bands from sensor row 16, three calibration points.</summary>
        private byte[] WaveLength()
        {
            var b = new List<byte> { 1 };   // sensor type code: VNIR
            b.AddRange(Text(sensorSN, 16));
            foreach (float v in new[] { 5.86f, 0f, 0f, 0f, 2.7f, 400f }) b.AddRange(BitConverter.GetBytes(v));   // pixel size μm, A..E
            b.AddRange(BitConverter.GetBytes((ushort)224));
            b.Add(1);
            b.AddRange(BitConverter.GetBytes((ushort)16));
            b.AddRange(BitConverter.GetBytes((ushort)224));
            b.AddRange(new byte[] { 0, 0, 3 });
            float[] wavelengths = { 500, 700, 900 };
            b.AddRange(wavelengths.Concat(new float[13]).SelectMany(BitConverter.GetBytes));
            b.AddRange(wavelengths.Select(w => (w - 400) / 2.7f).Concat(new float[13]).SelectMany(BitConverter.GetBytes));
            return b.ToArray();
        }

        private static byte[] Text(string s, int length)
        {
            var bytes = new byte[length];
            Encoding.UTF8.GetBytes(s).Take(length).ToArray().CopyTo(bytes, 0);
            return bytes;
        }

        private void Write(byte cmd, byte[] data)
        {
            byte[] f = new byte[data.Length + 4];
            (f[0], f[1], f[2]) = ((byte)0xAA, cmd, (byte)data.Length);
            data.CopyTo(f, 3);
            f[^1] = Sum(f);
            port.Write(f, 0, f.Length);
        }

        private static byte Sum(byte[] f)
        {
            byte s = 0;
            for (int i = 1; i < f.Length - 1; i++) s += f[i];
            return s;
        }
    }
}
