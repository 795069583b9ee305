/*
 * A third creatable XSL template coclass in this namespace. Calling createProcessor on it routes
 * through the runtime to COM and returns the processor marshaled as an interface.
 */
namespace MSXML2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("2933BF94-7B36-11D2-B20E-00C04F983E60")]
    public class XSLTemplateClass : IXSLTemplate, XSLTemplate
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IXSLProcessor createProcessor();
    }
}
