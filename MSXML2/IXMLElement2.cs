/*
 * Declares an empty COM dispatch interface for the element objects.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2B8DE2FF-8D2D-11D1-B2FC-00C04FD915A9"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLElement2
    {
    }
}
