/*
 * Lists the serial port names present on the machine in an observable collection, and holds a baud
 * rate that starts at 9600.
 */
using PanTilt.Cmds;
using PanTilt.Enums;
using PanTilt.Utils;
using PanTilt;
using System.IO.Ports;
using System.Collections.ObjectModel;
using System.Linq;

namespace PanTilt.Entities
{
    public class SerialPortInfo
    {
        /// <summary>
        /// 支持的系统串口
        /// </summary>
        public ObservableCollection<string> PortNames { get; set; } = new ObservableCollection<string>();
        private int baudRate = 9600;

        public int BaudRate { get => baudRate; set => baudRate = value; }

        public void GetPortNames()
        {
            // Refilling the same collection instead of replacing it raises change notifications to
            // any binding. Distinct drops any name the system reports twice.
            PortNames.Clear();
            foreach (var item in SerialPort.GetPortNames().Distinct())
            {
                PortNames.Add(item);
            }
        }
    }
}
