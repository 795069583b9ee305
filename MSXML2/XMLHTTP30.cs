/*
 * Lets new XMLHTTP30() create XMLHTTP30Class; the Guid matches XMLHTTP.
 */
namespace MSXML2
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("ED8C108D-4349-11D2-91A4-00C04F7969E8"), CoClass(typeof(XMLHTTP30Class))]
    public interface XMLHTTP30 : IXMLHTTPRequest
    {
    }
}
