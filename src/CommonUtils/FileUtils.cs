using System;
using System.IO;
using Core;

namespace CommonUtils
{
    /// <summary>
    /// 文件操作帮助类
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 目录下（含子目录）是否有文件被占用
        /// </summary>
        public static bool IsDirUsing(string dir)
        {
            // A missing directory counts as not in use.
            if (!Directory.Exists(dir))
            {
                return false;
            }
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                try
                {
                    // FileShare.None fails with IOException while any other handle holds the file.
                    // The test handle closes at once.
                    using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                }
                catch (IOException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 删除目录及其全部内容；失败时写错误日志
        /// </summary>
        public static void DeleteDir(string dir)
        {
            try
            {
                // A null or missing directory is skipped without error.
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, which raises Log.ErrorCount. Callers get no return
                // value or exception.
                Log.Write(Log.LogType.ERROR, "删除目录{0}失败：{1}", dir, ex.Message);
            }
        }
    }
}
