/*
 * Binds a third COM HTTP request coclass, identified by its own GUID, to managed code through
 * IXMLHTTPRequest. The runtime creates the native object on construction and routes each call to
 * it by dispatch ids 1 through 6. The ids must match the COM interface, or late-bound calls reach
 * the wrong member.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("F6D90F16-9C73-11D3-B32E-00C04F990BB4")]
    public class XMLHTTPClass : IXMLHTTPRequest, XMLHTTP
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void open([In, MarshalAs(UnmanagedType.BStr)] string bstrMethod, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In, MarshalAs(UnmanagedType.Struct), Optional] object varAsync, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrUser, [In, MarshalAs(UnmanagedType.Struct), Optional] object bstrPassword);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void setRequestHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string getResponseHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader);
        /// <summary>
        /// Returns all response headers together as one BSTR-marshaled string rather than as a
        /// collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getAllResponseHeaders();
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void send([Optional, In, MarshalAs(UnmanagedType.Struct)] object varBody);
        /// <summary>
        /// Cancels a request already started with send. Like send and open, it returns nothing, and
        /// any failure surfaces from the COM call.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void abort();
    }
}
