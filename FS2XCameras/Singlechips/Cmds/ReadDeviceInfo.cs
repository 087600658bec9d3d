/*
 * Reads the board's identity block and splits it into flags and fixed-width text fields.
 */
using PanTilt.Utils;
using Singlechips.Entities;
using Singlechips.Enums;
using System.Linq;

namespace Singlechips.Cmds
{
    /// <summary>
    /// 读取电路板信息：AA 01 00 sum，回复 81 字节（见 SinglechipInfo）
    /// </summary>
    public class ReadDeviceInfo : BaseSinglechipCmd<SinglechipInfo>
    {
        public ReadDeviceInfo() : base(EnumSinglechipCmd.ReadDeviceInfo)
        {
        }

        internal override int ReplyDataLength => 81;

        internal override SinglechipInfo Parse(byte[] data)
        {
            // Cuts a fixed slice out of the reply and decodes it with CmdHelper.Bytes2String.
            string Text(int index, int length) => CmdHelper.Bytes2String(data.Skip(index).Take(length).ToArray());
            // Byte 0 holds flags in bits 0 to 3. Four 16-byte text fields start at 1, 17, 33 and
            // 49, and two 8-byte fields at 65 and 73 end exactly at the 81-byte reply length.
            return new SinglechipInfo
            {
                EnableWavelength = (data[0] & 0x01) != 0,
                EnableMotor = (data[0] & 0x02) != 0,
                IsNeutral = (data[0] & 0x04) != 0,
                IsPrototype = (data[0] & 0x08) != 0,
                DeviceCode = Text(1, 16),
                DisplayModel = Text(17, 16),
                SerialNumber = Text(33, 16),
                InternalNumber = Text(49, 16),
                SoftwareVersion = Text(65, 8),
                HardwareVersion = Text(73, 8),
            };
        }
    }
}
