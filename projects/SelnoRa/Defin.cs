namespace SelnoRa
{
    /// <summary>
    /// Standard CryptoAPI constants (WinCrypt.h) used by TalvivioProvider.
    /// </summary>
    internal static class Defin
    {
        internal const int PROV_RSA_FULL = 1;
        internal const int MAX_PATH = 260;
        internal const int PP_CONTAINER = 6;
        internal const int HP_HASHVAL = 2;
        internal const int KP_CERTIFICATE = 26;
        internal const int X509_ASN_ENCODING = 1;
    }
}
