/*
 * Carries one acquired frame and an in-place band selector. Also declares the delegate types
 * drivers use to report frames, connection loss, parameter changes, and open, close and grab
 * state.
 */
using System;

namespace Cameras
{
    /// <summary>
    /// 一帧数据：Bands 行，每行 Samples 个采样点，Mono8 每点1字节，其他格式每点2字节
    /// </summary>
    public class GrabData
    {
        public int Bands { get; set; }
        public int Samples { get; set; }
        public long Milliseconds { get; set; }  //采集时刻，Unix 毫秒
        public byte[] Values { get; set; }
        public EnumPixelFormat PixelFormat { get; set; }
    }

    public static class GrabDataHandler
    {
        /// <summary>
        /// 只保留给定序号的波段（按给定顺序）
        /// </summary>
        public static void SKIPBank(GrabData data, int[] bands)
        {
            // Bytes per band row: 640 samples in Mono12 make 1280 bytes.
            int row = data.Samples * (data.PixelFormat == EnumPixelFormat.Mono8 ? 1 : 2);
            byte[] values = new byte[row * bands.Length];
            for (int i = 0; i < bands.Length; i++)
            {
                // Rows are copied in the order given, so bands {5, 2} put row 5 first, and a
                // duplicate repeats a row. An index at or past the stored band count makes
                // BlockCopy throw before Values is replaced.
                Buffer.BlockCopy(data.Values, bands[i] * row, values, i * row, row);
            }
            data.Values = values;
            data.Bands = bands.Length;
        }
    }

    public delegate void GrabedDataEvent(GrabData data);
    public delegate void ConnectionLostEvent();
    public delegate void ParamChangedEvent(params EnumParamType[] paramTypes);
    public delegate void CameraOpenedEvent();
    public delegate void CameraClosedEvent();
    public delegate void GrabStartedEvent();
    public delegate void GrabStoppedEvent();
}
