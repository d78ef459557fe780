using System.Windows.Controls;

namespace Setup.Control.View
{
    /// <summary>
    /// 安装设置页
    /// </summary>
    public partial class SetupView : UserControl
    {
        public SetupView()
        {
            // Loads the XAML markup; controls are usable only after this call.
            InitializeComponent();
        }
    }
}
