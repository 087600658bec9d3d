using System.Collections.Generic;
using PanTilt.Entities;
using PanTilt.Utils;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 设置预置位速度：FF 地址 00 63 速度字节(H_Speed) 预置位号 sum
    /// </summary>
    public class SendPresetSpeed : BaseEchoCmd
    {
        private readonly PresetConfigInfo config;

        public SendPresetSpeed(PresetConfigInfo presetConfig, int add = -2) : base(add)
        {
            config = presetConfig;
        }

        internal override List<byte[]> Send()
        {
            return Frame(0x00, 0x63, SpeedHelper.SpeedConvert(config.H_Speed), config.PositionNum);
        }
    }
}
