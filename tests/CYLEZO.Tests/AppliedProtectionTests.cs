using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppliedProtection;
using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using EvdeLia;
using IxdeVio;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Pkcs11Token;
using Xunit;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace CYLEZO.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so classes that share this name
    /// cannot overwrite each other's configuration and revocation files in the base directory.
    /// </summary>
    [Collection("Files in the base directory")]
    public class AppliedProtectionTests : IDisposable
    {
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder name; the
        /// folder exists only once a test creates it.
        /// </summary>
        private readonly string caDirectory = Path.Combine(Path.GetTempPath(), "cylezo-ca-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// File.Delete does not throw on a missing file, but Directory.Delete does, so only the
        /// directories are checked first.
        /// </summary>
        public void Dispose()
        {
            File.Delete(Path.Combine(BaseDirectory, "Options.xml"));
            File.Delete(Path.Combine(BaseDirectory, "CrlList.xml"));
            if (Directory.Exists(Path.Combine(BaseDirectory, "Crl"))) Directory.Delete(Path.Combine(BaseDirectory, "Crl"), true);
            if (Directory.Exists(caDirectory)) Directory.Delete(caDirectory, true);
        }

        /// <summary>
        /// Port 0 makes the system choose a free port; stopping the probe releases it so an
        /// HttpListener can bind it next.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Answers each request with <paramref name="answer"/> of its body, in chunks, with no length given.</summary>
        private static HttpListener Serve(string prefix, Func<byte[], byte[]> answer)
        {
            // HttpListener prefixes must end with '/', which is why callers pass only the scheme,
            // host and port part.
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // A background thread does not keep the test process alive, and Stop makes GetContext
            // throw, which ends the loop through the empty catch.
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var request = new MemoryStream();
                        context.Request.InputStream.CopyTo(request);
                        var body = answer(request.ToArray());
                        // No ContentLength64 is set before writing, so the response is sent with
                        // chunked transfer encoding.
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void VerifyCertificateChecksChainValidityAndRevocationList()
        {
            var crlUrl = string.Format("http://127.0.0.1:{0}/ca.crl", FreePort());
            var caKey = TestPki.NewKey();
            var ca = TestPki.Issue("CN=Test CA,O=Test", caKey);
            // Every user certificate names crlUrl and gets a distinct serial, 2 to 6, so the
            // revocation list's entries match only the revoked and on-hold ones.
            Func<long, int, X509Certificate> user = (serial, days) =>
                TestPki.Issue("CN=User " + serial + ",O=Test", TestPki.NewKey(), ca, caKey, days, serial, crlUrl);
            var valid = user(2, 365);
            var revoked = user(3, 365);
            var onHold = user(4, 365);
            var expired = user(5, -2);
            var expiring = user(6, 5);
            var strangerKey = TestPki.NewKey();
            // This certificate's issuer is a second self-issued CA that is never written to
            // caDirectory, so its chain cannot reach a known root.
            var stranger = TestPki.Issue("CN=User 7,O=Test", TestPki.NewKey(), TestPki.Issue("CN=Other CA,O=Test", strangerKey), strangerKey);

            Directory.CreateDirectory(caDirectory);
            File.WriteAllBytes(Path.Combine(caDirectory, "ca.cer"), ca.GetEncoded());
            Directory.CreateDirectory(Path.Combine(BaseDirectory, "Crl"));
            // Removed so that no revocation list registered by an earlier test is carried into
            // this one.
            File.Delete(Path.Combine(BaseDirectory, "CrlList.xml"));
            new ServerOptions { PathCACertificate = caDirectory, UseCrl = true, CertOidsForChain = "CN, O" }.SaveConfig();

            var crlGenerator = new X509V2CrlGenerator();
            crlGenerator.SetIssuerDN(ca.SubjectDN);
            // The list is current from an hour ago until tomorrow, so it is valid at UtcNow.
            crlGenerator.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
            crlGenerator.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            // Entries are dated an hour back, which is why a check at UtcNow minus one day, before
            // the revocation, still passes.
            crlGenerator.AddCrlEntry(revoked.SerialNumber, DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise);
            crlGenerator.AddCrlEntry(onHold.SerialNumber, DateTime.UtcNow.AddHours(-1), CrlReason.CertificateHold);
            var crl = crlGenerator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", caKey.Private));

            // The revocation list address comes from the certificate; it is downloaded from the
            // loopback server as at the server's start.
            var listener = Serve(crlUrl.Substring(0, crlUrl.LastIndexOf('/') + 1), request => crl.GetEncoded());
            try
            {
                // The list's address is read from the valid certificate; downloading may finish
                // later, so the loop polls for up to 20 s until the revoked serial is known.
                CrlManager.CreateCrlList(new[] { valid });
                CrlManager.DownloadCrlFiles();
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (CrlManager.GetRevokedCertificate(revoked, DateTime.UtcNow) == null && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
            }
            finally
            {
                // The server stops before the checks, so the verifications below rely on the copy
                // already downloaded.
                listener.Stop();
            }

            X509CertificateUtils.VerifyCertificate(valid.GetEncoded(), true, DateTime.UtcNow);
            // Revocation and hold are told apart by their messages, both thrown as CrlException.
            var revokedError = Assert.Throws<CrlException>(() => X509CertificateUtils.VerifyCertificate(revoked.GetEncoded(), true, DateTime.UtcNow));
            Assert.Contains("списку відкликаних", revokedError.Message);
            Assert.Contains("заблоковано", Assert.Throws<CrlException>(() => X509CertificateUtils.VerifyCertificate(onHold.GetEncoded(), true, DateTime.UtcNow)).Message);
            // A signature made before the revocation still passes.
            X509CertificateUtils.VerifyCertificate(revoked.GetEncoded(), true, DateTime.UtcNow.AddDays(-1));

            // Assert.Throws requires the exact type, so expiry must raise a plain Exception rather
            // than a subclass.
            Assert.Contains("скінчився", Assert.Throws<Exception>(() => X509CertificateUtils.VerifyCertificate(expired.GetEncoded(), true, DateTime.UtcNow)).Message);
            // A certificate close to expiry is only a warning, raised as WarningException.
            Assert.Throws<WarningException>(() => X509CertificateUtils.VerifyCertificate(expiring.GetEncoded(), true, DateTime.UtcNow));
            var chainError = Assert.Throws<Exception>(() => X509CertificateUtils.VerifyCertificate(stranger.GetEncoded(), true, DateTime.UtcNow));
            // The missing-root message is carried by the inner exception, not the outer one.
            Assert.Contains("Не знайдено кореневого сертифіката", chainError.InnerException.Message);
        }

        [Fact]
        public void SubjectKeyIdentifierComesFromTheExtensionOrTheKey()
        {
            var key = TestPki.NewKey();
            var withExtension = TestPki.Issue("CN=A", key);
            // BouncyCastle computes this identifier as the SHA-1 of the public key bits, the value
            // both overloads must return.
            var expected = X509ExtensionUtilities.CreateSubjectKeyIdentifier(key.Public).GetKeyIdentifier();
            Assert.Equal(expected, X509CertificateUtils.GetSubjectKeyIdentifier(withExtension).KeyIdentifier);

            // Without the extension the identifier is the SHA-1 of the public key, the same value.
            var withoutExtension = TestPki.Issue("CN=B", key, withKeyId: false);
            var keyId = X509CertificateUtils.GetSubjectKeyIdentifier(withoutExtension.GetEncoded());
            Assert.Equal(expected, keyId.KeyIdentifier);
            // ToString is uppercase hex of the identifier bytes: bytes 0x0A, 0xFF give "0AFF".
            Assert.Equal(string.Concat(expected.Select(b => b.ToString("X2"))), keyId.ToString());

            Assert.Throws<IOException>(() => X509CertificateUtils.GetSubjectKeyIdentifier((X509Certificate)null));
        }

        [Fact]
        public void SignerInfoGivesSigningTimeAndTimestampAndItsSignatureChecks()
        {
            var key = TestPki.NewKey();
            var certificate = TestPki.Issue("CN=Signer", key);
            // A fixed UTC time lets the decoded signing time be compared exactly.
            var signingTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var signer = TestPki.Sign(Encoding.UTF8.GetBytes("document"), key, certificate, signingTime);

            // Encoding and parsing again checks that the factory reads the DER form, not the
            // in-memory object.
            var signerInfo = SignerInfoFactory.SignerInfoFromByteArray(signer.ToSignerInfo().GetEncoded());
            Assert.Equal(signingTime, signerInfo.GetSignTime());
            Assert.False(SignerInfoFactory.IsSignerInfoHasTimeStamp(signerInfo));
            // The signature covers the DER encoding of the authenticated attributes; a certificate
            // with another key must fail.
            Assert.True(SignatureCreation.CheckSignature(signerInfo.AuthenticatedAttributes.GetEncoded(), signerInfo, certificate));
            Assert.False(SignatureCreation.CheckSignature(signerInfo.AuthenticatedAttributes.GetEncoded(), signerInfo, TestPki.Issue("CN=Other", TestPki.NewKey())));

            // A timestamp, when present, gives the time instead of the signer's own clock.
            var tsaKey = TestPki.NewKey();
            var tsa = TestPki.Issue("CN=TSA", tsaKey, purpose: KeyPurposeID.id_kp_timeStamping);
            var stampTime = new DateTime(2024, 1, 2, 3, 10, 0, DateTimeKind.Utc);
            // The token stamps 32 zero bytes with serial 1; only its time matters here, six
            // minutes after the signing time so the two cannot be confused.
            var token = new TimeStampTokenGenerator(tsaKey.Private, tsa, TspAlgorithms.Sha256, "1.2.3")
                .Generate(new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha256, new byte[32]), BigInteger.One, stampTime);
            // The token's ContentInfo becomes the id-aa-signatureTimeStampToken unsigned
            // attribute, where the factory looks for it.
            var stamped = SignerInformation.ReplaceUnsignedAttributes(signer, new AttributeTable(new Asn1EncodableVector(
                new Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(token.ToCmsSignedData().ContentInfo)))));

            var stampedInfo = SignerInfoFactory.SignerInfoFromByteArray(stamped.ToSignerInfo().GetEncoded());
            Assert.True(SignerInfoFactory.IsSignerInfoHasTimeStamp(stampedInfo));
            Assert.Equal(stampTime, stampedInfo.GetSignTime());

            // A DER UTF8 string is not a SignerInfo, so parsing must fail with ArgumentException.
            Assert.Throws<ArgumentException>(() => SignerInfoFactory.SignerInfoFromByteArray(new DerUtf8String("no").GetEncoded()));
        }

        [Fact]
        public void CardSignatureIsValidAndRefusedForAnotherKeyOrADamagedOctetString()
        {
            // A card of the key carrier's stand-in, opened as the server opens its technical card.
            const string ca = "C=UA, O=CYLEZO, CN=Card CA";
            var caKey = MakeCard.NewKey();
            var key = MakeCard.NewKey();
            var certificate = MakeCard.Certificate(ca, "C=UA, O=Owner, CN=Signer", key.Public, caKey.Private);
            MakeCard.Card(Path.Combine(caDirectory, "signer"), key, certificate, "1234");
            Environment.SetEnvironmentVariable("CYLEZO_PKCS11_CARDS", caDirectory);
            // ProviderParams is static and shared, so it is saved here and restored in the finally
            // block.
            var saved = HighUsageServerVariable.ProviderParams;
            HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "PKCS#11", DeviceType = 0 };
            try
            {
                var nki = NKIProvider.GetNKIConnectParam();
                string device = null;
                // These NKI calls report success as an empty string; the card is found by the hex
                // of its id file.
                Assert.Equal("", ModNki.DO.GetDeviceNameFromCardUID(nki, HexEncoding.ToString(File.ReadAllBytes(Path.Combine(caDirectory, "signer", "id"))), ref device));
                ModNki.DO.OpenSession(ref nki, device);
                Assert.Equal("", ModNki.DO.CheckPin(ref nki, device, "1234", "test"));
                var hash = new byte[32];
                new Random().NextBytes(hash);

                // No timestamp server is given, so the signature carries no timestamp.
                var signerInfo = SignerInfoFactory.SignerInfoFromByteArray(SignatureCreation.CreateSignature(hash, nki, certificate, null, null, null));
                var signed = signerInfo.AuthenticatedAttributes.GetEncoded();
                var cardCertificate = X509CertificateUtils.CreateCertificateByArray(certificate);
                Assert.True(SignatureCreation.CheckSignature(signed, signerInfo, cardCertificate));
                Assert.False(SignatureCreation.CheckSignature(signed, signerInfo,
                    X509CertificateUtils.CreateCertificateByArray(MakeCard.Certificate(ca, "C=UA, O=Owner, CN=Other", MakeCard.NewKey().Public, caKey.Private))));

                var octets = signerInfo.EncryptedDigest.GetOctets();
                // One candidate is the digest truncated to 40 bytes; the other is rebuilt as the
                // bytes 4, 0x20 followed by the 32 bytes after the original's first two. Both must
                // be refused.
                foreach (var damaged in new[] { octets.Take(40).ToArray(), new byte[] { 4, 0x20 }.Concat(octets.Skip(2).Take(32)).ToArray() })
                    Assert.False(SignatureCreation.CheckSignature(signed, new Org.BouncyCastle.Asn1.Cms.SignerInfo(signerInfo.SignerID, signerInfo.DigestAlgorithm, signerInfo.AuthenticatedAttributes,
                        signerInfo.DigestEncryptionAlgorithm, new DerOctetString(damaged), null), cardCertificate));

                // With a time-stamp server, whose reply comes chunked, the signature carries its time stamp.
                const string policy = "1.2.804.2.1.1.1.2.3.1";
                var tsaKey = TestPki.NewKey();
                var tsa = TestPki.Issue("CN=TSA", tsaKey, purpose: KeyPurposeID.id_kp_timeStamping);
                var tsaUrl = string.Format("http://127.0.0.1:{0}/", FreePort());
                // Each request body is parsed as a timestamp request and answered with status 0
                // and a token over its imprint under the given policy.
                var listener = Serve(tsaUrl, request => new TimeStampResp(new PkiStatusInfo(0), new TimeStampTokenGenerator(tsaKey.Private, tsa, TspAlgorithms.Sha256, policy)
                    .Generate(new TimeStampRequest(request), BigInteger.One, DateTime.UtcNow).ToCmsSignedData().ContentInfo).GetEncoded());
                try
                {
                    // With a server address, its certificate and the policy, the created signature
                    // must carry a timestamp.
                    Assert.True(SignerInfoFactory.IsSignerInfoHasTimeStamp(SignerInfoFactory.SignerInfoFromByteArray(
                        SignatureCreation.CreateSignature(hash, nki, certificate, tsaUrl, tsa.GetEncoded(), new DerObjectIdentifier(policy)))));
                }
                finally
                {
                    listener.Stop();
                }
                ModNki.DO.CloseSession(ref nki);
            }
            finally
            {
                HighUsageServerVariable.ProviderParams = saved;
            }
        }

        [Fact]
        public void TimeStampRequestCarriesTheGost34311Imprint()
        {
            var message = Encoding.UTF8.GetBytes("signature value");
            var policy = new DerObjectIdentifier("1.2.804.2.1.1.1.2.3.1");
            // The request is built without a nonce.
            var request = TimeStampFactory.CreateTimeStampRequestNoNonce(message, policy);

            // The imprint is computed independently with GOST 34.311 and the same S-box to compare
            // with the request.
            var digest = new Gost34311(TimeStampFactory.sBoxDKE1, null);
            digest.Hash(message, message.Length);
            Assert.Equal("1.2.804.2.1.1.1.1.2.1", request.MessageImprint.HashAlgorithm.Algorithm.Id);
            Assert.Equal(digest.HashEnd(), request.MessageImprint.GetHashedMessage());
            Assert.Equal(policy, request.ReqPolicy);
            // The request does not ask for the server's certificate.
            Assert.False(request.CertReq.IsTrue);
            // A null policy leaves ReqPolicy unset.
            Assert.Null(TimeStampFactory.CreateTimeStampRequestNoNonce(message, null).ReqPolicy);
        }
    }
}
