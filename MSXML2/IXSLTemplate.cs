/*
 * Declares the COM dispatch interface of an XSL template, whose createProcessor, DispId 3, returns
 * a processor.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2933BF93-7B36-11D2-B20E-00C04F983E60"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXSLTemplate
    {
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXSLProcessor createProcessor();
    }
}
