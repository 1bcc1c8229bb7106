// Stand-in for Microsoft.SharePoint.Marketplace.CorporateCuratedGallery.SPCorporateCatalogUtils (SharePoint's server object model).
// A web application's tenant app catalog is the site named by its TenantAppCatalog attribute in the farm file; none: it is off.
namespace Microsoft.SharePoint.Marketplace.CorporateCuratedGallery
{
    using System.Linq;
    using Microsoft.SharePoint.Administration;

    public class SPCorporateCatalogUtils
    {
        public bool IsTenantCorporateCatalogOn(SPWebApplication webApplication)
        {
            return !string.IsNullOrEmpty((string)webApplication.Element.Attribute("TenantAppCatalog"));
        }

        public SPSite GetTenantCorporateCatalogSite(SPWeb web)
        {
            SPWebApplication webApplication = web.Site.WebApplication;
            return webApplication.Sites.FirstOrDefault(site => (string)site.Element.Attribute("Url") == (string)webApplication.Element.Attribute("TenantAppCatalog"));
        }
    }
}
