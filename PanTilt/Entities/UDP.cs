/*
 * Holds UDP endpoint settings in static properties, so one assignment changes them for every
 * reader in the process.
 */
namespace PanTilt.Entities
{
    public class UDP
    {
        /// <summary>
        /// 含DNS解析功能
        /// </summary>
        public static string Address { get; set; } = "192.168.8.200";
        public static int Port { get; set; } = 6666;
    }
}
