using Newtonsoft.Json;

using System;
using System.IO;

namespace FigSpecCamHelper
{
    /// <summary>
    /// 配置文件读写：JSON 文件，放在程序目录下的 Settings 文件夹，按仪器序列号区分
    /// </summary>
    public static class FileInfoHelper
    {
        public static string SettingsFolder => Path.Combine(AppContext.BaseDirectory, "Settings");

        public static string GetCameraConfigFileName(string instrumentSN) => Path.Combine(SettingsFolder, $"{instrumentSN}_CameraParamsSetting.json");
        public static string GetDisplayConfigFileName(string instrumentSN) => Path.Combine(SettingsFolder, $"{instrumentSN}_DisplaySetting.json");
        public static string GetCorrectConfigFileName(string instrumentSN) => Path.Combine(SettingsFolder, $"{instrumentSN}_CorrectSetting.json");

        /// <summary>
        /// 读取配置，文件不存在时返回 null
        /// </summary>
        public static T GetModelFromFile<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        public static void SaveModelToFile<T>(T model, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(model, Formatting.Indented));
        }
    }
}
