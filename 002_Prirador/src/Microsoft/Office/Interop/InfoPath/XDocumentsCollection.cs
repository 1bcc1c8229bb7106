/*
 * COM interface that declares nothing itself and extends XDocuments2.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("096CD647-0786-11D1-95FA-0080C78EE3BB"), TypeIdentifier]
    public interface XDocumentsCollection : XDocuments2
    {
    }
}
