using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Core
{
    /// <summary>
    /// 日志，写入程序目录下 Log 文件夹中按日期命名的文件
    /// </summary>
    public static class Log
    {
        public enum LogType
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        }

        private static readonly object _lock = new object();

        /// <summary>
        /// 错误数，每写一条 ERROR 或 FATAL 日志加一
        /// </summary>
        public static int ErrorCount { get; set; }

        /// <summary>
        /// 写一条日志；格式中没有用到的参数附在消息后面
        /// </summary>
        public static void Write(LogType type, string format, params object[] args)
        {
            string message;
            int used;
            try
            {
                message = string.Format(format, args);
                // The highest placeholder index plus one. For example, "{0} {2}" gives 3, so args
                // from the fourth on are appended.
                used = Regex.Matches(format, @"\{(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
            }
            catch (FormatException)
            {
                // An unformattable string such as "{b}" is written as-is, and every arg is
                // appended.
                message = format;
                used = 0;
            }
            foreach (var arg in args.Skip(used))
            {
                message += " " + arg;
            }

            lock (_lock)
            {
                // Counted inside the lock so concurrent writers lose no increments.
                if (type >= LogType.ERROR)
                {
                    ErrorCount++;
                }
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                // The file name is taken at each write, so entries after midnight go to the next
                // day's file.
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    string.Format("{0:HH:mm:ss} {1} {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
