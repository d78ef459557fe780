using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommonUtils
{
    /// <summary>
    /// 路径帮助类
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// 路径所在的磁盘是否存在；diskFullName 为路径开头的盘符根目录（如 E:\），没有盘符时为空
        /// </summary>
        public static bool DiskPartitionExists(string path, out string diskFullName)
        {
            diskFullName = "";
            // Only the leading letter and colon are checked, so "\SampleProduct" returns false
            // with an empty diskFullName.
            if (!Regex.IsMatch(path, @"^[A-Za-z]:"))
            {
                return false;
            }
            // For example, "Q:\SampleProduct" gives "Q:\". Drive names compare case-insensitively.
            var name = path.Substring(0, 2) + "\\";
            diskFullName = name;
            return DriveInfo.GetDrives().Any(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 是否为正确的 Windows 绝对目录路径
        /// </summary>
        public static bool FilePathRight(string path)
        {
            // Needs a drive, a backslash and segments without reserved characters. "D:\" alone and
            // trailing backslashes pass.
            return Regex.IsMatch(path, @"^[A-Za-z]:\\([^\\/:*?""<>|]+\\)*[^\\/:*?""<>|]*$");
        }
    }
}
