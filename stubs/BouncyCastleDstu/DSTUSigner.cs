// Stands in for the DSTU 4145 signer of the vendor's BouncyCastle fork, which its SignerUtilities
// and its certificate verification handed out for DSTU 4145 with GOST 34.311 (polynomial basis).
// A signature is the OCTET STRING 04 40 || r || s, r and s 32 bytes each, little-endian. It is made
// by the key carrier that the private key's parameters name (ModNki), over the GOST 34.311 digest
// (DKE No. 1 S-box) of the data, and checked with BouncyCastle's Dstu4145Signer over that digest.
// Other algorithms go to BouncyCastle. Built into CYLEZO.dll, beside the key carrier's code.
using System;
using System.Linq;
using AppliedProtection;
using EvdeLia;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.DSTU;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Security
{
    public static class DSTUSignerUtilities
    {
        private static readonly string[] Names = { "DSTU4145PB", DSTUObjectIdentifiers.Dstu4145WithGost34311PB.Id };

        public static ISigner GetSigner(string algorithm)
        {
            return Names.Contains(algorithm) ? new DSTUSigner() : SignerUtilities.GetSigner(algorithm);
        }

        public static ISigner GetSigner(DerObjectIdentifier algorithm)
        {
            return GetSigner(algorithm.Id);
        }
    }

    /// <summary>Certificate signatures checked with the issuer's key: DSTU 4145 here, others by BouncyCastle.</summary>
    public class DSTUVerifierFactoryProvider : IVerifierFactoryProvider
    {
        private readonly AsymmetricKeyParameter publicKey;

        public DSTUVerifierFactoryProvider(AsymmetricKeyParameter publicKey)
        {
            this.publicKey = publicKey;
        }

        public IVerifierFactory CreateVerifierFactory(object algorithmDetails)
        {
            var algorithm = (AlgorithmIdentifier)algorithmDetails;
            return algorithm.Algorithm.Equals(DSTUObjectIdentifiers.Dstu4145WithGost34311PB)
                ? (IVerifierFactory)new DSTUVerifierFactory(algorithm, publicKey)
                : new Asn1VerifierFactory(algorithm, publicKey);
        }

        private class DSTUVerifierFactory : IVerifierFactory
        {
            private readonly AlgorithmIdentifier algorithm;
            private readonly AsymmetricKeyParameter publicKey;

            public DSTUVerifierFactory(AlgorithmIdentifier algorithm, AsymmetricKeyParameter publicKey)
            {
                this.algorithm = algorithm;
                this.publicKey = publicKey;
            }

            public object AlgorithmDetails
            {
                get { return algorithm; }
            }

            public IStreamCalculator<IVerifier> CreateCalculator()
            {
                var signer = new DSTUSigner();
                signer.Init(false, publicKey);
                return new DefaultVerifierCalculator(signer);
            }
        }
    }

    internal class DSTUSigner : ISigner
    {
        private readonly IDigest digest = new GOST34311Digest(TimeStampFactory.sBoxDKE1);
        private readonly Dstu4145Signer signer = new Dstu4145Signer();
        private object nkiConnectParams;

        public string AlgorithmName
        {
            get { return "DSTU4145PB"; }
        }

        public void Init(bool forSigning, ICipherParameters parameters)
        {
            if (forSigning)
                nkiConnectParams = ((DSTUPrivateKeyParameters)parameters).getParameters().NkiConnectParams;
            else
                signer.Init(false, parameters);
            Reset();
        }

        public void Update(byte input)
        {
            digest.Update(input);
        }

        public void BlockUpdate(byte[] input, int inOff, int inLen)
        {
            digest.BlockUpdate(input, inOff, inLen);
        }

        public int GetMaxSignatureSize()
        {
            return 66;
        }

        /// <summary>
        /// The key carrier gives the OCTET STRING reversed (s r 40 04, big-endian); it is turned back.
        /// The NKI service's carrier (ServiceNKIProvider) gives r and s alone, which are wrapped.
        /// </summary>
        public byte[] GenerateSignature()
        {
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            byte[] signature = null;
            var error = ModNki.DO.SignHash(nkiConnectParams, hash, ref signature);
            if (!string.IsNullOrEmpty(error))
                throw new CryptoException(error);
            if (signature.Length == 64)
                return new DerOctetString(signature).GetEncoded();
            Array.Reverse(signature);
            return signature;
        }

        /// <summary>False for a signature that is not an OCTET STRING of r and s.</summary>
        public bool VerifySignature(byte[] signature)
        {
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            byte[] rs;
            try
            {
                rs = Asn1OctetString.GetInstance(signature).GetOctets();
            }
            catch (ArgumentException)
            {
                return false;
            }
            if (rs.Length != 64)
                return false;
            return signer.VerifySignature(hash, LittleEndian(rs, 0), LittleEndian(rs, 32));
        }

        public void Reset()
        {
            digest.Reset();
        }

        private static BigInteger LittleEndian(byte[] bytes, int offset)
        {
            return new BigInteger(1, bytes.Skip(offset).Take(32).Reverse().ToArray());
        }
    }
}
