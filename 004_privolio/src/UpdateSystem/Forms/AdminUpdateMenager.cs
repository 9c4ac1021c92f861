/*
 * On load, the form asks the update server for up to 100 packages matching the application guid
 * and version from the parsed arguments. It parses the XML reply into an ApplicationSoftwareUpdate
 * and fills the list with one row per package, newest version first. Failures are written to the
 * program log rather than shown to the user.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace privolio.UpdateSystem.Forms
{
    public partial class AdminUpdateMenager : Form
    {
        public AdminUpdateMenager(ArgsParser parser)
        {
            Arguments = parser;

            InitializeComponent();
        }

        /// <summary>
        /// Evaluated once, when the type initializes; the UPDATE_SERVER environment variable
        /// replaces the default base address.
        /// </summary>
        public static string UpdateServer = Environment.GetEnvironmentVariable("UPDATE_SERVER") ?? "https://updates.example/Updates";

        public ArgsParser Arguments { get; private set; }

        private void AdminUpdateMenager_Load(object sender, EventArgs e)
        {
            HttpWebRequest request = null;
            WebResponse response = null;

            try
            {
                // The guid and version come from Arguments; the package limit is fixed at 100.
                request = (HttpWebRequest)WebRequest.Create(string.Format(UpdateServer + "/index.php?guid={0}&ver={1}&limit={2}", 
                    Arguments.Guid, Arguments.Version, 100));

                response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                XmlDocument document = new XmlDocument();

                // A null stream leaves the list empty, and the finally block still releases the
                // request.
                if (stream == null)
                {
                    return;
                }

                document.Load(stream);

                ApplicationSoftwareUpdate update = new ApplicationSoftwareUpdate(Arguments.Guid);
                update.GetApplicationUpdates(document);

                if (update.UpdateDefined)
                {
                    ListViewItem item;

                    foreach (ApplicationSoftwarePackage package in 
                        update.Packages.OrderByDescending(x => x.Version).ToList())
                    {
                        // Row numbers follow the current item count, so three packages show as 1,
                        // 2 and 3, with the newest at 1.
                        item = new ListViewItem((lvAvaibleVersions.Items.Count + 1).ToString());
                        item.SubItems.Add(update.Name);
                        item.SubItems.Add(package.Version.ToString());
                        item.SubItems.Add(package.Size.ToString());
                        item.SubItems.Add(package.Checksum);
                        lvAvaibleVersions.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows added before a failure stay in the list.
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return.
                if (request != null)
                {
                    request.Abort();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }
}
