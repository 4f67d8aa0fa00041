/*
 * Builds the test PKI with BouncyCastle: P-256 key pairs, X.509 v3 certificates signed with
 * SHA256withECDSA, and CMS signer infos with a chosen signing time. Tests call NewKey, pass the
 * pair to Issue to get a certificate, and then to Sign. The signer info that Sign returns is what
 * other tests encode for the message generator. The aliases pick the CMS Attribute, AttributeTable
 * and Time over types of the same name.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using Time = Org.BouncyCastle.Asn1.Cms.Time;

// One test at a time: Mono 6.8 now and then crashes (SIGSEGV in the runtime) when test classes
// start in parallel while another thread runs BouncyCastle's static initialisation.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CYLEZO.Tests
{
    /// <summary>Keys, certificates and CMS signer infos made for the tests (P-256, SHA-256).</summary>
    internal static class TestPki
    {
        /// <summary>
        /// A new SecureRandom on each call, so every key pair differs.
        /// </summary>
        public static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        /// <summary>Self-signed when no issuer is given; <paramref name="days"/> &lt; 0 gives an expired certificate.</summary>
        public static X509Certificate Issue(string subject, AsymmetricCipherKeyPair key, X509Certificate issuer = null,
            AsymmetricCipherKeyPair issuerKey = null, int days = 365, long serial = 1, string crlUrl = null,
            bool withKeyId = true, KeyPurposeID purpose = null)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(serial));
            generator.SetSubjectDN(new X509Name(subject));
            // Self-signed when there is no issuer: the issuer name equals the subject.
            generator.SetIssuerDN(issuer == null ? new X509Name(subject) : issuer.SubjectDN);
            // Starting 30 days back means a new certificate is valid at once; with days below
            // zero, NotAfter falls in the past and the certificate is expired.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-30));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(days));
            generator.SetPublicKey(key.Public);
            // The subject key identifier comes from the subject's own public key.
            if (withKeyId)
                generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(key.Public));
            // The authority key identifier comes from issuerKey, so it is present only when
            // issuerKey is given, and a self-signed certificate has none.
            if (issuerKey != null)
                generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false,
                    new AuthorityKeyIdentifier(X509ExtensionUtilities.CreateSubjectKeyIdentifier(issuerKey.Public).GetKeyIdentifier()));
            // One distribution point holding one URI.
            if (crlUrl != null)
                generator.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] {
                    new DistributionPoint(new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, crlUrl))), null, null) }));
            // Extended key usage is marked critical.
            if (purpose != null)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(purpose));
            // Signed with the issuer's private key when there is one, otherwise with the subject's
            // own.
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", (issuerKey ?? key).Private));
        }

        /// <summary>A detached CMS signature over <paramref name="data"/> with the given signing time.</summary>
        public static SignerInformation Sign(byte[] data, AsymmetricCipherKeyPair key, X509Certificate certificate, DateTime signingTime)
        {
            var generator = new CmsSignedDataGenerator();
            // Only the signing time is given; BouncyCastle's default table generator adds the
            // content type and the message digest.
            var signedAttributes = new AttributeTable(new Asn1EncodableVector(
                new Attribute(CmsAttributes.SigningTime, new DerSet(new Time(signingTime)))));
            generator.AddSigner(key.Private, certificate, CmsSignedGenerator.DigestSha256,
                new DefaultSignedAttributeTableGenerator(signedAttributes), null);
            // false leaves the data out of the signed data, so the signature is detached; First
            // takes the only signer.
            return generator.Generate(new CmsProcessableByteArray(data), false).GetSignerInfos().GetSigners().First();
        }
    }
}
