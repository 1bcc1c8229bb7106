/*
 * Enumerable COM interface declaring no members of its own, with Item marked as its default
 * member.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, DefaultMember("Item"), Guid("096CD559-0786-11D1-95FA-0080C78EE3BB"), TypeIdentifier]
    public interface XDocuments : IEnumerable
    {
    }
}
