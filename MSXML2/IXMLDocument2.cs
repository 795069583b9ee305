/*
 * Declares a COM document interface, called late-bound through IDispatch, whose createElement
 * takes VARIANT arguments and returns an element interface pointer.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2B8DE2FE-8D2D-11D1-B2FC-00C04FD915A9"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLDocument2
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IXMLElement2 createElement([In, MarshalAs(UnmanagedType.Struct)] object vType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object reserved);
    }
}
