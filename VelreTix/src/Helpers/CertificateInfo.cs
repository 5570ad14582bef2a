/*
 * Declares two structs whose fields mirror native certificate-context and key-provider records for
 * interop marshaling, so the field order and types must stay as written: the default sequential
 * layout maps each field to its native offset.
 */
using System;
using System.Runtime.InteropServices;

namespace VelreTix.Helpers
{
    public struct CertContext
    {
        public uint dwCertEncodingType;
        /// <summary>
        /// A pointer to cbCertEncoded bytes, read with Marshal.Copy.
        /// </summary>
        public IntPtr pbCertEncoded;
        public uint cbCertEncoded;
        public IntPtr pCertInfo;
        public IntPtr hCertStore;
    }

    struct CryptKeyProvInfo
    {
        /// <summary>
        /// Both string fields are marshaled as pointers to null-terminated UTF-16 text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszProvName;
        public uint dwProvType;
        public uint dwFlags;
        public uint cProvParam;
        public IntPtr rgProvParam;
        public uint dwKeySpec;
    }
}
