/*
 * Lets new XSLTemplate26() create XSLTemplate26Class; the Guid matches XSLTemplate.
 */
namespace MSXML2
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("2933BF93-7B36-11D2-B20E-00C04F983E60"), CoClass(typeof(XSLTemplate26Class))]
    public interface XSLTemplate26 : IXSLTemplate
    {
    }
}
