/*
 * Declares a COM interop view of an InfoPath document collection that adds an Open call, which
 * returns the opened document as an XDocument.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, DefaultMember("Item"), Guid("096CD647-0786-11D1-95FA-0080C78EE3BB"), TypeIdentifier]
    public interface XDocuments2 : XDocuments, IEnumerable
    {
        /// <summary>
        /// When omitted, dwBehavior defaults to 1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        XDocument Open([In, MarshalAs(UnmanagedType.Struct)] object varURI, [In] int dwBehavior = 1);
    }
}
