/*
 * Lets new XMLDocument() create an XMLDocumentClass COM object through CoClass.
 */
namespace MSXML2
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("2B8DE2FE-8D2D-11D1-B2FC-00C04FD915A9"), CoClass(typeof(XMLDocumentClass))]
    public interface XMLDocument : IXMLDocument2
    {
    }
}
