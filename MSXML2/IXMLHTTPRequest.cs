/*
 * Declares the COM dispatch interface of an HTTP request object. Each member is invoked through
 * IDispatch by its DispId. Strings cross as BSTRs and optional arguments as VARIANTs. As with any
 * XMLHttpRequest, open comes first, request headers are set before send, and response headers are
 * read after it.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("ED8C108D-4349-11D2-91A4-00C04F7969E8"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLHTTPRequest
    {
        /// <summary>
        /// An omitted optional argument reaches COM as a missing-parameter VARIANT rather than as
        /// null.
        /// </summary>
        [DispId(1)]
        void open([In, MarshalAs(UnmanagedType.BStr)] string bstrMethod, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varAsync, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrUser, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrPassword);
        [DispId(2)]
        void setRequestHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getResponseHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader);
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAllResponseHeaders();
        [DispId(5)]
        void send([In, Optional, MarshalAs(UnmanagedType.Struct)] object varBody);
        [DispId(6)]
        void abort();
    }
}
