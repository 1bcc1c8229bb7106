// Stand-in for Microsoft.SharePoint.Client.File and FileInformation (SharePoint's client library).
// Files are read and written under the context's host folder in SHAREPOINT_SITES.
using System.IO;

namespace Microsoft.SharePoint.Client
{
    public class File
    {
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            return new FileInformation { Stream = new MemoryStream(System.IO.File.ReadAllBytes(context.MapPath(serverRelativeUrl))) };
        }

        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            using (var file = new FileStream(context.MapPath(serverRelativeUrl), overwriteIfExists ? FileMode.Create : FileMode.CreateNew))
            {
                stream.CopyTo(file);
            }
        }
    }

    public class FileInformation
    {
        public Stream Stream { get; internal set; }
    }
}
