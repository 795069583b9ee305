/*
 * Exposes a COM HTTP request object to managed code. Constructing the class creates the coclass
 * named by the GUID below, and every call is forwarded through the runtime to the native object. A
 * request follows the usual sequence: open sets the method and URL, setRequestHeader adds headers,
 * send transmits, the header getters read the reply, and abort can cancel it.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F5078F1E-C551-11D3-89B9-0000F81FE221"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComImport]
    public class XMLHTTP26Class : IXMLHTTPRequest, XMLHTTP26
    {
        /// <summary>
        /// varAsync, bstrUser and bstrPassword are typed object and marshaled as VARIANTs despite
        /// their prefixes, and any of them may be omitted.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void open([In, MarshalAs(UnmanagedType.BStr)] string bstrMethod, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varAsync, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrUser, [In, MarshalAs(UnmanagedType.Struct), Optional] object bstrPassword);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void setRequestHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getResponseHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        public virtual extern string getAllResponseHeaders();
        /// <summary>
        /// varBody is marshaled as a VARIANT and may be left out for a request with no body.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void send([In, Optional, MarshalAs(UnmanagedType.Struct)] object varBody);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        public virtual extern void abort();
    }
}
