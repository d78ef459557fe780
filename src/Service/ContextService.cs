using System;
using System.IO;
using System.Xml.Serialization;

namespace Setup.Service
{
    /// <summary>
    /// 安装上下文
    /// </summary>
    public static class ContextService
    {
        public static string SetupPath { get; set; }

        public static Configure configure { get; set; }

        /// <summary>
        /// 读取程序目录下的 Configure.xml，安装路径设为默认路径
        /// </summary>
        public static void LoadConfigure()
        {
            // If this throws, configure keeps its earlier value.
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configure.xml")))
            {
                configure = (Configure)new XmlSerializer(typeof(Configure)).Deserialize(stream);
            }
            // For example, "D:\Program Files" + "SampleProduct" + "Client" gives "D:\Program
            // Files\SampleProduct\Client".
            SetupPath = configure.DefultSetupPath + "\\" + configure.ProductName + "\\" + configure.ModuleName;
        }
    }
}
