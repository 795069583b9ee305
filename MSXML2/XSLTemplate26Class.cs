/*
 * Declares a creatable COM XSL template coclass. Its one shown member, createProcessor, asks the
 * native template for a processor and returns it as an IXSLProcessor interface.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F5078F21-C551-11D3-89B9-0000F81FE221"), ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class XSLTemplate26Class : IXSLTemplate, XSLTemplate26
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IXSLProcessor createProcessor();
    }
}
