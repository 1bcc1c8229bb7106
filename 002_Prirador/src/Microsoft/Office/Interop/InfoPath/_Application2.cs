/*
 * Extends the InfoPath application COM interface with the open-documents collection (dispatch ID
 * 3) and a Quit call whose force flag defaults to false.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("096CD6BB-0786-11D1-95FA-0080C78EE3BB"), DefaultMember("Name"), TypeIdentifier]
    public interface _Application2 : _Application
    {
        XDocumentsCollection XDocuments { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(8)]
        void Quit([In] bool bForce = false);
    }
}
