/*
 * Holds error details in the memory layout the COM side expects, so the field order and types must
 * not change.
 */
namespace MSXML2
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack=4, together with the uint fields and BSTR strings, fixes the offset of each field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct _xml_error
    {
        public uint _nLine;
        [MarshalAs(UnmanagedType.BStr)]
        public string _pchBuf;
        public uint _cchBuf;
        public uint _ich;
        [MarshalAs(UnmanagedType.BStr)]
        public string _pszFound;
        [MarshalAs(UnmanagedType.BStr)]
        public string _pszExpected;
        public uint _reserved1;
        public uint _reserved2;
    }
}
