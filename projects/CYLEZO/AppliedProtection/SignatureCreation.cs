/*
 * Turns content into a DER-encoded DSTU SignerInfo and checks such a signature against a
 * certificate. CreateSignature builds the private key from the connection parameters, then passes
 * it to SignerInfoFactory along with the time-stamp server settings and policy. CheckSignature
 * works the other way, using a certificate's public key.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using CYLEZO.Options;
using Org.BouncyCastle.Tsp;

namespace AppliedProtection
{
    public static class SignatureCreation
    {
        public static byte[] CreateSignature(byte[] content, object nkiConnectParams, byte[] signerCertificate, string connectTSServer, byte[] timeStampCert, DerObjectIdentifier policy)
        {
            // Argument errors keep their exception type and get the original message appended, so
            // callers can still tell bad input apart. Every other failure is wrapped, with the
            // original kept as the inner exception.
            try
            {
                DSTUDomainParameters dstuParams = new DSTUDomainParameters(nkiConnectParams);
                AsymmetricKeyParameter privateKeyParam = new DSTUPrivateKeyParameters(dstuParams);
                Org.BouncyCastle.Asn1.Cms.SignerInfo SI = SignerInfoFactory.SignerInfoFromDocumentHash(content, privateKeyParam, signerCertificate, connectTSServer, timeStampCert,policy);
                byte[] EncodedSI = SI.GetEncoded();
                return EncodedSI;
            }
            catch (ArgumentException aex)
            {
                throw new ArgumentException("Виникла помилка під час формування підпису! " + aex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час формування підпису", ex);
            }
        }

        public static bool CheckSignature(byte[] data, Org.BouncyCastle.Asn1.Cms.SignerInfo signature, Org.BouncyCastle.X509.X509Certificate certificate)
        {
            // The verifier is picked by the algorithm OID stored in the SignerInfo and is fed the
            // whole data as given. A mismatch returns false, while an unknown algorithm or an
            // unusable key throws straight out of this method.
            ISigner verifier = DSTUSignerUtilities.GetSigner(signature.DigestEncryptionAlgorithm.Algorithm);
            verifier.Init(false, certificate.GetPublicKey());
            verifier.BlockUpdate(data, 0, data.Length);
            bool result = verifier.VerifySignature(signature.EncryptedDigest.GetOctets());
            return result;
        }
    }
}
