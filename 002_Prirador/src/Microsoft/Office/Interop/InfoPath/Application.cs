/*
 * COM application interface whose members all come from _Application2.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("096CD6BB-0786-11D1-95FA-0080C78EE3BB"), TypeIdentifier]
    public interface Application : _Application2
    {
    }
}
