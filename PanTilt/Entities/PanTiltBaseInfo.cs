/*
 * Describes one pan-tilt device: its address, serial port name, preset numbers and per-axis
 * speeds, mapped to JSON names for the settings file. A new instance starts with address 1, an
 * empty port name, no presets and speeds from CommonParamConstant. AddPreset keeps the preset list
 * free of duplicates and in ascending order.
 */
using Newtonsoft.Json;
using PanTilt.Cmds;
using System;
using System.Collections.Generic;

namespace PanTilt.Entities
{
    public class PanTiltBaseInfo
    {
        /// <summary>
        /// 云台设置地址
        /// </summary>
        [JsonProperty("Address")]
        public byte Add { get; set; } = 1;

        public PanTiltBaseInfo()
        {
            PortName = string.Empty;
            PresetPositionList = new List<byte>();
            VSpeedInfo.Speed = CommonParamConstant.V_Speed;
            HSpeedInfo.Speed = CommonParamConstant.H_Speed;
        }

        /// <summary>
        /// 云台所连接的串口
        /// </summary>
        public string PortName { get; set; }


        /// <summary>
        /// 预置位集合
        /// </summary>
        [JsonProperty("PresetCollection")]
        public List<byte> PresetPositionList { get; set; } = new List<byte>();

        /// <summary>
        /// 垂直所用速度
        /// </summary>
        [JsonProperty("V_Speed")]
        public BaseSpeedInfo VSpeedInfo = new BaseSpeedInfo();

        /// <summary>
        /// 水平所用速度
        /// </summary>
        [JsonProperty("H_Speed")]
        public BaseSpeedInfo HSpeedInfo = new BaseSpeedInfo();

        /// <summary>
        /// 增加预设值到预设集合
        /// </summary>
        /// <param name="newPresetNumber"></param>
        public void AddPreset(byte newPresetNumber)
        {
            // A duplicate is rejected before sorting. Adding 5 to [2, 5, 9] leaves the list
            // unchanged, while adding 4 gives [2, 4, 5, 9].
            if (PresetPositionList.Contains(newPresetNumber))
            {
                return;
            }
            PresetPositionList.Add(newPresetNumber);
            SortList();
        }

        /// <summary>
        /// 预设列表排序
        /// </summary>
        public void SortList()
        {
            List<byte> templist = new List<byte>(PresetPositionList);
            templist.Sort();

            // Sorting a copy and then refilling the same list instance keeps every existing
            // reference to PresetPositionList valid.
            PresetPositionList.Clear();
            foreach (byte item in templist)
            {
                PresetPositionList.Add(item);
            }
        }
    }
}
