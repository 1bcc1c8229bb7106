// Stand-in for the sites, webs, apps, lists, items and files of Microsoft.SharePoint (SharePoint's server object model),
// kept in the farm file: <Site Url Title [Accessible="false"]> holds <App ProductId/> and <List Url> with
// <Item Field="value"...><File Name>base64</File></Item>.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Site element of the farm document paired with its web application, whose Save writes that
    /// whole document back to the farm file.
    /// </summary>
    public class SPSite : IDisposable
    {
        internal SPSite(SPWebApplication webApplication, XElement element)
        {
            this.WebApplication = webApplication;
            this.Element = element;
        }

        internal SPWebApplication WebApplication { get; private set; }

        internal XElement Element { get; private set; }

        public SPWeb RootWeb
        {
            get
            {
                // The match is exact, so Accessible="false" denies access but "False" does not;
                // anyone reaching a web through RootWeb must expect UnauthorizedAccessException.
                if ((string)this.Element.Attribute("Accessible") == "false")
                {
                    throw new UnauthorizedAccessException("Access denied to " + this.Element.Attribute("Url").Value);
                }
                return new SPWeb(this);
            }
        }

        // The farm file holds no open handles, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Web over the same Site element: Title and ServerRelativeUrl are that site's Title and Url
    /// attributes, and its lists and apps are the site's child elements.
    /// </summary>
    public class SPWeb
    {
        internal SPWeb(SPSite site)
        {
            this.Site = site;
        }

        internal SPSite Site { get; private set; }

        public string Title
        {
            get { return (string)this.Site.Element.Attribute("Title"); }
        }

        public string ServerRelativeUrl
        {
            get { return (string)this.Site.Element.Attribute("Url"); }
        }

        public SPList GetList(string strUrl)
        {
            // Lists are matched by their full Url string exactly, for example
            // "/sites/apps/AppCatalog", and the first match wins.
            XElement list = this.Site.Element.Elements("List").FirstOrDefault(element => (string)element.Attribute("Url") == strUrl);
            if (list == null)
            {
                throw new FileNotFoundException("List not found: " + strUrl);
            }
            return new SPList(this.Site.WebApplication, list);
        }

        public List<SPAppInstance> GetAppInstancesByProductId(Guid productId)
        {
            // ProductId is parsed as a Guid, so braces and letter case do not matter when
            // comparing; an App element without ProductId makes the Guid constructor throw.
            return this.Site.Element.Elements("App")
                .Where(element => new Guid((string)element.Attribute("ProductId")) == productId)
                .Select(element => new SPAppInstance(this.Site.WebApplication, element)).ToList();
        }
    }

    public class SPAppInstance
    {
        private readonly SPWebApplication webApplication;
        private readonly XElement element;

        internal SPAppInstance(SPWebApplication webApplication, XElement element)
        {
            this.webApplication = webApplication;
            this.element = element;
        }

        /// <summary>
        /// Removes the App element from its site and saves the farm file at once.
        /// </summary>
        public void Uninstall()
        {
            this.element.Remove();
            this.webApplication.Save();
        }
    }

    public class SPList
    {
        private readonly SPWebApplication webApplication;
        private readonly XElement element;

        internal SPList(SPWebApplication webApplication, XElement element)
        {
            this.webApplication = webApplication;
            this.element = element;
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder { Files = new SPFileCollection(this) }; }
        }

        /// <summary>
        /// Understands one query shape: a root element with an Eq child holding FieldRef Name and
        /// Value. For Value "{ab}" on AppProductID, an item whose attribute is "{AB}" matches,
        /// because the comparison ignores case.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement eq = XElement.Parse(query.Query).Element("Eq");
            string field = (string)eq.Element("FieldRef").Attribute("Name");
            string value = (string)eq.Element("Value");
            return new SPListItemCollection(this.element.Elements("Item")
                .Where(item => string.Equals((string)item.Attribute(field), value, StringComparison.OrdinalIgnoreCase))
                .Select(item => new SPListItem(this.webApplication, item)).ToList());
        }

        // Uploading a package keeps its content and, as SharePoint does, gives its item the ProductID of its AppManifest.xml.
        // The catalog has no subfolders, so a name with a folder or drive in it is refused.
        internal SPFile AddFile(string name, Stream file, bool overwrite)
        {
            // Rejects any name containing a slash, backslash or colon, such as "sub/a.sppkg" or
            // "C:a.sppkg".
            if (name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
            {
                throw new ArgumentException("The URL '" + name + "' is invalid. It may refer to a nonexistent file or folder.");
            }
            // The stream is copied once into bytes, so the same content can be opened as a zip
            // below and stored as base64.
            MemoryStream content = new MemoryStream();
            file.CopyTo(content);
            byte[] bytes = content.ToArray();
            // An existing file is found by the Name of its item's File element; items without a
            // File child are skipped.
            XElement item = this.element.Elements("Item").FirstOrDefault(element => (string)element.Element("File")?.Attribute("Name") == name);
            // The refusal comes before anything is changed, so a duplicate without overwrite
            // leaves the farm file as it was.
            if (item != null && !overwrite)
            {
                throw new IOException("A file with the name " + name + " already exists.");
            }
            // With overwrite the matched item is reused, so its other attributes stay and only
            // AppProductID and the File element change.
            if (item == null)
            {
                item = new XElement("Item");
                this.element.Add(item);
            }
            // The package is read as a zip archive and must hold an AppManifest.xml entry at its
            // root.
            using (ZipArchive package = new ZipArchive(new MemoryStream(bytes)))
            using (Stream manifest = package.GetEntry("AppManifest.xml").Open())
            {
                // ProductID goes through Guid, so it is stored in the braced lowercase "B" form
                // whatever its form in the manifest.
                item.SetAttributeValue("AppProductID", new Guid((string)XDocument.Load(manifest).Root.Attribute("ProductID")).ToString("B"));
            }
            // SetElementValue replaces any earlier File content; the Name attribute is then set on
            // that same element.
            item.SetElementValue("File", Convert.ToBase64String(bytes));
            item.Element("File").SetAttributeValue("Name", name);
            this.webApplication.Save();
            return new SPFile(this.webApplication, item);
        }
    }

    public class SPFolder
    {
        public SPFileCollection Files { get; internal set; }
    }

    public class SPFileCollection
    {
        private readonly SPList list;

        internal SPFileCollection(SPList list)
        {
            this.list = list;
        }

        public SPFile Add(string urlOfFile, Stream file, bool overWrite)
        {
            return this.list.AddFile(urlOfFile, file, overWrite);
        }
    }

    /// <summary>
    /// A file is its list Item element, so deleting the file deletes the whole item with its
    /// fields.
    /// </summary>
    public class SPFile
    {
        private readonly SPWebApplication webApplication;
        private readonly XElement item;

        internal SPFile(SPWebApplication webApplication, XElement item)
        {
            this.webApplication = webApplication;
            this.item = item;
        }

        // In a document library the file and its item go together.
        public void Delete()
        {
            this.item.Remove();
            this.webApplication.Save();
        }
    }

    /// <summary>
    /// Query holds the XML that SPList.GetItems parses; it needs an Eq child under its root.
    /// </summary>
    public class SPQuery
    {
        public string Query { get; set; }
    }

    /// <summary>
    /// Read-only snapshot of the items matched when GetItems ran; later changes to the list do not
    /// add to it.
    /// </summary>
    public class SPListItemCollection
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return this.items[index]; }
        }
    }

    public class SPListItem
    {
        private readonly SPWebApplication webApplication;
        private readonly XElement element;

        internal SPListItem(SPWebApplication webApplication, XElement element)
        {
            this.webApplication = webApplication;
            this.element = element;
        }

        public object this[string fieldName]
        {
            // Yields a string, or null when the attribute is absent.
            get { return (string)this.element.Attribute(fieldName); }
            // SetAttributeValue stores the value as text, so true becomes "true", and a null value
            // removes the attribute.
            set { this.element.SetAttributeValue(fieldName, value); }
        }

        public SPFile File
        {
            get { return new SPFile(this.webApplication, this.element); }
        }

        /// <summary>
        /// The indexer changes only the in-memory document; this Save writes it, including any
        /// other unsaved change in the same document.
        /// </summary>
        public void Update()
        {
            this.webApplication.Save();
        }
    }
}
