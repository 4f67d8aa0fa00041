using System;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace CYLEZO.Tests
{
    /// <summary>EC keys and X.509 certificates (DER) for the services' tests; the client tests link this file.</summary>
    public static class TestCertificates
    {
        public static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 256));
            return generator.GenerateKeyPair();
        }

        /// <summary>A certificate of the subject's key, with its subject key identifier, signed with the issuer's key.</summary>
        public static byte[] Certificate(string issuer, string subject, AsymmetricKeyParameter publicKey, AsymmetricKeyParameter issuerKey)
        {
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificate.SetIssuerDN(new X509Name(issuer));
            certificate.SetSubjectDN(new X509Name(subject));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(60));
            certificate.SetPublicKey(publicKey);
            certificate.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(publicKey));
            return certificate.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", issuerKey)).GetEncoded();
        }
    }
}
