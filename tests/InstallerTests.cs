/*
 * Runs the installer's Main end to end against a farm file in a fresh temporary folder named by
 * SHAREPOINT_FARM, with a small package built when each test starts. Each test writes the farm it
 * needs, calls Main with a verb and path, then checks the exit code, the console output or the
 * farm file Main saved.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using CodePlex.SharePointInstaller;
using Xunit;

public class InstallerTests
{
    /// <summary>
    /// Static, so the farm and package of every test in the class use the same product ID.
    /// </summary>
    private static readonly Guid ProductId = Guid.NewGuid();
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly string farmPath;
    private readonly string packagePath;

    public InstallerTests()
    {
        Directory.CreateDirectory(folder);
        farmPath = Path.Combine(folder, "farm.xml");
        packagePath = Path.Combine(folder, "sample.sppkg");
        Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farmPath);
        // System.IO.Packaging writes a zip, so the upload code can open it and read ProductID from
        // its AppManifest.xml part.
        using (Package package = Package.Open(packagePath, FileMode.Create))
        {
            PackagePart part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri("/AppManifest.xml", UriKind.Relative)), "text/xml");
            using (var writer = new StreamWriter(part.GetStream()))
            {
                writer.Write("<App xmlns=\"http://schemas.microsoft.com/sharepoint/2012/app/manifest\" Name=\"sample\" ProductID=\"" + ProductId.ToString("B") + "\" Version=\"1.0.0.0\"/>");
            }
        }
    }

    private void WriteFarm(string tenantAppCatalog, params XElement[] catalogItems)
    {
        string app = ProductId.ToString("B");
        // Three sites: the root holds the package's app, /sites/apps holds the catalog list and an
        // unrelated app, and /sites/closed holds the app but denies access. An empty
        // tenantAppCatalog turns the catalog off.
        new XElement("Farm", new XElement("WebApplication", new XAttribute("TenantAppCatalog", tenantAppCatalog),
            new XElement("Site", new XAttribute("Url", "/"), new XAttribute("Title", "Home"), new XElement("App", new XAttribute("ProductId", app))),
            new XElement("Site", new XAttribute("Url", "/sites/apps"), new XAttribute("Title", "Apps"),
                new XElement("App", new XAttribute("ProductId", Guid.NewGuid().ToString("B"))),
                new XElement("List", new XAttribute("Url", "/sites/apps/AppCatalog"), catalogItems)),
            new XElement("Site", new XAttribute("Url", "/sites/closed"), new XAttribute("Title", "Closed"), new XAttribute("Accessible", "false"),
                new XElement("App", new XAttribute("ProductId", app))))).Save(farmPath);
    }

    private XElement Farm
    {
        // Loaded fresh on each read, so it shows what Main last saved.
        get { return XElement.Load(farmPath); }
    }

    [Fact]
    public void InstallPutsThePackageInTheTenantAppCatalog()
    {
        WriteFarm("/sites/apps");

        Assert.Equal(0, Program.Main(new[] { "install", packagePath }));

        XElement item = Farm.Descendants("Item").Single();
        Assert.Equal(ProductId.ToString("B"), item.Attribute("AppProductID").Value);
        // These flags are expected on the catalog item after install, besides the product ID set
        // on upload.
        Assert.Equal("true", item.Attribute("IsClientSideSolutionDeployed").Value);
        Assert.Equal("true", item.Attribute("IsClientSideSolutionCurrentVersionDeployed").Value);
        Assert.Equal("false", item.Attribute("SkipFeatureDeployment").Value);
        Assert.Equal("true", item.Attribute("IsDefaultAppMetadataLocale").Value);
        Assert.Equal("true", item.Attribute("IsAppPackageEnabled").Value);
        Assert.NotEmpty(Convert.FromBase64String(item.Element("File").Value));
        Assert.Equal("sample.sppkg", item.Element("File").Attribute("Name").Value);
    }

    [Fact]
    public void InstallIsRefusedForAMissingPackageOrWhenTheCatalogIsOff()
    {
        TextWriter stdout = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        WriteFarm("/sites/apps");
        // A missing package is refused as not valid before the catalog is looked at.
        Assert.Equal(1, Program.Main(new[] { "install", Path.Combine(folder, "missing.sppkg") }));
        WriteFarm("");
        Assert.Equal(1, Program.Main(new[] { "install", packagePath }));
        Console.SetOut(stdout);

        // Two messages, plus an empty last piece left by the final newline.
        Assert.Equal(new[] { "Not a valid SharePoint Framework package: " + Path.Combine(folder, "missing.sppkg"), "The tenant app catalog is off", "" },
            output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        Assert.Empty(Farm.Descendants("Item"));
    }

    [Fact]
    public void RemoveUninstallsTheAppWhereAccessibleAndDeletesTheCatalogItem()
    {
        // The item's product ID is upper-case, so removal relies on the case-insensitive match in
        // GetItems.
        WriteFarm("/sites/apps", new XElement("Item", new XAttribute("AppProductID", ProductId.ToString("B").ToUpperInvariant()), new XElement("File", "UEs=")));

        Assert.Equal(0, Program.Main(new[] { "remove", packagePath }));

        var sites = Farm.Descendants("Site").ToList();
        // Only the root site's app is uninstalled: the apps site's app has another ID, and the
        // closed site's app stays while Main still returns 0.
        Assert.Empty(sites[0].Elements("App"));
        Assert.Single(sites[1].Elements("App"));
        Assert.Single(sites[2].Elements("App"));
        Assert.Empty(Farm.Descendants("Item"));
    }
}
