using System.Diagnostics;

namespace CommonUtils
{
    /// <summary>
    /// 命令行执行帮助类
    /// </summary>
    public static class CmdLineExecutionHelper
    {
        /// <summary>
        /// 用 cmd.exe /c 无窗口执行命令行，等待结束并返回输出
        /// </summary>
        public static string CmdLineExecution(string commandLine, string workingDirectory)
        {
            var info = new ProcessStartInfo("cmd.exe", "/c " + commandLine)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            // A null directory keeps the current process's working directory.
            if (workingDirectory != null)
            {
                info.WorkingDirectory = workingDirectory;
            }
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, because waiting first can deadlock
                // once the output pipe buffer fills.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
