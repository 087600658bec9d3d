/*
 * Picks one library example by the first command-line argument and returns its exit code. A
 * missing or unknown name prints the usage line and returns 2, which keeps it apart from an
 * example's failure code 1.
 */
using System;

namespace Examples
{
    /// <summary>One short example per library: dotnet run --project examples -- NAME</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "";
            switch (name)
            {
                case "preview":
                    return PreviewExample.Run();
                case "webapi":
                    return WebApiExample.Run();
                case "pantilt":
                    return PanTiltExample.Run();
                case "cameralink":
                    return CameraLinkExample.Run();
                default:
                    Console.Error.WriteLine("usage: dotnet run --project examples -- webapi|pantilt|preview|cameralink");
                    return 2;
            }
        }
    }
}
