/*
 * Holds an app package loaded into memory: its product id, bytes and source file path.
 */
namespace CodePlex.SharePointInstaller
{
    using System;
    using System.IO;

    internal class SPFxPackage
    {
        public Guid ProductId { get; set; }

        public MemoryStream Stream { get; set; }

        public string FileName { get; set; }
    }
}
