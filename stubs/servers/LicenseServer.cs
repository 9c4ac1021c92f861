// Stand-in for the licence server. GET /net_config.xml answers the settings that the licence
// module reads: an <app id="..."> node for each application id it was given, holding the licence
// address. The licence request at that address is always refused (403): this stand-in never
// grants a licence.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StubServers
{
    public class LicenseServer : StubServer
    {
        private readonly IEnumerable<string> appIds;

        public LicenseServer(int port, IEnumerable<string> appIds) : base(port)
        {
            this.appIds = appIds.ToList();
        }

        protected override void Handle(string path, NameValueCollection query, HttpListenerResponse response)
        {
            if (path == "/net_config.xml")
            {
                SendText(response, 200, "text/xml", new XElement("config",
                    appIds.Select(id => new XElement("app", new XAttribute("id", id), BaseAddress + "license"))).ToString());
            }
            else
            {
                SendText(response, 403, "text/plain", "licence refused");
            }
        }
    }
}
