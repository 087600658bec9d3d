/*
 * Drives the PanTiltManager singleton against the pan-tilt head on the serial port. PanTiltSession
 * is the class fixture shared by all tests. It writes a settings file with one head, subscribes to
 * ConnectChange, calls Init with its Log callback, scans the ports, calls RefreshPanTilt(0), sets
 * speed 9 and connects. Each test first calls Ready, which reconnects if an earlier test closed
 * the port. Log is the only view of the wire: it timestamps sent frames and collects received
 * bytes, and Angle searches those bytes for the newest pan reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PanTilt.Core;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Logs;
using PanTilt.Utils;
using Xunit;

namespace FigSpec.Tests.PanTilt
{
    /// <summary>
    /// One session with the head of the harness (stubs/run.sh, /dev/ttyUSB0): a saved settings file,
    /// Init, a scan of the ports, RefreshPanTilt(0) and Connect, as the program does them.
    /// </summary>
    public class PanTiltSession : IDisposable
    {
        public PanTiltManager M => PanTiltManager.Instance;
        /// <summary>
        /// Read from FIGSPEC_HEAD_ADDRESS, or 1 if unset. byte.Parse throws on anything outside
        /// 0–255.
        /// </summary>
        public readonly byte Address = byte.Parse(Environment.GetEnvironmentVariable("FIGSPEC_HEAD_ADDRESS") ?? "1");
        public readonly List<int> Heads;
        public readonly List<byte> LoadedPresets;
        public readonly double LoadedHSpeed;
        /// <summary>
        /// Records every (port, connected) pair ConnectChange reports, in arrival order.
        /// </summary>
        public readonly ConcurrentQueue<(string, bool)> ConnectChanges = new ConcurrentQueue<(string, bool)>();
        /// <summary>
        /// Log fills this list and Angle reads it, each under lock(received).
        /// </summary>
        private readonly List<byte> received = new List<byte>();
        public readonly List<DateTime> Sent = new List<DateTime>();

        public PanTiltSession()
        {
            // Names port COM3, presets {9} and horizontal speed 12. After the scan, the saved port
            // is /dev/ttyUSB0 while presets and speed remain.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "PanTiltSettings.json"),
                "{\"PanTiltList\":[{\"Address\":" + Address + ",\"PortName\":\"COM3\",\"PresetCollection\":[9],\"H_Speed\":{\"Speed\":12.0},\"V_Speed\":{\"Speed\":6.0}}]}");
            // Subscribing before Init and Connect catches the first connect event.
            M.ConnectChange += (port, connected) => ConnectChanges.Enqueue((port, connected));
            M.Init(Log, null, null);
            // Blocks until the port scan finishes, and keeps the result for the list test.
            Heads = M.GetPanTiltList().Result;
            M.RefreshPanTilt(0);
            // Copies what was loaded before SetSpeed(9) and later tests change it.
            LoadedPresets = M.CurrentPanTiltInfo.PresetPositionList.ToList();
            LoadedHSpeed = M.CurrentPanTiltInfo.HSpeedInfo.Speed;
            M.SetSpeed(9);
            M.Connect().Wait();
        }

        /// <summary>
        /// The fixture is disposed once, after the last test of the class.
        /// </summary>
        public void Dispose() => M.Close();

        public void Ready()
        {
            // Some tests close the port and test order is not fixed, so each test reconnects when
            // needed.
            if (!M.IsConnected) M.Connect().Wait();
        }

        /// <summary>The manager logs what it sends and receives; the head's pan reply is FF addr 00 59 H L sum.</summary>
        private void Log(string msg)
        {
            // Each message with the first prefix adds a UTC time, which the pacing test uses.
            if (msg.StartsWith("发送：")) lock (Sent) Sent.Add(DateTime.UtcNow);
            if (!msg.StartsWith("接收：")) return;
            // After the three-character prefix, the message is dash-separated hex such as
            // "FF-01-00-59", parsed into bytes.
            lock (received) received.AddRange(msg.Substring(3).Split('-').Select(h => Convert.ToByte(h, 16)));
        }

        /// <summary>Pan angle: CommunicateWithDevice queries the head with ReadHAngle.</summary>
        public double Angle()
        {
            // Clearing first means only bytes from this query can match.
            lock (received) received.Clear();
            Assert.True(M.CommunicateWithDevice().Result.Item1);
            lock (received)
            {
                // Scans backwards from the last position where seven bytes fit, so the newest
                // reply wins. A match needs 0xFF at i and 0x59 at i+3, and bytes i+4 and i+5 are
                // decoded as the angle.
                for (int i = received.Count - 7; i >= 0; i--)
                    if (received[i] == 0xFF && received[i + 3] == 0x59) return AngleHelper.ConvertUnsignedBytesToAngle(received[i + 4], received[i + 5]);
            }
            // Thrown when no received bytes match the reply pattern.
            throw new InvalidOperationException("no pan reply");
        }
    }

    /// <summary>Every test class on the harness's serial ports joins the collection "SerialPorts".</summary>
    [Collection("SerialPorts")]
    public class PanTiltHeadTests : IClassFixture<PanTiltSession>
    {
        private readonly PanTiltSession s;
        private PanTiltManager M => s.M;
        /// <summary>
        /// xUnit builds a new instance per test, so Ready runs before every test.
        /// </summary>
        public PanTiltHeadTests(PanTiltSession session) { s = session; s.Ready(); }

        /// <summary>
        /// Builds a preset command of the given type for preset number n.
        /// </summary>
        private static PresetOperation Op(EnumPresetOperationType type, byte n) => new PresetOperation { PresetOperationType = type, PositionNum = n };

        [Fact]
        public void Init_LoadsSavedHeadAndSavesChanges()
        {
            // Preset 9 and speed 12 come from the file written by the session.
            Assert.Equal(new byte[] { 9 }, s.LoadedPresets);
            Assert.Equal(12, s.LoadedHSpeed);
            // AddPreset saves the config, so reading it back shows both presets and the scanned
            // port.
            M.AddPreset(11);
            Assert.True(ConfigManager.LoadConfig(out AppConfigInfo saved));
            PanTiltBaseInfo head = Assert.Single(saved.PanTiltBaseInfos);
            Assert.Equal("/dev/ttyUSB0", head.PortName);
            Assert.Contains((byte)9, head.PresetPositionList);
            Assert.Contains((byte)11, head.PresetPositionList);
        }

        [Fact]
        public void GetPanTiltList_FindsTheHeadAtItsAddress()
        {
            // The scan returned one entry, 1.
            Assert.Equal(new List<int> { 1 }, s.Heads);
            Assert.Equal(s.Address, M.GetPanTilt(0).Add);
            Assert.Equal("/dev/ttyUSB0", M.GetPanTilt(0).PortName);
            // Only index 0 exists, so index 1 gives null.
            Assert.Null(M.GetPanTilt(1));
        }

        [Fact]
        public async Task Connect_RaisesConnectChangeAndStatus()
        {
            Assert.True(M.IsConnected);
            Assert.Equal("/dev/ttyUSB0", M.ConnectName);
            Assert.Contains(("/dev/ttyUSB0", true), s.ConnectChanges);
            var status = new ConcurrentQueue<bool>();
            EventHandler<bool> h = (o, open) => status.Enqueue(open);
            M.StatusChanged += h;
            // Listens for 1.5 s for a StatusChanged event while connected.
            await Task.Delay(1500);
            M.StatusChanged -= h;
            Assert.Contains(true, status);
            Assert.False(await M.Connect());   // already connected

            // a head selected at an address that does not answer on the port
            M.AppConfig.PanTiltBaseInfos.Add(new PanTiltBaseInfo { Add = (byte)(s.Address + 4), PortName = "/dev/ttyUSB0" });
            // Selects the added head at address + 4 (5 with the default address 1), then closes so
            // Connect has to reach it.
            M.RefreshPanTilt(1);
            M.Close();
            try
            {
                Assert.False(await M.Connect());
                Assert.False(M.IsConnected);
            }
            finally
            {
                // Removing the extra head and selecting head 0 restores the session's head. The
                // next Ready reconnects to it.
                M.AppConfig.PanTiltBaseInfos.RemoveAt(1);
                M.RefreshPanTilt(0);
            }
        }

        [Fact]
        public async Task MoveInDirection_ThenStop_AngleChangesThenHolds()
        {
            double a0 = s.Angle();
            Assert.True(await M.MoveInDirection(EnumDirection.Right));
            await Task.Delay(300);
            Assert.True(await M.Stop());
            double a1 = s.Angle();
            Assert.NotEqual(a0, a1);
            // After another 300 ms the angle must be unchanged, so Stop held.
            await Task.Delay(300);
            Assert.Equal(a1, s.Angle());
        }

        [Fact]
        public async Task Commands_FromSeveralCallers_TakeTurns()
        {
            lock (s.Sent) s.Sent.Clear();
            var stops = new List<Task<bool>>();
            // Twelve Stop calls start 100 ms apart, faster than the 400 ms pause between frames,
            // so they queue and some time out.
            for (int i = 0; i < 12; i++)
            {
                stops.Add(M.Stop());
                await Task.Delay(100);
            }
            await Task.WhenAll(stops);
            Assert.Contains(false, stops.Select(t => t.Result));   // some callers timed out waiting
            List<DateTime> sent;
            lock (s.Sent) sent = s.Sent.ToList();
            // a caller that timed out must not open the gate another holds: frames keep the 400 ms pause
            for (int i = 1; i < sent.Count; i++)
                Assert.True((sent[i] - sent[i - 1]).TotalMilliseconds >= 390, $"frames {i - 1} and {i} only {(sent[i] - sent[i - 1]).TotalMilliseconds} ms apart");
        }

        [Fact]
        public async Task Preset_SetCallRemove_WithPresetSpeed()
        {
            double a0 = s.Angle();
            // Stores the current position as preset 20, then records the number in the config.
            Assert.True(await M.Preset(Op(EnumPresetOperationType.PresetSetting, 20)));
            M.AddPreset(20);
            Assert.Contains((byte)20, M.CurrentPanTiltInfo.PresetPositionList);
            // Calling the preset after the move must bring the head back to a0 within the
            // one-second wait.
            Assert.True(await M.SetPresetSpeed(20, 16.2));
            await M.MoveInDirection(EnumDirection.Left);
            await Task.Delay(300);
            await M.Stop();
            Assert.NotEqual(a0, s.Angle());
            Assert.True(await M.Preset(Op(EnumPresetOperationType.PresetCalling, 20)));
            await Task.Delay(1000);
            Assert.Equal(a0, s.Angle());
            Assert.True(await M.Preset(Op(EnumPresetOperationType.PresetRemove, 20)));
            // A removed preset can no longer be called.
            Assert.False(await M.Preset(Op(EnumPresetOperationType.PresetCalling, 20)));
        }

        [Fact]
        public async Task Reboot_HeadIsSilentForAMoment()
        {
            Assert.True(await M.Reboot());
            // The head does not answer during the reboot, so Stop fails. After a second it answers
            // again.
            Assert.False(await M.Stop());
            await Task.Delay(1000);
            Assert.True(await M.Stop());
        }

        [Fact]
        public async Task PositionReset_ReturnsWhenTheHeadReportsZero()
        {
            await M.MoveInDirection(EnumDirection.Right);
            await Task.Delay(300);
            await M.Stop();
            Assert.NotEqual(0, s.Angle());
            // PositionReset returns once the head reports 0°.
            Assert.True(await M.PositionReset());
            Assert.Equal(0, s.Angle());
            await M.MoveInDirection(EnumDirection.Right);  // the first reset's frames at 0° must not end the second
            await Task.Delay(1500);
            await M.Stop();
            Assert.True(await M.PositionReset());
            Assert.Equal(0, s.Angle());
        }

        [Fact]
        public async Task SetSpeed_ChangesTheMoveSpeedAndKeepsItsRules()
        {
            M.SetSpeed(30);                      // pan only range: tilt half, capped at 14
            Assert.Equal((30, 14), (M.CurrentPanTiltInfo.HSpeedInfo.Speed, M.CurrentPanTiltInfo.VSpeedInfo.Speed));
            double a0 = s.Angle();
            await M.MoveInDirection(EnumDirection.Right);
            await Task.Delay(300);
            await M.Stop();
            Assert.True((s.Angle() - a0 + 360) % 360 > 15);   // ~0.7 s at 30°/s (9°/s gives ~6°)
            M.SetSpeed(25);
            // 25 is still in the pan-only range, and half of it, 12.5, is under the cap of 14.
            Assert.Equal(12.5, M.CurrentPanTiltInfo.VSpeedInfo.Speed);
            M.SetSpeed(15);                      // both ranges
            Assert.Equal(7.5, M.CurrentPanTiltInfo.VSpeedInfo.Speed);
            // 37.6 and 0.11 throw. The failed calls leave the earlier speed of 15 in place.
            Assert.Throws<Exception>(() => M.SetSpeed(37.6));
            Assert.Throws<Exception>(() => M.SetSpeed(0.11));
            Assert.Equal(15, M.CurrentPanTiltInfo.HSpeedInfo.Speed);
            // Restores the session speed 9 for later tests.
            M.SetSpeed(9);
        }

        [Fact]
        public void Close_RaisesStatusAndConnectChange()
        {
            var status = new ConcurrentQueue<bool>();
            EventHandler<bool> h = (o, open) => status.Enqueue(open);
            M.StatusChanged += h;
            M.Close();
            M.StatusChanged -= h;
            Assert.False(M.IsOpen);
            Assert.False(M.IsConnected);
            Assert.Contains(false, status);
            // The last connect change is the close on the session's port.
            Assert.Equal(("/dev/ttyUSB0", false), s.ConnectChanges.Last());
        }
    }
}
