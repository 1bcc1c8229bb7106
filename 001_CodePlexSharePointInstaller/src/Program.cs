/*
 * Command-line entry point that takes a verb and a package path, wraps the package in SpFxSolution
 * and refuses it with exit code 1 if it is not valid. "remove" removes the package at once;
 * "install" first requires the tenant app catalog to be on and then adds the package to it.
 * Success returns 0, and bad arguments, refusals or any exception return 1.
 */
namespace CodePlex.SharePointInstaller
{
    using System;

    internal static class Program
    {
        internal static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "install" && args[0] != "remove"))
            {
                Console.WriteLine("Usage: CodePlex.SharePointInstaller install|remove <package.sppkg>");
                return 1;
            }

            try
            {
                SpFxSolution solution = new SpFxSolution(args[1]);

                if (!solution.IsValid)
                {
                    Console.WriteLine("Not a valid SharePoint Framework package: " + args[1]);
                    return 1;
                }

                if (args[0] == "remove")
                {
                    solution.RemovePackage();
                    Console.WriteLine("Removed " + args[1]);
                    return 0;
                }

                // Only install checks the catalog; remove has already returned above.
                if (!solution.IsTenantCorporateCatalogOn())
                {
                    Console.WriteLine("The tenant app catalog is off");
                    return 1;
                }

                solution.AddPackageToAppCatalog();
                Console.WriteLine("Installed " + args[1]);
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure from the package or farm calls ends here as its message and exit
                // code 1.
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
