/*
 * Looks up a string in the running application's resource dictionary.
 */
using System.Windows;

namespace EasyPay.Utils
{
    public static class LanguageHelper
    {
        /// <summary>
        /// 获取本地化字符串；空键或资源中没有的键返回null
        /// </summary>
        public static string GetValue(string key)
        {
            if (!string.IsNullOrWhiteSpace(key) && Application.Current.Resources.Contains(key))
            {
                // A resource that isn't a string comes back as its ToString() text.
                return Application.Current.Resources[key].ToString();
            }
            return null;
        }
    }
}
