using System.Windows;

namespace Setup.Service
{
    /// <summary>
    /// 主题资源
    /// </summary>
    public static class LocalizationService
    {
        /// <summary>
        /// 从当前应用程序的资源中取指定键的资源
        /// </summary>
        public static object GetThemeRes(string key)
        {
            // Throws when the key is absent. Needs a running Application.
            return Application.Current.FindResource(key);
        }
    }
}
