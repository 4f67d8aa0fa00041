// Makes cards for the key-carrier stand-in (pkcs11token.c): a DSTU 4145 CA on the standard curve
// m = 257 and the cards it issues, each a folder of the files the stand-in reads (key,
// certificate.der, id, pin). The CA's ca.cer goes into the server's PathCACertificate folder.
//   mono Pkcs11Token.exe <CA folder> <cards folder> <card name> <PIN> "<subject DN>" ["<CA's DN>"]
// makes the CA in its folder (ca.cer, ca.key) unless it is there, named "C=UA, O=CYLEZO, CN=Card CA"
// unless named, then the card, issued by the CA that ca.cer names. The tests use the same functions.
using System;
using System.IO;
using System.Linq;
using AppliedProtection;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.DSTU;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace Pkcs11Token
{
    public static class MakeCard
    {
        private static readonly DerObjectIdentifier Curve = new DerObjectIdentifier(UAObjectIdentifiers.dstu4145le.Id + ".2.6");

        public static void Main(string[] args)
        {
            if (args.Length != 5 && args.Length != 6)
            {
                Console.Error.WriteLine("mono Pkcs11Token.exe <CA folder> <cards folder> <card name> <PIN> \"<subject DN>\" [\"<CA's DN>\"]");
                Environment.Exit(3);
            }
            var caName = args.Length == 6 ? args[5] : "C=UA, O=CYLEZO, CN=Card CA";
            var caKeyFile = Path.Combine(args[0], "ca.key");
            if (!File.Exists(caKeyFile))
            {
                var ca = NewKey();
                Directory.CreateDirectory(args[0]);
                File.WriteAllBytes(Path.Combine(args[0], "ca.cer"), Certificate(caName, caName, ca.Public, ca.Private));
                File.WriteAllBytes(caKeyFile, ((ECPrivateKeyParameters)ca.Private).D.ToByteArrayUnsigned());
            }
            caName = X509CertificateUtils.CreateCertificateByArray(File.ReadAllBytes(Path.Combine(args[0], "ca.cer"))).SubjectDN.ToString();
            var caKey = new ECPrivateKeyParameters(new BigInteger(1, File.ReadAllBytes(caKeyFile)), Dstu4145NamedCurves.GetByOid(Curve));
            var key = NewKey();
            Card(Path.Combine(args[1], args[2]), key, Certificate(caName, args[4], key.Public, caKey), args[3]);
        }

        /// <summary>A key pair of the curve, Q = −d·G as DSTU 4145 has it.</summary>
        public static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new Dstu4145KeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Dstu4145NamedCurves.GetByOid(Curve), new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// A certificate of the subject's key in DSTU's little-endian form, with its subject key
        /// identifier, signed with the issuer's key over GOST 34.311 (04 40 r s, little-endian).
        /// </summary>
        public static byte[] Certificate(string issuer, string subject, AsymmetricKeyParameter publicKey, AsymmetricKeyParameter issuerKey)
        {
            var key = Arrays.Reverse(Dstu4145PointEncoder.EncodePoint(((ECPublicKeyParameters)publicKey).Q));
            var info = new SubjectPublicKeyInfo(new AlgorithmIdentifier(UAObjectIdentifiers.dstu4145le, new Dstu4145Params(Curve)), new DerOctetString(key));
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificate.SetIssuerDN(new X509Name(issuer));
            certificate.SetSubjectDN(new X509Name(subject));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificate.SetSubjectPublicKeyInfo(info);
            certificate.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(info));
            return certificate.Generate(new SignatureFactory((ECPrivateKeyParameters)issuerKey)).GetEncoded();
        }

        /// <summary>The card's folder: its key, certificate, CKA_ID (the subject key identifier) and PIN.</summary>
        public static void Card(string folder, AsymmetricCipherKeyPair key, byte[] certificate, string pin)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "key"), ((ECPrivateKeyParameters)key.Private).D.ToByteArrayUnsigned());
            File.WriteAllBytes(Path.Combine(folder, "certificate.der"), certificate);
            File.WriteAllBytes(Path.Combine(folder, "id"), X509CertificateUtils.GetSubjectKeyIdentifier(certificate).KeyIdentifier);
            File.WriteAllText(Path.Combine(folder, "pin"), pin);
        }

        private class SignatureFactory : ISignatureFactory
        {
            private readonly ECPrivateKeyParameters key;

            public SignatureFactory(ECPrivateKeyParameters key)
            {
                this.key = key;
            }

            public object AlgorithmDetails
            {
                get { return new AlgorithmIdentifier(DSTUObjectIdentifiers.Dstu4145WithGost34311PB); }
            }

            public IStreamCalculator<IBlockResult> CreateCalculator()
            {
                return new Calculator(key);
            }

            private class Calculator : IStreamCalculator<IBlockResult>
            {
                private readonly ECPrivateKeyParameters key;
                private readonly MemoryStream data = new MemoryStream();

                public Calculator(ECPrivateKeyParameters key)
                {
                    this.key = key;
                }

                public Stream Stream
                {
                    get { return data; }
                }

                public IBlockResult GetResult()
                {
                    var digest = new GOST34311Digest(TimeStampFactory.sBoxDKE1);
                    var bytes = data.ToArray();
                    digest.BlockUpdate(bytes, 0, bytes.Length);
                    var hash = new byte[digest.GetDigestSize()];
                    digest.DoFinal(hash, 0);
                    var signer = new Dstu4145Signer();
                    signer.Init(true, new ParametersWithRandom(key, new SecureRandom()));
                    var signature = signer.GenerateSignature(hash).SelectMany(i => Arrays.Reverse(BigIntegers.AsUnsignedByteArray(32, i))).ToArray();
                    return new SimpleBlockResult(new DerOctetString(signature).GetEncoded());
                }
            }
        }
    }
}
