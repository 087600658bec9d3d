using PanTilt.Entities;
using PanTilt.Utils;
using System;
using System.Net.Sockets;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 命令公共参数封装类
    /// </summary>
    public class CommonParamConstant
    {
        /// <summary>
        /// 当前云台地址
        /// </summary>
        private static byte add = 0x01;
        /// <summary>
        /// 水平转动速度
        /// </summary>
        private static double h_Speed { get; set; } = 9;
        /// <summary>
        /// 垂直转动速度
        /// </summary>
        private static double v_Speed { get; set; } = 4.8;
        /// <summary>
        /// UDP参数
        /// </summary>
        public static UDP UDP { get; set; } = new UDP();
        /// <summary>
        /// 当前云台地址
        /// </summary>
        public static byte Add => add;
        /// <summary>
        /// 设置地址
        /// </summary>
        public static void SetAdd(byte _add) { add = _add; }
        /// <summary>
        /// 水平移速
        /// </summary>
        public static double H_Speed => h_Speed;
        /// <summary>
        /// 垂直移速
        /// </summary>
        public static double V_Speed => v_Speed;

        /// <summary>
        /// 设置水平移速
        /// </summary>
        /// <param name="HSpeed"></param>
        public void SetHSpeed(double HSpeed)
        {
            if (!SpeedHelper.HSpeedVerify(HSpeed))
            {
                throw new InvalidOperationException("水平移速超出范围");
            }
            h_Speed = HSpeed;

        }

        /// <summary>
        /// 设置垂直移速
        /// </summary>
        /// <param name="VSpeed"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void SetVSpeed(double VSpeed)
        {
            if (!SpeedHelper.VSpeedVerify(VSpeed))
            {
                throw new InvalidOperationException("垂直移速超出范围");
            }
            v_Speed = VSpeed;


        }
    }
}
