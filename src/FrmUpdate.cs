/*
 * Checks a server for a newer update list when the window first appears and downloads the files
 * that changed. The base URL comes from the local UpdateList.xml. If the server's LastUpdateTime
 * text differs, each file that is new or has a different Ver is downloaded into the working
 * directory. The server list then replaces the local one, and the form closes itself.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdate
{
    /// <summary>
    /// 升级窗体：按 UpdateList.xml 从服务器下载更新文件，完成后自行关闭
    /// </summary>
    public class FrmUpdate : Form
    {
        private ListBox lstFiles = new ListBox();
        private Label lblStatus = new Label();

        public FrmUpdate()
        {
            Text = "AutoUpdate";
            lstFiles.Dock = DockStyle.Fill;
            lblStatus.Dock = DockStyle.Bottom;
            Controls.Add(lstFiles);
            Controls.Add(lblStatus);
            // The work starts in Shown rather than in the constructor, so the window is on screen
            // before the downloads begin.
            Shown += FrmUpdate_Shown;
        }

        /// <summary>
        /// 服务器 LastUpdateTime 与本地不同时，下载 Ver 不同或本地没有的文件，再保存服务器的列表
        /// </summary>
        private void FrmUpdate_Shown(object sender, EventArgs e)
        {
            // Any failure is only written to the console; the local list is then not saved.
            try
            {
                XmlDocument local = new XmlDocument();
                local.Load("UpdateList.xml");
                // File names are appended directly to url, so the value must end with its path
                // separator.
                string url = local.SelectSingleNode("AutoUpdater/Updater/Url").InnerText;
                System.Net.WebClient client = new System.Net.WebClient();
                XmlDocument server = new XmlDocument();
                using (System.IO.Stream stream = client.OpenRead(url + "UpdateList.xml"))
                    server.Load(stream);
                string time = "AutoUpdater/Updater/LastUpdateTime";
                // This is a plain text comparison, so any difference in the timestamp string
                // triggers an update.
                if (server.SelectSingleNode(time).InnerText != local.SelectSingleNode(time).InnerText)
                {
                    foreach (XmlElement file in server.SelectNodes("AutoUpdater/Files/File"))
                    {
                        string name = file.GetAttribute("Name");
                        // old is null when the local list has no entry for this name, so the file
                        // is downloaded.
                        XmlElement old = (XmlElement)local.SelectSingleNode("AutoUpdater/Files/File[@Name='" + name + "']");
                        if (old != null && old.GetAttribute("Ver") == file.GetAttribute("Ver"))
                            continue;
                        lstFiles.Items.Add(name);
                        lblStatus.Text = name;
                        // The downloads run on the UI thread, so the form is repainted explicitly
                        // to show the current name.
                        Refresh();
                        client.DownloadFile(url + name, name);
                    }
                    // The local list is replaced only after every download has finished. After a
                    // failure, the next run still sees the old timestamp and tries again.
                    server.Save("UpdateList.xml");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Close();
        }
    }
}
