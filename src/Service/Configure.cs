namespace Setup.Service
{
    /// <summary>
    /// 安装配置，读自 Configure.xml
    /// </summary>
    public class Configure
    {
        public string ProductName { get; set; }

        public string ModuleName { get; set; }

        public string ProgramDirectoryName { get; set; }

        public string ShortcutName { get; set; }

        /// <summary>
        /// XmlSerializer maps elements by these property names, so renaming one also requires
        /// changing Configure.xml.
        /// </summary>
        public string DefultSetupPath { get; set; }

        /// <summary>
        /// 产品所需磁盘空间（字节）
        /// </summary>
        public long Size { get; set; }
    }
}
