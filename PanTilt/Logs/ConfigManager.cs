/*
 * Saves and loads the device configuration as indented JSON in a file whose name is relative to
 * the working directory. It reports failure as false instead of throwing.
 */
using Newtonsoft.Json;
using PanTilt.Entities;
using System;
using System.IO;

namespace PanTilt.Logs
{
    public class ConfigManager
    {
        private static readonly string ConfigFilePath = "PanTiltSettings.json";

        public static bool SaveConfig(AppConfigInfo config)
        {
            try
            {
                // PanTiltTemp carries JsonIgnore, so only the saved device list is written and a
                // loaded config starts with nothing staged.
                string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                File.WriteAllText(ConfigFilePath, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool LoadConfig(out AppConfigInfo appConfigInfo)
        {
            // Set first so that a missing file, or a read or parse failure, still leaves an empty
            // config in the out value.
            appConfigInfo = new AppConfigInfo();
            try
            {
                if (!File.Exists(ConfigFilePath))
                {
                    return false;
                }
                var jsonString = File.ReadAllText(ConfigFilePath);
                appConfigInfo = JsonConvert.DeserializeObject<AppConfigInfo>(jsonString);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
