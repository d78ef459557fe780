using System;
using CommonUtils;
using Core;
using Microsoft.Win32;

namespace Setup.Service
{
    /// <summary>
    /// 卸载旧版产品
    /// </summary>
    public static class UnInstallOldProductServer
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// 有旧版的卸载项时删除其安装目录和卸载项，返回 true；没有时返回 false
        /// </summary>
        public static bool DeleteOldProduct()
        {
            // Requires LoadConfigure to have run first.
            var keyName = UninstallKey + ContextService.configure.ProductName;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    // A missing InstallLocation gives null, which DeleteDir skips. A failed delete
                    // is only logged, so the key is still removed and true is returned.
                    FileUtils.DeleteDir(key.GetValue("InstallLocation") as string);
                }
                // Writing under HKLM needs administrator rights; any failure is logged and returns
                // false.
                Registry.LocalMachine.DeleteSubKeyTree(keyName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(Log.LogType.ERROR, "卸载旧版失败：{0}", ex.Message);
                return false;
            }
        }
    }
}
