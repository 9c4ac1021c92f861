/*
 * Holds the result of one update check for one application guid, filled from the server's XML
 * reply by GetApplicationUpdates. The root element's software-update-status child gives the
 * numeric status. Name, description and company come from the software-update-content element, and
 * each of its direct version children becomes an ApplicationSoftwarePackage, in document order.
 * UpdateDefined becomes true once any package has been added; the caller uses it to decide whether
 * there is anything to download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace privolio.UpdateSystem
{
    public class ApplicationSoftwareUpdate
    {
        /// <summary>
        /// Values mirror HTTP status codes. The number from the XML is cast straight to this enum,
        /// so a number not listed here is still stored.
        /// </summary>
        public enum ApplicationSoftwareUpdateStatus
        {
            E_OK = 200,
            E_BADREQUEST = 400,
            E_NOAUTHORIZATION = 401,
            E_FORBIDDEN = 403,
            E_NOTFOUND = 404,
            E_INTERNALERROR = 500,
            E_NOTIMPLEMENTED = 501,
            E_SERVICEUNAVAIBLE = 503
        }

        public ApplicationSoftwareUpdate(string guid)
        {
            this.guid = guid;
        }

        private string name = string.Empty;
        /// <summary>
        /// Nazwa aplikacji
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        private string guid;
        /// <summary>
        /// Globalny indetyfikator aplikacji
        /// </summary>
        public string Guid
        {
            get { return guid; }
        }


        /// <summary>
        /// Packages are only appended, so calling GetApplicationUpdates twice on one object lists
        /// each version twice.
        /// </summary>
        private List<ApplicationSoftwarePackage> packages = new List<ApplicationSoftwarePackage>();
        /// <summary>
        /// Pakiety aktualizacji
        /// </summary>
        public List<ApplicationSoftwarePackage> Packages
        {
            get { return packages; }
        }

        private ApplicationSoftwareUpdateStatus status = ApplicationSoftwareUpdateStatus.E_OK;
        /// <summary>
        /// Status wyszukiwania aktualizacji
        /// </summary>
        public ApplicationSoftwareUpdateStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        private string description = string.Empty;
        /// <summary>
        /// Opis zawartości aktualizacji
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
            }
        }

        private string company;
        public string Company
        {
            get
            {
                return company;
            }
            set
            {
                company = value;
            }
        }

        /// <summary>
        /// Each optional field keeps its previous value when its node is absent. A non-numeric
        /// status makes int.Parse throw. A missing software-update-content element throws
        /// InvalidOperationException carrying the status read so far.
        /// </summary>
        public void GetApplicationUpdates(XmlDocument document)
        {
            XmlNode root = document.DocumentElement;

            //server status
            string value;
            if (GetNodeValue(root, "software-update-status", out value))
            {
                status = (ApplicationSoftwareUpdateStatus)int.Parse(value);
            }

            //name
            if (GetNodeValue(root, "software-update-content/name", out value))
            {
                name = value;
            }

            //description
            if (GetNodeValue(root, "software-update-content/description", out value))
            {
                description = value;
            }

            //company 
            if (GetNodeValue(root, "software-update-content/company", out value))
            {
                company = value;
            }

            XmlNode content = root.SelectSingleNode("software-update-content");            
            if (content == null)
            {
                throw new InvalidOperationException(string.Format("Serwer nie zwrócił listy wersji, status {0}", status));
            }
            var updates =  from XmlNode node in content.ChildNodes
                           where node.Name.Equals("version")
                           select node;

            foreach (XmlNode version in updates)
            {
                ApplicationSoftwarePackage asi = new ApplicationSoftwarePackage();
                asi.Path = version.Attributes["path"].Value;
                asi.Version = new Version(version.Attributes["ver"].Value);
                asi.Size = int.Parse(version.Attributes["size"].Value);
                asi.Checksum = version.Attributes["md5"]?.Value;
                
                packages.Add(asi);
            }
        }

        /// <summary>
        /// Evaluates the XPath relative to root and returns the node's InnerText. When nothing
        /// matches, value is an empty string and the result is false.
        /// </summary>
        private bool GetNodeValue(XmlNode root, string xpath, out string value)
        {
            XmlNode node = root.SelectSingleNode(xpath);
            if (node != null)
            {
                value = node.InnerText;
                return true;
            }
            else
            {
                value = string.Empty;
                return false;
            }     
        }

        public bool UpdateDefined
        {
            get
            {
                return packages.Count > 0;
            }
        }
    }
}
