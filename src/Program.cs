/*
 * Prepares and runs a launcher: it makes sure an update configuration file exists, shows the
 * update dialog, then swaps in a staged config file and starts the main executable. Main calls
 * Create_UpdateListXml only when UpdateList.xml is missing, so an existing file is never replaced.
 * Create_UpdateListXml builds the default XML tree with its helper CreateNode. The config swap and
 * the launch both wait until the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace Lanvotix
{
    static class Program
    {
        /// <summary>
        /// Main reads this to choose between showing the update dialog and restarting an exited
        /// process.
        /// </summary>
        private static Process p;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string fileName = "UpdateList.xml";
            if (System.IO.File.Exists(fileName) == false)
                Create_UpdateListXml(fileName);
            // p is never assigned, so this branch is always taken.
            if (p == null)
            {
                AutoUpdate.FrmUpdate fr = new AutoUpdate.FrmUpdate();
                // ShowDialog blocks until the update form closes, so the file checks below see
                // whatever the updater left on disk.
                fr.ShowDialog();

                // SNLLTS.txt is treated as a staged replacement config, and it is deleted after
                // copying so the swap happens only once.
                if (System.IO.File.Exists("SNLLTS.txt"))
                {
                    // File.Copy without the overwrite flag throws if the target exists, so the old
                    // config has to be removed first.
                    if (System.IO.File.Exists("SNLLTS.exe.config"))
                        System.IO.File.Delete("SNLLTS.exe.config");
                    System.IO.File.Copy("SNLLTS.txt", "SNLLTS.exe.config");
                    System.IO.File.Delete("SNLLTS.txt");
                }

                // The launched program receives "Lanvotix" as its argument, and Main returns
                // without waiting for it.
                System.Diagnostics.Process.Start("SNLLTS.exe", "Lanvotix");
            }
            else
            {
                if (p.HasExited)
                    p.Start();
            }
        }

        /// <summary>
        /// 创建 UpdateList.xml 升级配置文件
        /// </summary>
        /// <param name="fileName">
        /// 文件名不能包含路径
        /// </param>
        private static void Create_UpdateListXml(string fileName)
        {
            // Main only calls this method when the file is absent, so this delete matters only for
            // other callers.
            if (System.IO.File.Exists(fileName))
                System.IO.File.Delete(fileName);

            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            System.Xml.XmlNode xmlnode = xmldoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmldoc.AppendChild(xmlnode);
            System.Xml.XmlNode root = xmldoc.CreateElement("AutoUpdater");
            xmldoc.AppendChild(root);
            System.Xml.XmlNode childDescription = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "Description", null);
            childDescription.InnerText = "Application atoUpdate";
            root.AppendChild(childDescription);
            System.Xml.XmlNode childUpdater = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "Updater", null);
            // The Updater element holds the update base Url and an empty LastUpdateTime.
            CreateNode(xmldoc, childUpdater, "Url", "https://updates.example/WebContainer/SNLLTS/");
            CreateNode(xmldoc, childUpdater, "LastUpdateTime", "");
            root.AppendChild(childUpdater);
            System.Xml.XmlNode childApplication = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "Application", null);
            System.Xml.XmlNode applicationId = xmldoc.CreateNode(System.Xml.XmlNodeType.Attribute, "applicationId", null);
            applicationId.Value = "AutoUpdate1";
            childApplication.Attributes.SetNamedItem(applicationId);
            CreateNode(xmldoc, childApplication, "EntryPoint", "AutoUpdate1.exe");
            CreateNode(xmldoc, childApplication, "Location", ".");
            CreateNode(xmldoc, childApplication, "Version", "1.0.0.0");
            root.AppendChild(childApplication);
            System.Xml.XmlNode childFile = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "Files", null);
            childFile.InnerText = string.Empty;
            root.AppendChild(childFile);
            try
            {
                // A failed save is only written to the console, so Main still goes on to show the
                // update dialog.
                xmldoc.Save(fileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Appends a child element with value as its text, and an empty value produces an empty
        /// element, as with LastUpdateTime.
        /// </summary>
        private static void CreateNode(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode parentNode, string name, string value)
        {
            System.Xml.XmlNode node = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, name, null);
            node.InnerText = value;
            parentNode.AppendChild(node);
        }

    }
}
