/*
 * Binds a COM XSL template coclass by its own GUID. createProcessor, dispatch id 3, is forwarded
 * by the runtime and hands back an IXSLProcessor from the native template.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("F5078F36-C551-11D3-89B9-0000F81FE221"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class XSLTemplate30Class : IXSLTemplate, XSLTemplate30
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IXSLProcessor createProcessor();
    }
}
