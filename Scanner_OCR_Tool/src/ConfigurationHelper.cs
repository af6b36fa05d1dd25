/*
 * Reads and writes appSettings entries in the executable's configuration file, converting read
 * values with a function the caller supplies.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Scanner_OCR_Tool
{
    public class ConfigurationHelper
    {
        /// <summary>
        /// 获取配置文件中的设置
        /// </summary>
        public static T GetAppSetting<T>(String appKey, Func<String, T> convertMethod) where T : new()
        {
            // A blank key, or a value that is missing or only whitespace, returns default(T)
            // without calling convertMethod. With the value "20", GetAppSetting("X", int.Parse)
            // gives 20; with no entry it gives 0.
            if (!String.IsNullOrWhiteSpace(appKey))
            {
                String str = ConfigurationManager.AppSettings[appKey];
                if (!String.IsNullOrWhiteSpace(str))
                {
                    return convertMethod(str);
                }
            }
            return default(T);
        }

        /// <summary>
        /// 设置配置文件
        /// </summary>
        public static void SetAppSetting(String appKey, String value)
        {
            if (!String.IsNullOrWhiteSpace(appKey))
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Only keys that already exist are updated. An unknown key is not added, yet the
                // file is still saved.
                if (ConfigurationManager.AppSettings.AllKeys.Contains(appKey))
                {
                    configuration.AppSettings.Settings[appKey].Value = value;
                }
                configuration.Save(ConfigurationSaveMode.Modified);
                // Refreshing the section makes later AppSettings reads see the saved value.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
