// Stand-in for Microsoft.SharePoint.Administration.SPWebService and SPWebApplication (SharePoint's server object model).
// The farm is the XML file named by SHAREPOINT_FARM (see ../farm.xml), read afresh each time ContentService is read.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public class SPWebService
    {
        private readonly XDocument farm;

        private SPWebService(XDocument farm)
        {
            this.farm = farm;
        }

        public static SPWebService ContentService
        {
            get { return new SPWebService(XDocument.Load(Environment.GetEnvironmentVariable("SHAREPOINT_FARM"))); }
        }

        public List<SPWebApplication> WebApplications
        {
            get { return this.farm.Root.Elements("WebApplication").Select(element => new SPWebApplication(element)).ToList(); }
        }
    }

    public class SPWebApplication
    {
        internal SPWebApplication(XElement element)
        {
            this.Element = element;
        }

        internal XElement Element { get; private set; }

        public List<SPSite> Sites
        {
            get { return this.Element.Elements("Site").Select(element => new SPSite(this, element)).ToList(); }
        }

        // Every change is written back to the farm file at once.
        internal void Save()
        {
            this.Element.Document.Save(Environment.GetEnvironmentVariable("SHAREPOINT_FARM"));
        }
    }
}
