/*
 * Static byte-level helpers for commands: splitting a buffer into packets, a byte-sum checksum,
 * fixed-length string and float fields, two-byte number conversions, Unix-second time conversion,
 * and byte and enum parsing. They share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PanTilt.Utils
{
    public class CmdHelper
    {
        public static void SubPackage(int size, byte[] bytes, out List<byte[]> packages)
        {
            packages = new List<byte[]>();
            int inLenth = bytes.Length;
            // idx counts full packets. For 10 bytes and size 4 it is 2 with remainder 2, giving
            // packets of 4, 4 and 2 bytes. Input shorter than size is added as the same array
            // without a copy, and size must not be zero.
            int idx = inLenth / size;

            if (idx > 0)
            {
                byte[] packacge;
                int remainder = inLenth % size;
                idx = remainder > 0 ? idx + 1 : idx;
                for (int i = 0; i < idx; i++)
                {
                    if ((idx - 1) == i && remainder != 0)
                    {
                        packacge = new byte[remainder];
                    }
                    else
                    {
                        packacge = new byte[size];
                    }
                    Array.Copy(bytes, i * size, packacge, 0, (idx - 1) == i && remainder != 0 ? remainder : size);
                    packages.Add(packacge);
                }
            }
            else
            {
                packages.Add(bytes);
            }
        }

        public static byte Sum(byte[] buf)
        {
            byte checksum = 0x00;
            // Sums every byte except the first and the last, wrapping modulo 256, so {x, 0x10,
            // 0xF5, 0x02, y} gives 0x07. Arrays of two bytes or fewer give 0.
            for (int i = 1; i < buf.Length; i++)
            {
                if (i == buf.Length - 1) break;
                checksum += buf[i];
            }
            return checksum;
        }

        /// <summary>
        /// byte[]转字符串，碰到0x00结束
        /// </summary>
        /// <param name="duf"></param>
        /// <returns></returns>
        public static string Bytes2String(byte[] duf)
        {
            if (duf == null)
                return string.Empty;
            // The text ends at the first 0x00, so {0x41, 0x00, 0x42} decodes to "A". An empty
            // array or a leading 0x00 gives an empty string.
            int index = duf.ToList().FindIndex(i => i.Equals(0x00));
            if (index == -1) // 字符串长度跟duf相同，没有结束符
                index = duf.Length;
            if (index > 0)
            {
                byte[] byte_array = new byte[index];
                Array.Copy(duf, byte_array, index);
                return Encoding.UTF8.GetString(byte_array);

            }
            return string.Empty;
        }

        public static byte[] String2Bytes(string content, int len, string encoding = "utf-8")
        {
            byte[] bytes = new byte[len];
            string val = SubstringByte(content, len);
            byte[] str8 = Encoding.GetEncoding(encoding).GetBytes(val);
            // Take(len) clips whatever SubstringByte returned, including its "...", and unused
            // bytes stay zero, so the result is exactly len bytes.
            byte[] bt = str8.Take(len).ToArray();
            bt.CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// 浮点数字转换
        /// 字符数大于指定个就截断
        /// </summary>
        /// <param name="floatArray"></param>
        /// <param name="desiredLength"></param>
        /// <returns></returns>
        public static byte[] FloatArrayToByteArray(float[] floatArray, int desiredLength)
        {
            int length = 4 * floatArray.Length;
            byte[] result = new byte[desiredLength];

            // 将float数组转换为字节数组，并将结果存储在result数组中
            Buffer.BlockCopy(floatArray, 0, result, 0, Math.Min(length, desiredLength));

            return result;
        }

        /// <summary>
        /// 将字符串数组转换为浮点型数组
        /// </summary>
        /// <param name="stringArray">字符串数组</param>
        /// <returns>浮点型数组</returns>
        public static float[] StringArrayToFloatArray(string[] stringArray)
        {
            float[] floatArray = new float[stringArray.Length];

            for (int i = 0; i < stringArray.Length; i++)
            {
                // Text that fails to parse leaves 0 in its slot, because TryParse sets the out
                // value to zero on failure. Parsing follows the current culture.
                float.TryParse(stringArray[i], out floatArray[i]);
            }

            return floatArray;
        }

        public static string SubstringByte(string text, int length)
        {
            string subString = text;
            if (Encoding.Default.GetBytes(text).Length > length)
            {
                int startIndex = 0;
                int endIndex = length;
                startIndex = startIndex > text.Length ? text.Length : startIndex;
                endIndex = endIndex > text.Length ? text.Length : endIndex;
                // A binary search for the longest prefix that fits: startIndex always marks a
                // prefix that fits, and endIndex marks one that is too long or the length cap.
                // With ten single-byte characters and length 4, start narrows to 3 and the
                // 4-character end prefix then fits exactly.
                while (startIndex < endIndex - 1)
                {
                    int midIndex = (startIndex + endIndex) / 2;
                    if (Encoding.Default.GetBytes(text.Substring(0, midIndex)).Length > length)
                    {
                        endIndex = midIndex;
                    }
                    else
                    {
                        startIndex = midIndex;
                    }
                }

                // An exact fit takes the end prefix, otherwise the start prefix is used. The
                // appended "..." makes the result longer than length.
                if (Encoding.Default.GetBytes(text.Substring(0, endIndex)).Length == length)
                {
                    subString = text.Substring(0, endIndex) + "...";
                }
                else
                {
                    subString = text.Substring(0, startIndex) + "...";
                }
            }
            return subString;
        }

        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch is shifted to local time, so a local time passed in yields Unix seconds.
            // The int cast drops fractions of a second.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        public static DateTime ConvertIntDateTime(double d)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return startTime.AddSeconds(d);
        }

        /// <summary>
        /// 将双字节值转double值,超出范围时最小计算单位小数点后保留的位数
        /// </summary>
        /// <param name="HByte"></param>
        /// <param name="LByte"></param>
        /// <param name="accuracy">精确度所认定的double数据类型小数点后的位数，比如精确到小数点后2位，那么输入2</param>
        /// <param name="ZoomFactor">除以缩放因子，比如当初传入数据的时候乘以100了，这里就要*100</param>
        /// <returns></returns>
        public static double ConvertUnsignedBytesToDouble(byte HByte, byte LByte, int accuracy = 2, int ZoomFactor = 1)
        {
            // For example, 0x01, 0x2C is 300, and with ZoomFactor 100 and accuracy 2 this gives 3.
            return Math.Round((HByte * 256 + LByte) / (double)ZoomFactor, accuracy);
        }

        /// <summary>
        /// 将无符号的double值转双字节值
        /// </summary>
        /// <param name="dValue"></param>
        /// <param name="ZoomFactor"></param>
        /// <returns></returns>
        public static double ConvertDoubleToUnsignedByte(double dValue, int ZoomFactor = 1)
        {
            // For example, 2.5 with ZoomFactor 10 gives 25, returned widened to double.
            return ConvertUnsignedDoubleToByte(dValue * ZoomFactor);
        }

        /// <summary>
        /// 将无符号的double值转双字节值
        /// </summary>
        /// <param name="dValue"></param>
        /// <returns></returns>
        public static (byte, byte) ConvertUnsignedDoubleToBytes(double dValue)
        {
            // For example, 300 gives 1 and 44. The value must lie in 0 to 65535 to fit in two
            // bytes.
            int value = (int)Math.Round(dValue, 0);
            byte HByte = (byte)(value / 256);
            byte LByte = (byte)(value % 256);
            return (HByte, LByte);
        }

        /// <summary>
        /// 将无符号的double值转双字节值
        /// </summary>
        /// <param name="dValue"></param>
        /// <returns></returns>
        public static byte ConvertUnsignedDoubleToByte(double dValue)
        {
            // Convert.ToByte rounds to the nearest integer with ties to even, and throws
            // OverflowException outside 0 to 255.
            return Convert.ToByte(dValue);
        }


        public static byte? ToByte(string str)
        {
            // Returns null for text that is not a whole number from 0 to 255, such as "256".
            if (byte.TryParse(str, out byte result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public static bool IsTargetEnum<T>(byte value) where T : struct, Enum
        {
            // Enum.IsDefined throws ArgumentException unless T's underlying type is byte.
            return Enum.IsDefined(typeof(T), value);
        }

        public static TEnum? StringToEnum<TEnum>(string enumStr, bool ignoreCase = false) where TEnum : struct, Enum
        {
            // Numeric strings parse too, even to values no member defines, so "7" can succeed.
            if (Enum.TryParse(enumStr, ignoreCase, out TEnum result))
            {
                return result;
            }
            return null;
        }
    }
}
