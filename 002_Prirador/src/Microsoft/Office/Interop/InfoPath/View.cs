/*
 * COM view interface with SwitchView, bound to dispatch ID 2, and Export; all their string
 * arguments are marshalled as BSTRs.
 */
namespace Microsoft.Office.Interop.InfoPath
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("096CD55D-0786-11D1-95FA-0080C78EE3BB"), TypeIdentifier]
    public interface View
    {
        [DispId(2)]
        void SwitchView([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
        void Export([In, MarshalAs(UnmanagedType.BStr)] string bstrURL, [In, MarshalAs(UnmanagedType.BStr)] string bstrFormat);
    }
}
