/*
 * Keeps the saved list of pan-tilt devices and a separate staging list that is not serialized, and
 * offers lookup, update and removal by device address. Add puts devices only into the staging
 * list. Generate then replaces the saved list with the staged devices and empties staging, so
 * Contains, GetPanTilt, Update and Remove see a new device only after Generate runs. Lookups
 * compare the int argument with each device's byte address, so arguments outside 0 to 255 never
 * match.
 */
using Newtonsoft.Json;
using PanTilt.Cmds;
using System;
using System.Collections.Generic;
using System.Linq;
namespace PanTilt.Entities
{
    [JsonObject]
    public class AppConfigInfo
    {
        /// <summary>
        /// 搜寻到或者可编辑的云台系统列表
        /// </summary>
        [JsonProperty("PanTiltList")]
        public List<PanTiltBaseInfo> PanTiltBaseInfos { get; set; } = new List<PanTiltBaseInfo> { };

        public bool Contains(int add)
        {
            return PanTiltBaseInfos.Any(pt => pt.Add == add);
        }

        [JsonIgnore] // 保存EXE所选取设备(暂存)
        public List<PanTiltBaseInfo> PanTiltTemp { get; set; } = new List<PanTiltBaseInfo>();

        public bool GetPanTilt(int add, out PanTiltBaseInfo panTiltBaseInfo)
        {
            // The out value is the first device with that address, or null when there is none,
            // which makes the result false.
            panTiltBaseInfo = PanTiltBaseInfos.FirstOrDefault(pt => pt.Add == add);
            return panTiltBaseInfo != null;
        }

        public bool Add(PanTiltBaseInfo panTiltBaseInfo)
        {
            if (panTiltBaseInfo == null)
            {
                throw new ArgumentNullException(nameof(panTiltBaseInfo), "设备信息不能为空");
            }
            try
            {
                // No duplicate-address check is made here, so staging the same address twice
                // leaves two entries after Generate.
                PanTiltTemp.Add(panTiltBaseInfo);
                return true;//添加成功
            }
            catch (Exception)
            {
                return false;//添加失败 
            }
        }

        public bool Update(PanTiltBaseInfo panTiltBaseInfo)
        {
            if (Contains(panTiltBaseInfo.Add) == false)
            {
                return false;
            }

            // Only the first device with a matching address is changed. Its address, list instance
            // and speed objects are kept and only their contents are overwritten, so any reference
            // to them sees the new values.
            for (int i = 0; i < PanTiltBaseInfos.Count; i++)
            {
                if (PanTiltBaseInfos[i].Add == panTiltBaseInfo.Add)
                {
                    // Copied before the clear, since the stored device may be the one passed in.
                    List<byte> presets = new List<byte>(panTiltBaseInfo.PresetPositionList);
                    PanTiltBaseInfos[i].PresetPositionList.Clear();
                    PanTiltBaseInfos[i].PresetPositionList.AddRange(presets);
                    PanTiltBaseInfos[i].PortName = panTiltBaseInfo.PortName;
                    PanTiltBaseInfos[i].VSpeedInfo.Speed = panTiltBaseInfo.VSpeedInfo.Speed;
                    PanTiltBaseInfos[i].HSpeedInfo.Speed = panTiltBaseInfo.HSpeedInfo.Speed;
                    break;
                }
            }
            return true;
        }

        public bool Remove(int add)
        {
            PanTiltBaseInfo panTilt = PanTiltBaseInfos.FirstOrDefault(pt => pt.Add == add);
            if (panTilt != null)
            {
                PanTiltBaseInfos.Remove(panTilt);
                return true;
            }
            return false;
        }

        public List<PanTiltBaseInfo> GetAllPanTilts()
        {
            // The new list holds the same device objects. Adding to or removing from the copy
            // leaves the stored list alone, but editing a device changes the stored one.
            return new List<PanTiltBaseInfo>(PanTiltBaseInfos);
        }

        public bool ClearAll()
        {
            PanTiltBaseInfos.Clear();
            return true;
        }

        public void Generate()
        {
            // The saved list is cleared before the staged items are copied in, and staging is
            // cleared only after that copy. An empty staging list therefore removes every saved
            // device.
            PanTiltBaseInfos.Clear();
            PanTiltBaseInfos.AddRange(PanTiltTemp);
            PanTiltTemp.Clear();
        }

    }
}
