// Stand-in for the serial devices of the instrument, each on one end of a pseudo-terminal pair
// that stubs/run.sh creates: dotnet SerialDevices.dll MODE PTY [ARGS...]
//   head PTY ADDRESS   the pan-tilt head (Pelco-D frames, see PanTiltHead.cs)
//   board PTY          the FS2X controller board (see Fs2xBoard.cs)
using System;

namespace SerialDevices
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string mode = args.Length > 1 ? args[0] : "";
            switch (mode)
            {
                case "head":
                    new PanTiltHead(args[1], args.Length > 2 ? byte.Parse(args[2]) : (byte)1).Run();
                    return 0;
                case "board":
                    new Fs2xBoard(args[1]).Run();
                    return 0;
                default:
                    Console.Error.WriteLine($"SerialDevices: no device '{mode}' (usage: SerialDevices head PTY ADDRESS | board PTY)");
                    return 2;
            }
        }
    }
}
