using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SelnoRa
{
    /// <summary>
    /// Stands in for the missing CryptoAPI wrapper class: declarations of the Windows functions
    /// (advapi32.dll, crypt32.dll) that TalvivioProvider calls, with the parameter types its calls
    /// use. They bind on Windows (with the named CSP installed), and on Linux to the stand-in
    /// stubs/CryptoApi through LD_LIBRARY_PATH.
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

        [DllImport("Kernel32.dll", EntryPoint = "FormatMessageA", CharSet = CharSet.Ansi)]
        private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr Arguments);

        /// <summary>
        /// The system's text for the error the last call above left, never empty (an empty
        /// string means success to the callers). Mono's Win32Exception knows no CryptoAPI or
        /// smart-card codes, so the text comes from FormatMessage (FROM_SYSTEM, IGNORE_INSERTS).
        /// </summary>
        internal static string getLastError()
        {
            int code = Marshal.GetLastWin32Error();
            var text = new StringBuilder(512);
            return string.Format("0x{0:X8}: {1}", code, FormatMessage(0x1200, IntPtr.Zero, code, 0, text, text.Capacity, IntPtr.Zero) > 0 ? text.ToString() : new Win32Exception(code).Message);
        }
    }
}
