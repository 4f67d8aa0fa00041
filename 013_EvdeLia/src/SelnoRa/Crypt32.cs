using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SelnoRa
{
    /// <summary>
    /// Stands in for the missing CryptoAPI wrapper class: declarations of the Windows functions
    /// (advapi32.dll, crypt32.dll) that TalvivioProvider calls, with the parameter types its calls
    /// use. They bind only on Windows (with the named CSP installed); elsewhere the first call
    /// throws DllNotFoundException.
    /// </summary>
    internal static class Crypt32
    {
        /// <summary>
        /// Flag of CryptGetProvParam that restarts an enumeration (PP_CONTAINER) from its first item.
        /// </summary>
        internal const int CRYPT_FIRST = 1;

        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextA", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, int dwProvType, int dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptSetProvParam(IntPtr hProv, int dwParam, byte[] pbData, int dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool CryptGetProvParam(IntPtr hProv, int dwParam, StringBuilder pbData, ref int pdwDataLen, int dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptExportPublicKeyInfo(IntPtr hCryptProv, int dwKeySpec, int dwCertEncodingType, IntPtr pInfo, ref int pcbInfo);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptCreateHash(IntPtr hProv, int Algid, IntPtr hKey, int dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptSetHashParam(IntPtr hHash, int dwParam, byte[] pbData, int dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptHashData(IntPtr hHash, byte[] pbData, int dwDataLen, int dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptSignHashA", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool CryptSignHash(IntPtr hHash, int dwKeySpec, string sDescription, int dwFlags, byte[] pbSignature, ref int pdwSigLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGetUserKey(IntPtr hProv, int dwKeySpec, ref IntPtr phUserKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGetKeyParam(IntPtr hKey, int dwParam, byte[] pbData, ref int pdwDataLen, int dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptSetKeyParam(IntPtr hKey, int dwParam, byte[] pbData, int dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGenRandom(IntPtr hProv, int dwLen, byte[] pbBuffer);

        /// <summary>
        /// The system's text for the error the last call above left, never empty (an empty
        /// string means success to the callers).
        /// </summary>
        internal static string getLastError()
        {
            int code = Marshal.GetLastWin32Error();
            return string.Format("0x{0:X8}: {1}", code, new Win32Exception(code).Message);
        }
    }
}
