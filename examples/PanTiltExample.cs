using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PanTilt.Core;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;

namespace Examples
{
    /// <summary>pantilt: scan the serial ports for a head, connect, move, presets, position reset, close.</summary>
    internal static class PanTiltExample
    {
        private static readonly List<byte> received = new List<byte>();

        public static int Run()
        {
            PanTiltManager m = PanTiltManager.Instance;
            m.ConnectChange += (port, connected) => Console.WriteLine($"ConnectChange: {port} {connected}");
            m.Init(Log, null, null);
            List<int> heads = m.GetPanTiltList().Result;
            Console.WriteLine($"GetPanTiltList: {heads.Count} head(s)");
            if (heads.Count == 0) return 1;
            m.RefreshPanTilt(0);
            Console.WriteLine($"RefreshPanTilt(0): {m.CurrentPanTiltInfo.PortName}, address {m.CurrentPanTiltInfo.Add}");
            Console.WriteLine($"Connect: {m.Connect().Result}, IsConnected {m.IsConnected}, angle {ReadAngle(m)}");
            Console.WriteLine($"MoveInDirection(Right): {m.MoveInDirection(EnumDirection.Right).Result}");
            Thread.Sleep(1500);
            Console.WriteLine($"Stop: {m.Stop().Result}, angle {ReadAngle(m)}");
            Console.WriteLine($"Preset set 5: {m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetSetting, PositionNum = 5 }).Result}");
            m.AddPreset(5);
            m.MoveInDirection(EnumDirection.Right).Wait();
            Thread.Sleep(1000);
            m.Stop().Wait();
            Console.WriteLine($"moved on: angle {ReadAngle(m)}");
            Console.WriteLine($"Preset call 5: {m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetCalling, PositionNum = 5 }).Result}");
            Thread.Sleep(2000);
            Console.WriteLine($"after the call: angle {ReadAngle(m)}");
            Console.WriteLine($"PositionReset: {m.PositionReset().Result}, angle {ReadAngle(m)}");
            m.Close();
            Console.WriteLine($"Close: IsOpen {m.IsOpen}, IsConnected {m.IsConnected}");
            return 0;
        }

        /// <summary>The manager logs every frame it receives; the head's pan reply is FF addr 00 59 H L sum.</summary>
        private static void Log(string msg)
        {
            if (!msg.StartsWith("接收：")) return;
            lock (received) received.AddRange(msg.Substring(3).Split('-').Select(h => Convert.ToByte(h, 16)));
        }

        /// <summary>Queries the head (CommunicateWithDevice sends ReadHAngle) and decodes its last pan reply.</summary>
        private static string ReadAngle(PanTiltManager m)
        {
            lock (received) received.Clear();
            m.CommunicateWithDevice().Wait();
            lock (received)
            {
                for (int i = received.Count - 7; i >= 0; i--)
                {
                    if (received[i] == 0xFF && received[i + 2] == 0x00 && received[i + 3] == 0x59)
                        return AngleHelper.ConvertUnsignedBytesToAngle(received[i + 4], received[i + 5]) + "°";
                }
            }
            return "?";
        }
    }
}
