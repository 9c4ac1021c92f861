// Stand-in for the update server that the updater asks. It serves a folder of packages laid out as
// <folder>/<guid>/<version>/package.zip, with <folder>/<guid>/info.txt holding the application's
// name, description and company on its first three lines.
//   GET /Updates/index.php?guid=G&ver=V&limit=L  the update XML: G's versions newer than V, oldest
//                                                first, at most L, with size and md5 of each file
//   GET /Updates/<path>                          the package file at <path> in the folder
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace StubServers
{
    public class UpdateServer : StubServer
    {
        private readonly string folder;

        public UpdateServer(string folder, int port) : base(port)
        {
            this.folder = Path.GetFullPath(folder);
        }

        protected override void Handle(string path, NameValueCollection query, HttpListenerResponse response)
        {
            if (path == "/Updates/index.php")
            {
                SendText(response, 200, "text/xml", UpdateXml(query["guid"] ?? "", new Version(query["ver"]), int.Parse(query["limit"])));
                return;
            }
            string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path.Substring("/Updates/".Length))));
            if (path.StartsWith("/Updates/") && file.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(file))
            {
                Send(response, 200, "application/zip", File.ReadAllBytes(file));
            }
            else
            {
                SendText(response, 404, "text/plain", "not found");
            }
        }

        private string UpdateXml(string guid, Version current, int limit)
        {
            string appFolder = Path.Combine(folder, guid);
            bool known = guid.Length > 0 && guid.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && guid != ".." && Directory.Exists(appFolder);
            XElement content = new XElement("software-update-content");
            if (known)
            {
                string info = Path.Combine(appFolder, "info.txt");
                string[] lines = File.Exists(info) ? File.ReadAllLines(info) : new string[0];
                content.Add(new XElement("name", lines.ElementAtOrDefault(0) ?? ""),
                    new XElement("description", lines.ElementAtOrDefault(1) ?? ""),
                    new XElement("company", lines.ElementAtOrDefault(2) ?? ""));

                Version version;
                var newer = from dir in Directory.GetDirectories(appFolder)
                            where Version.TryParse(Path.GetFileName(dir), out version) && version > current
                                && File.Exists(Path.Combine(dir, "package.zip"))
                            orderby new Version(Path.GetFileName(dir))
                            select Path.GetFileName(dir);
                foreach (string ver in newer.Take(limit))
                {
                    string package = Path.Combine(appFolder, ver, "package.zip");
                    content.Add(new XElement("version",
                        new XAttribute("path", guid + "/" + ver + "/package.zip"),
                        new XAttribute("ver", ver),
                        new XAttribute("size", new FileInfo(package).Length),
                        new XAttribute("md5", Md5(package))));
                }
            }
            return new XElement("software-update",
                new XElement("software-update-status", known ? 200 : 404),
                content).ToString();
        }

        private static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
            }
        }
    }
}
