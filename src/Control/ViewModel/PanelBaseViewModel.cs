using System;
using System.ComponentModel;

namespace Setup.Control.ViewModel
{
    /// <summary>
    /// 面板视图模型基类
    /// </summary>
    public class PanelBaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 切换面板事件，参数为目标面板和是否覆盖安装
        /// </summary>
        public static event Action<ControlPanel, bool> PanelSwitched;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 切换到指定面板
        /// </summary>
        protected void PanelChanged(ControlPanel panel, bool isCover = false)
        {
            // Static event: a call from any instance reaches every subscriber. With no subscribers
            // nothing happens. Handlers stay referenced until removed.
            PanelSwitched?.Invoke(panel, isCover);
        }
    }
}
