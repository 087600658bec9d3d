/*
 * Reads the sensor's wavelength calibration block and decodes its fixed offsets into a
 * WaveLengthInfo.
 */
using Singlechips.Entities;
using Singlechips.Enums;
using System;
using System.Linq;

namespace Singlechips.Cmds
{
    /// <summary>
    /// 读取波长信息：AA 02 00 sum，回复 179 字节（见 WaveLengthInfo）
    /// </summary>
    public class ReadWaveLength : BaseSinglechipCmd<WaveLengthInfo>
    {
        public ReadWaveLength() : base(EnumSinglechipCmd.ReadWaveLength)
        {
        }

        internal override int ReplyDataLength => 179;

        internal override WaveLengthInfo Parse(byte[] data)
        {
            // Reads a 4-byte float at the given offset in machine byte order.
            float F(int index) => BitConverter.ToSingle(data, index);
            // Byte 50 gives the number of calibration points, capped at
            // WaveLengthInfo.MaxFitItems.
            int count = Math.Min((int)data[50], WaveLengthInfo.MaxFitItems);
            // Five consecutive floats fill bytes 21 to 40. The wavelength table starts at 51 and
            // the pixel table at 115, each with 64 bytes of room for 16 floats, so the pixel table
            // ends at byte 178, the last of 179.
            return new WaveLengthInfo
            {
                SensorType = data[0],
                SensorSN = data.Skip(1).Take(16).ToArray(),
                PixelSize = F(17),
                A = F(21),
                B = F(25),
                C = F(29),
                D = F(33),
                E = F(37),
                Bands = BitConverter.ToUInt16(data, 41),
                Binning = data[43],
                BandStart = BitConverter.ToUInt16(data, 44),
                BandNumber = BitConverter.ToUInt16(data, 46),
                ReverseX = data[48],
                ReverseY = data[49],
                Wavelengths = Enumerable.Range(0, count).Select(i => F(51 + i * 4)).ToArray(),
                Pixels = Enumerable.Range(0, count).Select(i => F(115 + i * 4)).ToArray(),
            };
        }
    }
}
