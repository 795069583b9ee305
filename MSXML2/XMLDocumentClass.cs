/*
 * Declares a creatable COM document coclass, hidden from type browsers; its one shown method,
 * createElement, is forwarded by the runtime to the native object and returns the element through
 * IXMLElement2.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("CFC399AF-D876-11D0-9C10-00C04FC99C8E"), ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class XMLDocumentClass : IXMLDocument2, XMLDocument
    {
        /// <summary>
        /// vType and reserved are both marshaled as VARIANTs, and reserved may be left out.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern IXMLElement2 createElement([In, MarshalAs(UnmanagedType.Struct)] object vType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object reserved);
    }
}
