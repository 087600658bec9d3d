// Stand-in for the pan-tilt head: 7-byte Pelco-D frames FF addr cmd1 cmd2 data1 data2 sum
// (sum = bytes 1..5 mod 256), the layout of PanTilt's PanTilt.Cmds. It answers the pan query
// (00 51 -> 00 59 H L, hundredths of a degree), echoes every command it accepts and ignores the
// rest: direction move 00 bits(Up 08 Down 10 Left 04 Right 02) panSpeed tiltSpeed (0.6°/s a step;
// no bits = stop), presets 00 03/05/07 00 n (set/remove/call), preset speed 00 63 speed n,
// absolute angle speed 4B/4D H L (pan unsigned / tilt signed hundredths), angle return C5 00 00 on/off
// (then FF addr C5 02 H L sum every 200 ms), reboot 00 0F (1 s of silence).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace SerialDevices
{
    internal class PanTiltHead
    {
        private readonly SerialPort port;
        private readonly byte address;
        private readonly object gate = new object();
        private double pan, tilt, panSpeed, tiltSpeed;   // degrees, signed speeds in °/s
        private double? panTarget, tiltTarget;
        private bool angleReturn;
        private DateTime silentUntil;
        private readonly Dictionary<byte, (double pan, double tilt)> presets = new Dictionary<byte, (double, double)>();
        private readonly Dictionary<byte, double> presetSpeeds = new Dictionary<byte, double>();

        public PanTiltHead(string pty, byte address)
        {
            this.address = address;
            port = new SerialPort(pty, 9600) { ReadTimeout = SerialPort.InfiniteTimeout };
        }

        public void Run()
        {
            port.Open();
            new Thread(Tick) { IsBackground = true }.Start();
            var frame = new List<byte>();
            while (true)
            {
                byte b = (byte)port.ReadByte();
                if (frame.Count == 0 && b != 0xFF) continue;
                frame.Add(b);
                if (frame.Count < 7) continue;
                byte[] f = frame.ToArray();
                frame.Clear();
                if (f[6] != (byte)(f[1] + f[2] + f[3] + f[4] + f[5]))
                {
                    // not a frame (e.g. another device's protocol): resynchronise on the next FF
                    int next = Array.IndexOf(f, (byte)0xFF, 1);
                    if (next > 0) frame.AddRange(f[next..]);
                    continue;
                }
                lock (gate)
                {
                    if (DateTime.Now < silentUntil || f[1] != address) continue;
                    byte[] reply = Handle(f);
                    if (reply != null) port.Write(reply, 0, 7);
                }
            }
        }

        /// <summary>Applies one valid frame; returns the reply, or null to stay silent.</summary>
        private byte[] Handle(byte[] f)
        {
            byte cmd1 = f[2], cmd2 = f[3], d1 = f[4], d2 = f[5];
            if (cmd1 == 0 && cmd2 == 0x51) return Frame(0x00, 0x59, Hundredths(pan));
            if (cmd1 == 0 && (cmd2 & ~0x1E) == 0)
            {
                panTarget = tiltTarget = null;
                panSpeed = ((cmd2 & 0x02) != 0 ? 1 : (cmd2 & 0x04) != 0 ? -1 : 0) * d1 * 0.6;
                tiltSpeed = ((cmd2 & 0x08) != 0 ? 1 : (cmd2 & 0x10) != 0 ? -1 : 0) * d2 * 0.6;
            }
            else if (cmd1 == 0 && cmd2 == 0x03) presets[d2] = (pan, tilt);
            else if (cmd1 == 0 && cmd2 == 0x05) { if (!presets.Remove(d2)) return null; }
            else if (cmd1 == 0 && cmd2 == 0x07)
            {
                if (!presets.TryGetValue(d2, out var p)) return null;
                double speed = presetSpeeds.TryGetValue(d2, out double s) ? s : 9;
                (panTarget, tiltTarget, panSpeed, tiltSpeed) = (p.pan, p.tilt, speed, speed);
            }
            else if (cmd1 == 0 && cmd2 == 0x63 && d1 > 0) presetSpeeds[d2] = d1 * 0.6;
            else if (cmd1 == 0 && cmd2 == 0x0F)
            {
                (panTarget, tiltTarget, panSpeed, tiltSpeed, angleReturn) = (null, null, 0, 0, false);
                silentUntil = DateTime.Now.AddSeconds(1);
            }
            else if (cmd2 == 0x4B || cmd2 == 0x4D)
            {
                double angle = (cmd2 == 0x4B ? (d1 << 8 | d2) : (short)(d1 << 8 | d2)) / 100.0;
                if (cmd2 == 0x4B ? angle < 0 || angle > 360 : angle < -60 || angle > 60) return null;
                double speed = Math.Max(cmd1, (byte)1) * 0.6;
                if (cmd2 == 0x4B) (panTarget, panSpeed) = (angle % 360, speed);
                else (tiltTarget, tiltSpeed) = (angle, speed);
            }
            else if (cmd1 == 0xC5 && cmd2 == 0 && d1 == 0 && d2 <= 1) angleReturn = d2 == 1;
            else return null;
            return f;
        }

        /// <summary>Moves the head over time and sends the periodic angle frames.</summary>
        private void Tick()
        {
            var clock = Stopwatch.StartNew();
            double last = 0, lastReturn = 0;
            while (true)
            {
                Thread.Sleep(20);
                double now = clock.Elapsed.TotalSeconds, dt = now - last;
                last = now;
                lock (gate)
                {
                    pan = panTarget is double pt ? Approach(pan, pt, panSpeed * dt, true) : Wrap(pan + panSpeed * dt);
                    tilt = tiltTarget is double tt ? Approach(tilt, tt, tiltSpeed * dt, false) : Math.Clamp(tilt + tiltSpeed * dt, -60, 60);
                    if (angleReturn && now - lastReturn >= 0.2 && DateTime.Now >= silentUntil)
                    {
                        lastReturn = now;
                        port.Write(Frame(0xC5, 0x02, Hundredths(pan)), 0, 7);
                    }
                }
            }
        }

        /// <summary>One step toward the target (the shorter way round for the pan axis).</summary>
        private static double Approach(double from, double to, double step, bool wrap)
        {
            double diff = to - from;
            if (wrap && Math.Abs(diff) > 180) diff -= Math.Sign(diff) * 360;
            return Math.Abs(diff) <= step ? to : wrap ? Wrap(from + Math.Sign(diff) * step) : from + Math.Sign(diff) * step;
        }

        private static double Wrap(double angle) => ((angle % 360) + 360) % 360;

        private static int Hundredths(double angle) => (int)Math.Round(angle * 100) % 36000;

        private byte[] Frame(byte cmd1, byte cmd2, int value)
        {
            byte[] f = { 0xFF, address, cmd1, cmd2, (byte)(value >> 8), (byte)value, 0 };
            f[6] = (byte)(f[1] + f[2] + f[3] + f[4] + f[5]);
            return f;
        }
    }
}
