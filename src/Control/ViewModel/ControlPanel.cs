namespace Setup.Control.ViewModel
{
    /// <summary>
    /// 安装程序的面板
    /// </summary>
    public enum ControlPanel
    {
        /// <summary>
        /// The App handler shows identical content for either value.
        /// </summary>
        SetupPage,
        InstallPage
    }
}
