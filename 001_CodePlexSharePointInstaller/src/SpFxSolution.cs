/*
 * Deploys and removes a SharePoint Framework app package through the farm's tenant app catalog.
 * The constructor loads the package file into memory and reads its product id from the manifest.
 * IsValid reports whether that id was found. AddPackageToAppCatalog uploads the package to the
 * catalog and marks the catalog item as deployed and enabled. RemovePackage uninstalls app
 * instances with that product id from readable sites, then deletes the package file from the
 * catalog. Each of these two methods closes the package stream after acting on a site, so one
 * instance serves one such call.
 */
namespace CodePlex.SharePointInstaller
{
    using System;
    
    using System.IO;
    using System.IO.Packaging;
    
    using System.Linq;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Marketplace.CorporateCuratedGallery;

    internal class SpFxSolution
    {
        SPCorporateCatalogUtils Utils { get; set; }

        internal SPFxPackage AppPackage { get; private set; }

        internal bool IsValid { get; private set; }

        /// <summary>
        /// When the path is empty or the file is missing, AppPackage stays null and IsValid stays
        /// false.
        /// </summary>
        internal SpFxSolution(string fileName)
        {
            this.Utils = new SPCorporateCatalogUtils();

            if (!string.IsNullOrEmpty(fileName))
            {
                FileInfo file = new FileInfo(fileName);

                if (file.Exists)
                {
                    this.AppPackage = GetPackage(fileName);
                    // The id is Guid.Empty only when the manifest has no ProductID attribute,
                    // because GetPackage leaves the id unset in that case.
                    this.IsValid = this.AppPackage.ProductId != Guid.Empty;
                }
            }
        }

        internal void AddPackageToAppCatalog()
        {
            // Only the first web application that has the tenant catalog turned on and has at
            // least one site is used, because the break below ends the loop.
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                if (this.Utils.IsTenantCorporateCatalogOn(webApplication))
                {
                    // Any site of the web application is enough as a starting point for finding
                    // the tenant catalog site.
                    var site = webApplication.Sites.FirstOrDefault();

                    if (site != null)
                    {
                        SPList catalog = GetAppCatalog(site.RootWeb);

                        // The file is stored under its bare name, so "C:\pkg\app.sppkg" becomes
                        // "app.sppkg". Overwrite is true, so uploading again replaces the existing
                        // package.
                        catalog.RootFolder.Files.Add(Path.GetFileName(this.AppPackage.FileName), this.AppPackage.Stream, true);

                        SPQuery query = new SPQuery();
                        // ToString("B") writes the id inside braces, which is the form this query
                        // matches against the AppProductID field.
                        query.Query = "<Where><Eq><FieldRef Name='AppProductID'/><Value Type='Text'>" + this.AppPackage.ProductId.ToString("B") + "</Value></Eq></Where>";

                        SPListItem solution = catalog.GetItems(query)[0];

                        // These fields mark the uploaded solution as deployed, current and
                        // enabled, with feature deployment not skipped.
                        solution["IsClientSideSolutionDeployed"] = true;
                        solution["IsClientSideSolutionCurrentVersionDeployed"] = true;
                        solution["SkipFeatureDeployment"] = false;
                        solution["IsDefaultAppMetadataLocale"] = true;
                        solution["IsAppPackageEnabled"] = true;

                        solution.Update();

                        // After the stream is closed, this instance cannot upload the package
                        // again.
                        this.AppPackage.Stream.Close();

                        break;
                    }
                }
            }
        }

        internal void RemovePackage()
        {
            if (this.AppPackage == null)
            {
                return;
            }

            // In this first pass every readable site has its app instances with this product id
            // uninstalled before the catalog file is removed below.
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                foreach (SPSite site in webApplication.Sites)
                {
                    // Sites whose root web cannot be read are skipped, but they are still
                    // disposed.
                    if (HasAccess(site))
                    {
                        var installed = site.RootWeb.GetAppInstancesByProductId(this.AppPackage.ProductId);

                        if (installed.Count > 0)
                        {
                            foreach (var item in installed)
                            {
                                item.Uninstall();
                            }
                        }
                    }

                    site.Dispose();
                }
            }

            // In this second pass the package file is deleted from the tenant catalog, which is
            // reached through the first web application that has any site.
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                var site = webApplication.Sites.FirstOrDefault();

                if (site != null)
                {
                    var catalog = GetAppCatalog(site.RootWeb);

                    var query = new SPQuery();
                    query.Query = "<Where><Eq><FieldRef Name='AppProductID'/><Value Type='Text'>" + this.AppPackage.ProductId.ToString("B") + "</Value></Eq></Where>";

                    if (catalog.GetItems(query).Count > 0)
                    {
                        var item = catalog.GetItems(query)[0];

                        item.File.Delete();
                    }

                    this.AppPackage.Stream.Close();
                    site.Dispose();

                    break;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any web application in the content service has the tenant
        /// catalog turned on.
        /// </summary>
        internal bool IsTenantCorporateCatalogOn()
        {
            bool result = false;

            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                if (this.Utils.IsTenantCorporateCatalogOn(webApplication))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private SPList GetAppCatalog(SPWeb web)
        {
            var tenantCorporateCatalog = this.Utils.GetTenantCorporateCatalogSite(web);

            // For a catalog site whose root web is at "/sites/apps", the list URL is
            // "/sites/apps/AppCatalog".
            string url = tenantCorporateCatalog.RootWeb.ServerRelativeUrl + "/AppCatalog";
            return tenantCorporateCatalog.RootWeb.GetList(url);
        }

        private SPFxPackage GetPackage(string fileName)
        {
            // The whole file is copied into memory so the package can be parsed here and uploaded
            // later without reading the file again.
            SPFxPackage package = new SPFxPackage { FileName = fileName, Stream = new MemoryStream() };

            byte[] bytes = System.IO.File.ReadAllBytes(fileName);

            // Write to the destination stream
            package.Stream.Write(bytes, 0, bytes.Length);

            // The in-memory bytes are opened as an Open Packaging Conventions package so that the
            // AppManifest.xml part can be read.
            using (Package spPackage = Package.Open(package.Stream, FileMode.Open, FileAccess.ReadWrite))
            {
                Uri partUri = PackUriHelper.CreatePartUri(new Uri("/AppManifest.xml", UriKind.Relative));

                PackagePart part = spPackage.GetPart(partUri);
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string manifest = reader.ReadToEnd();

                        // The id is found by plain text search rather than by parsing the XML. For
                        // ProductID="{...}", the value between the quotes is taken.
                        int index = manifest.IndexOf("ProductID=\"");
                        if (index > -1)
                        {
                            // 11 is the length of the searched text ProductID=", so index now
                            // points at the first character of the value.
                            index += 11;
                            int endIndex = manifest.IndexOf("\"", index);
                            package.ProductId = new Guid(manifest.Substring(index, endIndex - index));
                        }
                    }
                }
            }

            package.Stream.Seek(0, SeekOrigin.Begin);

            return package;
        }

        /// <summary>
        /// Reading the root web title works as an access check: any exception, not only
        /// UnauthorizedAccessException, makes this return false.
        /// </summary>
        private static bool HasAccess(SPSite site)
        {
            bool result = true;
            try
            {
                Console.WriteLine(site.RootWeb.Title);
            }
            catch (UnauthorizedAccessException)
            {
                result = false;
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }
    }
}
