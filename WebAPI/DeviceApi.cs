/*
 * Builds JSON bodies for device lookups and device settings and posts them through
 * HttpResultHelper.Post. Each method returns the helper's result string unchanged. An empty result
 * is read as success, and only then is the separate data payload parsed into the out value. On any
 * other result the out value stays null. The settings read and upload share the DeviceSetting base
 * type: the requested EnumDeviceSettingType picks which subclass a reply is read into, and an
 * upload takes its type from the setting itself.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebAPI.Enums;
using WebAPI.Tables;

namespace WebAPI
{
    public class DeviceApi
    {
        #region Device

        /// <summary>
        /// Get WebDeviceInfo by Serial Number
        /// </summary>
        public static string GetWebDeviceInfo(string chipSn, string internalNumber, string serialNumber, out WebDeviceInfo deviceInfo)
        {
            // Each identifier is wrapped in a one-element JSON array, for example "chip_sn":
            // ["ABC"], unlike the settings search below.
            JObject postData = new JObject
                                   {
                                           {"chip_sn", new JArray(chipSn)},
                                           {"internal_number", new JArray(internalNumber)},
                                           {"serial_number", new JArray(serialNumber)}
                                   };
            string result = HttpResultHelper.Post("pms/device/search", postData.ToString(), out string data);

            // Stays null when the request fails or when the reply carries no "data" field.
            deviceInfo = null;
            if (string.IsNullOrEmpty(result))
            {
                // Json解析
                JObject dataItme = JObject.Parse(data);
                if (dataItme["data"] != null)
                {
                    // The "data" token is turned back into text and read as a list. Only the first
                    // entry is kept, so an empty list or a null list yields a null deviceInfo.
                    var deviceInfoList = JsonConvert.DeserializeObject<List<WebDeviceInfo>>(dataItme["data"].ToString());
                    deviceInfo = deviceInfoList?.FirstOrDefault();
                }
            }

            return result;
        }

        #endregion

        #region DeviceSetting

        /// <summary>
        /// 获取设备配置
        /// </summary>
        /// <param name="chipSn"></param>
        /// <param name="internalNumber"></param>
        /// <param name="serialNumber"></param>
        /// <param name="deviceSettingType"></param>
        /// <param name="deviceSetting"></param>
        /// <returns></returns>
        public static string GetDeviceSetting(string chipSn, string internalNumber, string serialNumber, EnumDeviceSettingType deviceSettingType, out DeviceSetting deviceSetting)
        {
            // Here the identifiers go as plain strings and only the setting type is an array. For
            // example, an enum value of 2 is sent as "type": [2].
            JObject postData = new JObject
                                   {
                                           {"chip_sn", chipSn},
                                           {"internal_number", internalNumber},
                                           {"serial_number", serialNumber},
                                           {"type", new JArray((int)deviceSettingType)}
                                   };
            string result = HttpResultHelper.Post("pms/device_setting/search", postData.ToString(), out string data);

            deviceSetting = null;
            if (string.IsNullOrEmpty(result))
            {
                // Json解析
                JObject dataItme = JObject.Parse(data);
                if (dataItme["value"] != null)
                {
                    // The requested type decides which DeviceSetting subclass "value" is read
                    // into. A type not listed throws NotImplementedException, but only after a
                    // successful reply that contains "value". A failed request just returns its
                    // error string.
                    switch (deviceSettingType)
                    {
                        case EnumDeviceSettingType.CaliberInfo:
                            deviceSetting = JsonConvert.DeserializeObject<DeviceSettingCaliberInfo>(dataItme["value"].ToString());
                            break;
                        case EnumDeviceSettingType.WaveLengthInfo:
                            deviceSetting = JsonConvert.DeserializeObject<DeviceSettingWaveLengthInfo>(dataItme["value"].ToString());
                            break;
                        case EnumDeviceSettingType.FixedWaveLengthInfo:
                            deviceSetting = JsonConvert.DeserializeObject<DeviceSettingFixedWaveLength>(dataItme["value"].ToString());
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 上传设备配置
        /// </summary>
        /// <param name="deviceUid"></param>
        /// <param name="deviceSetting"></param>
        /// <returns></returns>
        public static string PostDeviceSetting(string deviceUid, DeviceSetting deviceSetting)
        {
            // "value" holds the setting serialized to a JSON string, so it is nested as text
            // rather than as an object. "sync_time" uses local time in the current culture's
            // format.
            JObject postData = new JObject
                                   {
                                           {"pms_devices_uid", deviceUid},
                                           {"platforms", GlobalApi.Platform},
                                           {"type", new JValue(deviceSetting.Type)},
                                           {"sync_time", DateTime.Now.ToString() },
                                           {"value", JsonConvert.SerializeObject(deviceSetting)}
                                   };

            return HttpResultHelper.Post("pms/device_setting/store", postData.ToString());
        }
        #endregion
    }
}
