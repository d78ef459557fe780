using System.Windows;
using System.Windows.Controls;
using Setup.Control.View;
using Setup.Control.ViewModel;
using Setup.Service;

namespace Setup
{
    /// <summary>
    /// 安装程序入口
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Must run before the window is built: the title reads configure.ShortcutName. It
            // throws if Configure.xml is missing or malformed.
            ContextService.LoadConfigure();
            var window = new Window
            {
                Title = ContextService.configure.ShortcutName + "安装",
                Width = 520,
                SizeToContent = SizeToContent.Height,
                Content = new SetupView { DataContext = new SetupViewModel() }
            };
            // 安装面板属于产品的其余部分，这里只显示安装目录和是否覆盖安装
            PanelBaseViewModel.PanelSwitched += (panel, isCover) =>
            {
                // Every switch, whatever the target panel, replaces the whole window content.
                window.Content = new TextBlock
                {
                    Margin = new Thickness(20),
                    Text = "安装目录：" + ContextService.SetupPath + (isCover ? "（覆盖安装）" : "")
                };
            };
            window.Show();
        }
    }
}
