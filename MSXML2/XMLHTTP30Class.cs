/*
 * Wraps a creatable COM HTTP request coclass with the same six IXMLHTTPRequest members as the
 * other request classes in this namespace; only its class GUID differs. Constructing it creates
 * the native object. Each method is an extern stub that the runtime dispatches to COM, with
 * strings passed as BSTRs.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F5078F35-C551-11D3-89B9-0000F81FE221"), ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class XMLHTTP30Class : IXMLHTTPRequest, XMLHTTP30
    {
        /// <summary>
        /// Call open before setRequestHeader and send. The three optional arguments are VARIANTs,
        /// so any that are omitted reach the COM side as missing.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void open([In, MarshalAs(UnmanagedType.BStr)] string bstrMethod, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varAsync, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrUser, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrPassword);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void setRequestHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        /// <summary>
        /// Reads a single header of the reply, so it only has a meaningful value after send has
        /// received a response.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getResponseHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getAllResponseHeaders();
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void send([In, Optional, MarshalAs(UnmanagedType.Struct)] object varBody);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void abort();
    }
}
