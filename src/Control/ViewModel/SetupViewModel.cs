/*
 * Runs the installer's setup page. The chosen install folder lives in ContextService.SetupPath,
 * and the page shows the required and free disk space and offers two commands that both end by
 * switching to the install page. Every change to SetupPath goes through its setter, which moves a
 * missing drive to C:\ and measures free space again, so _freeSize and the space warning follow
 * the path. StartSetupExcute does its checks and folder clearing on the UI thread. CoverSetupEx
 * runs similar checks on a BackgroundWorker, and _checkError carries the result to the completion
 * handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CommonUtils;
using Core;
using Setup.Service;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;

namespace Setup.Control.ViewModel
{
    /// <summary>
    /// Derives from PanelBaseViewModel, whose OnPropertyChanged and PanelChanged this class calls
    /// for binding updates and page switches.
    /// </summary>
    class SetupViewModel : PanelBaseViewModel
    {
        
        #region 变量声明


        /// <summary>
        /// Free bytes on the install drive as last measured by FreeSpaceChange, or zero when
        /// measuring failed; StartSetupExcute compares it with the configured size.
        /// </summary>
        private long _freeSize;
        private string _freeSpace;
        private ICommand _checkBox_Click;
        private string _exeName = "AiClass.exe";
        private string _cefBrowserName = "AiLorlatia.BrowserSubprocess.exe";    
        /// <summary>
        /// These backing fields are public, so writing them directly skips OnPropertyChanged and
        /// the view does not update; the properties below raise it.
        /// </summary>
        public Visibility _visibility = Visibility.Collapsed; //不够存储提示语的状态
        public Visibility _safeTipVisibility = Visibility.Collapsed; //安全提示语的状态
        public Visibility _checkEveVisibility = Visibility.Collapsed; //校验安装包的状态
        public bool _isEnabled = true; //安装按钮是否可以点击
        public bool _coverEnabled = true;
        private bool _readAgreement = true;
        /// <summary>
        /// CheckEveCover sets this on the worker thread when a check fails, and
        /// _bgCover_RunWorkerCompleted reads it; CoverSetupEx clears it before each run.
        /// </summary>
        private bool _checkError = false;
        private ICommand _StartSetup;
        private ICommand _CoverSetup;
        private ICommand _recoverDefaultPath;
        private ICommand _changePath;
        /// <summary>
        /// A new worker is created on each cover click, with both handlers attached before
        /// RunWorkerAsync starts it.
        /// </summary>
        private BackgroundWorker _bgCover;
        #endregion

        

        #region 构造 Construct
        public SetupViewModel()
        {
            // Runs once here so the free-space text and the warning are filled before the view
            // first reads them.
            FreeSpaceChange();
            SafeTipVisibility = CheckIs360Run()?Visibility.Visible:Visibility.Collapsed;
            CheckEveVisibility = Visibility.Collapsed;
            CoverEnabled = true;
        }
        #endregion
        #region 属性声明

        /// <summary>
        /// 获取或设置文件安装路径
        /// </summary>
        public string SetupPath
        {
            // The getter can change the stored path. When PathHelper.DiskPartitionExists reports
            // the partition missing and returns a non-empty name, that name is replaced by C:\ in
            // ContextService.SetupPath. For example, a reported missing Z:\ turns Z:\P\M into
            // C:\P\M. An empty name leaves the path unchanged.
            get
            {
                string diskFullName = "";
                if (!PathHelper.DiskPartitionExists(ContextService.SetupPath, out diskFullName) && !string.IsNullOrEmpty(diskFullName))
                {
                    ContextService.SetupPath = ContextService.SetupPath.Replace(diskFullName, "C:\\");
                }
                return ContextService.SetupPath;
            }
            set
            {
                // Stores the value first and then applies the same drive remapping as the getter,
                // so FreeSpaceChange measures the drive that will actually be used.
                ContextService.SetupPath = value;
                string diskFullName = "";
                if (!PathHelper.DiskPartitionExists(ContextService.SetupPath, out diskFullName) && !string.IsNullOrEmpty(diskFullName))
                {
                    ContextService.SetupPath = ContextService.SetupPath.Replace(diskFullName, "C:\\");
                }
                FreeSpaceChange();//检测目录磁盘空间是否足够
                OnPropertyChanged("SetupPath");

            }
        }

        /// <summary>
        /// 获取所需磁盘空间信息
        /// </summary>
        public string NeedSize
        {
            get
            {
                return string.Format("{0}:{1}", LocalizationService.GetThemeRes("RequiredSpace"), ContextService.configure.Size.FileSize());
            }
            // The empty setter lets a binding write without effect; the text is always built from
            // the configured size.
            set { }
        }

        /// <summary>
        /// 获取或设置可用空间提示信息
        /// </summary>
        public string FreeSpace
        {
            get { return _freeSpace; }
            set
            {
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");

            }
        }

        /// <summary>
        /// 安装磁盘空间不足提示信息状态
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// 安全提示状态
        /// </summary>
        public Visibility SafeTipVisibility
        {
            get { return _safeTipVisibility; }
            set
            {
                _safeTipVisibility = value;
                OnPropertyChanged("SafeTipVisibility");
            }
        }

        /// <summary>
        /// 校验安装包windows状态
        /// </summary>
        public Visibility CheckEveVisibility
        {
            get { return _checkEveVisibility; }
            set
            {
                _checkEveVisibility = value;
                OnPropertyChanged("CheckEveVisibility");
            }
        }

        private void FreeSpaceChange()
        {
            try
            {
                // Throws when the path has no root or the drive is not ready; the catch clears
                // FreeSpace and _freeSize so no earlier drive's space is used.
                var drive = new DriveInfo(Path.GetPathRoot(SetupPath));

                var freeSize = drive.TotalFreeSpace;
                _freeSize = freeSize;

                FreeSpace = string.Format("{0}:{1}",
                    LocalizationService.GetThemeRes("AvailableSpace"),
                    freeSize.FileSize());
                // Example: 1 GB free against 2 GB required gives a negative difference, so the
                // warning shows.
                if (freeSize - ContextService.configure.Size < 0)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                _freeSize = 0;
                FreeSpace = string.Empty;
            }

        }

        /// <summary>
        /// 获取或设置安装按钮是否可用
        /// </summary>

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// 获取或设置覆盖安装按钮是否可用
        /// </summary>

        public bool CoverEnabled
        {
            get { return _coverEnabled; }
            set
            {
                _coverEnabled = value;
                OnPropertyChanged("CoverEnabled");
                
            }

        }

        /// <summary>
        /// 获取或设置同意协议
        /// </summary>
        public bool ReadAgreement
        {
            get { return _readAgreement; }
            set
            {
                _readAgreement = value;
                OnPropertyChanged("ReadAgreement");
            }
        }

        /// <summary>
        /// 复选框选择命令
        /// </summary>
        public ICommand CheckBox_Click
        {
            // Created on first read and then reused, so the view always binds to the same command
            // instance.
            get { return _checkBox_Click ?? (_checkBox_Click = new BaseCommand(CheckBox_ClickExcute)); }
        }

        /// <summary>
        /// 复选框选择命令
        /// </summary>
        private void CheckBox_ClickExcute()
        {
            // Copies the agreement flag into IsEnabled, reading the field, so the button follows
            // whatever ReadAgreement was last set to.
            if (_readAgreement)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }
        }



        /// <summary>
        /// 点击立即安装
        /// </summary>
        public ICommand StartSetup
        {
            get { return _StartSetup ?? (_StartSetup = new BaseCommand(StartSetupExcute)); }
        }


        /// <summary>
        /// 点击立即安装
        /// </summary>
        public void StartSetupExcute()
        {




            // Uses the _freeSize cached by FreeSpaceChange; if that call threw, _freeSize is zero,
            // which blocks the install. Equal sizes are also refused, while the warning in
            // FreeSpaceChange only shows when free space is strictly smaller.
            if (_freeSize <= ContextService.configure.Size)
            {
                MessageBox.Show("磁盘空间不足，请重新选择安装位置", "提示");
                return;
            }

            try
            {
                // Checks ContextService.SetupPath, the value the SetupPath getter returns after
                // remapping; an exception from the check is shown and also stops the install.
                if (!PathHelper.FilePathRight(ContextService.SetupPath))
                {
                    MessageBox.Show("请输入正确的存储路径","提示");
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误");
                return;
            }
            //文件系统检查————开始
            if (Process.GetProcessesByName("WriteBoardFormApp").Length > 0)
            {
                MessageBox.Show(string.Format("{0}{1}", ContextService.configure.ShortcutName, LocalizationService.GetThemeRes("InUse")));
                return;
            }
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_exeName)).Length > 0)
            {
                MessageBox.Show(string.Format("{0}{1}", ContextService.configure.ShortcutName, LocalizationService.GetThemeRes("InUse")));
                return;
            }
            // Kills every browser subprocess before any files are touched, so none of them is
            // running during the busy check and the delete below.
            KillBrowser();//杀掉浏览器进程
            Log.Write(Log.LogType.INFO, "StartSetupExcute```````````");
            // Reset here so the check after clearing counts only errors logged by the uninstall
            // and the delete during this click.
            Log.ErrorCount = 0;//每次安装按钮的时候设置 错误数为

            //继续安装，如果安装目录已经被占用，
            if (UnInstallOldProductServer.DeleteOldProduct())
            {
                Log.Write(Log.LogType.INFO, "已卸载旧版安装程序");
            }
            Log.Write(Log.LogType.INFO, "清空安装目录```````````");
            // The existence test looks at ProgramDirectoryName under SetupPath, but the delete
            // removes SetupPath itself, and path is then created again empty.
            var path = SetupPath + "\\" + ContextService.configure.ProgramDirectoryName;
            if (Directory.Exists(path))
            {
                // The busy check covers all of SetupPath (which already ends in ModuleName), since
                // that whole folder is deleted below.
                if (FileUtils.IsDirUsing(SetupPath))
                {
                    MessageBox.Show("安装目录中文件被占用，请关闭后再进行安装!", "提示");
                    return;
                }
                //一个头疼的问题目动盘删除目录文件竟然黑窗闪烁
                FileUtils.DeleteDir(SetupPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            // Any error logged while uninstalling or deleting blocks the move to the install page
            // and shows the InstallErr text.
            if (Log.ErrorCount > 0)
            {
                Log.Write(Log.LogType.FATAL, "清空安装目录失败");
                System.Windows.MessageBox.Show(LocalizationService.GetThemeRes("InstallErr").ToString());
                return;
            }
            else
            {
                // Called without the second argument, unlike the cover path, which passes true.
                PanelChanged(ControlPanel.InstallPage);
            }
        }


        /// <summary>
        /// 判断360进程是否运行
        /// </summary>
        /// <returns></returns>
        private bool CheckIs360Run()
        {
            // Returns true when a process with either name is running; the constructor uses the
            // result to show the safety tip.
            var _360Safe = Process.GetProcessesByName("360Safe");
            var _360Tray = Process.GetProcessesByName("360Tray");

            if (_360Safe.Length > 0 || _360Tray.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 覆盖安装按钮点击事件
        /// </summary>
        public ICommand CoverSetup
        {
            get { return _CoverSetup ?? (_CoverSetup = new BaseCommand(CoverSetupEx)); }
        }

        /// <summary>
        /// GetFileNameWithoutExtension turns the configured exe name into the form
        /// GetProcessesByName expects, without ".exe"; every matching process is killed.
        /// </summary>
        private void KillBrowser()
        {
            var browser = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_cefBrowserName));//杀掉浏览器进程
            if (browser.Length > 0)
            {
                foreach (var p in browser)
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// 覆盖安装按钮点击事件
        /// </summary>
        public void CoverSetupEx()
        {
            // Clears the error flag, shows the checking notice and disables the cover button, so
            // no second worker can start while this one runs; the completion handler enables it
            // again only on failure.
            _checkError = false;
            CheckEveVisibility = Visibility.Visible;
            CoverEnabled = false;
            _bgCover = new BackgroundWorker();
            _bgCover.DoWork += _bgCover_DoWork;
            _bgCover.RunWorkerCompleted += _bgCover_RunWorkerCompleted;
            _bgCover.RunWorkerAsync();  
        }

        private void CheckEveCover()
        {
            //延迟10秒 等待files目录删除
            Thread.Sleep(10000);
            if (Process.GetProcessesByName("WriteBoardFormApp").Length > 0)
            {
                MessageBox.Show(string.Format("{0}{1}", ContextService.configure.ShortcutName, LocalizationService.GetThemeRes("InUse")));

                _checkError = true;
                return;
            }
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_exeName)).Length > 0)
            {
                MessageBox.Show(string.Format("{0}{1}", ContextService.configure.ShortcutName, LocalizationService.GetThemeRes("InUse")));
                _checkError = true;
                return;
            }
            KillBrowser();//杀掉浏览器进程
            // The busy check covers the whole SetupPath that the delete below removes; a module
            // folder is then recreated so the install page starts from an existing, empty folder.
            var path = SetupPath + "\\" + ContextService.configure.ModuleName;
            if (FileUtils.IsDirUsing(SetupPath))
            {
                MessageBox.Show("安装目录中文件被占用，请关闭后再进行安装!", "提示");
                _checkError = true;
                return;
            }
            // Reset just before the delete so that only errors logged by DeleteDir are counted.
            Log.ErrorCount = 0;
            FileUtils.DeleteDir(SetupPath);
            Thread.Sleep(200);
            // DeleteDir logs an error when some file could not be deleted; stop as the install
            // button does.
            if (Log.ErrorCount > 0)
            {
                MessageBox.Show(LocalizationService.GetThemeRes("InstallErr").ToString());
                _checkError = true;
                return;
            }
            // The module folder is created again under SetupPath, which was just deleted, so the
            // install page finds it present.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so the
        /// panel switch and property changes happen there.
        /// </summary>
        void _bgCover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception in CheckEveCover (e.g. killing a process that has exited) is a failure too.
            if (!_checkError && e.Error == null)
            {
                PanelChanged(ControlPanel.InstallPage, true);
            }
            else
            {
                // Hides the checking notice and enables the button again so the user can retry
                // after closing whatever blocked the check.
                CheckEveVisibility = Visibility.Collapsed;
                CoverEnabled = true;
            }
 
        }

        void _bgCover_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckEveCover();
        }





        /// <summary>
        /// 反注册试题导入
        /// </summary>
        private static void UnRegisterWordImport()
        {
            try
            {
                string installPath = ContextService.SetupPath + "\\" + ContextService.configure.ModuleName;
                string regWordIpmortPath = Path.Combine(installPath, "PaperImport");
                #region 32位
                regWordIpmortPath = Path.Combine(regWordIpmortPath, "X86");
                regWordIpmortPath = Path.Combine(regWordIpmortPath, "TWPaperImport_x86.dll");

                // A missing 32-bit dll returns at once, so the 64-bit step is skipped as well.
                if (!File.Exists(regWordIpmortPath))
                {
                    Log.Write(Log.LogType.INFO, "没有找到文件{0}", regWordIpmortPath, "注册试题导入");
                    return;
                }

                // The parent of the System folder is the Windows folder, for example
                // C:\Windows\System32 gives C:\Windows, so this looks in
                // C:\Windows\Microsoft.NET\Framework.
                if (Directory.Exists(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework"))
                {
                    foreach (var systemPath in new DirectoryInfo(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework").GetDirectories("v*"))
                    {
                        var cmd = Path.Combine(systemPath.FullName, "RegAsm.exe");
                        // The dll path is quoted so that spaces in the install folder stay one
                        // argument.
                        var arr = string.Format("\"{0}\"", regWordIpmortPath);
                        if (File.Exists(cmd))
                        {
                            Log.Write(Log.LogType.INFO, "{0}", RunCmd(cmd, arr + " /u"), "注册试题导入");
                        }
                    }
                }

                #endregion

                #region 64位

                // Starts again from installPath because the 32-bit steps overwrote
                // regWordIpmortPath.
                regWordIpmortPath = installPath + "\\PaperImport";
                regWordIpmortPath = Path.Combine(regWordIpmortPath, "X64");
                regWordIpmortPath = Path.Combine(regWordIpmortPath, "TWPaperImport_x64.dll");

                if (!File.Exists(regWordIpmortPath))
                {
                    Log.Write(Log.LogType.INFO, "没有找到文件{0}", regWordIpmortPath, "注册试题导入X64");
                    return;
                }
                if (Directory.Exists(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework64"))
                {
                    foreach (var systemPath in new DirectoryInfo(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework64").GetDirectories("v*"))
                    {
                        var cmd = Path.Combine(systemPath.FullName, "RegAsm.exe");
                        var arr = string.Format("\"{0}\"", regWordIpmortPath);
                        if (File.Exists(cmd))
                        {
                            Log.Write(Log.LogType.INFO, "{0}", RunCmd(cmd, arr + " /u"), "注册试题导入X64");

                            break;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("反注册试题导入错误！");
                Log.Write(Log.LogType.INFO, ex.StackTrace, "删除安装目录出错", ex.Message);
            }
        }

        /// <summary>
        /// Joins the executable and its arguments into one command line. On an exception it shows a
        /// message, logs the error and returns an empty string, so the caller still has a result to
        /// log.
        /// </summary>
        private static string RunCmd(string file, string cmd)
        {
            try
            {
                return CmdLineExecutionHelper.CmdLineExecution(file + " " + cmd, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("反注册试题导入错误2！");
                Log.Write(Log.LogType.INFO, ex.StackTrace, "删除安装目录出错", ex.Message);
                return "";
            }

        }

        



        /// <summary>
        /// 恢复默认安装路径按钮命令
        /// </summary>
        public ICommand RecoverDefaultPath
        {
            get { return _recoverDefaultPath ?? (_recoverDefaultPath = new BaseCommand(RecoverDefaultPathExcute)); }
        }

        /// <summary>
        /// 恢复默认安装路径
        /// </summary>
        private void RecoverDefaultPathExcute()
        {
            // Assigns through the SetupPath setter, so drive remapping and the free-space refresh
            // happen here too.
            SetupPath = ContextService.configure.DefultSetupPath + "\\" + ContextService.configure.ProductName + "\\" + ContextService.configure.ModuleName;
        }

        /// <summary>
        /// 选择文件安装路径目录按钮命令
        /// </summary>
        public ICommand ChangePath
        {
            get { return _changePath ?? (_changePath = new BaseCommand(ChangePathExcute)); }
        }

        /// <summary>
        /// 选择文件安装路径目录按扭事件
        /// </summary>
        private void ChangePathExcute()
        {
            // Each assignment to SetupPath below goes through its setter, so free space is
            // measured again after every step, not only at the end.
            var fbd = new FolderBrowserDialog();
            fbd.Description =LocalizationService.GetThemeRes("BrowseFolder").ToString();
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                SetupPath = fbd.SelectedPath;
                // Appends ProductName and ModuleName only when they are missing, matched as
                // ordinal substrings with a leading backslash. With ProductName P and ModuleName
                // M, choosing D:\Apps gives D:\Apps\P\M, and choosing D:\Apps\P gives D:\Apps\P\M.
                if (SetupPath.IndexOf("\\" + ContextService.configure.ProductName, StringComparison.Ordinal) == -1)
                {
                    SetupPath = SetupPath + "\\" + ContextService.configure.ProductName + "\\" + ContextService.configure.ModuleName;
                }
                else
                {
                    if (SetupPath.IndexOf("\\" + ContextService.configure.ModuleName, StringComparison.Ordinal) == -1)
                        SetupPath = SetupPath + "\\" + ContextService.configure.ModuleName;
                }

                // Choosing a drive root such as D:\ first yields D:\\P\M, because the selected
                // path already ends in a backslash; this collapses it to D:\P\M.
                SetupPath = SetupPath.Replace("\\\\", "\\");
            }
        }
        #endregion

    }
}
