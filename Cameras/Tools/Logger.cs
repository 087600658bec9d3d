/*
 * Appends timestamped lines to Cameras.log beside the program, creating the file on first use. The
 * lock serializes writers within one process, and an IO failure throws to the caller.
 */
using System;
using System.IO;

namespace Cameras.Tools
{
    /// <summary>
    /// 日志：写入程序目录下的 Cameras.log
    /// </summary>
    public static class Logger
    {
        private static readonly object locker = new object();

        public static void WriteLog(string message)
        {
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Cameras.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
    }
}
