/*
 * Builds and reads CMS SignerInfo structures for DSTU 4145 signatures. SignerInfoFromDocumentHash
 * wraps a precomputed document hash and the current UTC time into signed attributes. It hands them
 * to SignerInfoFromSignedAttribute, which signs their DER encoding and takes the signer identifier
 * from the certificate. When a server and certificate are given, it also attaches a timestamp
 * token over the signature as an unsigned attribute. The static tables and OIDs filled in the
 * static constructor are shared by all methods. GetSignTime and IsSignerInfoHasTimeStamp read back
 * the attributes under the same OIDs, through DocumentFactory.
 */
using System;
using System.Collections;
using CmsFileFormat;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.DSTU;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using CYLEZO.GeneralUseLibrary;

namespace AppliedProtection
{
    /// <summary>
    /// Фабрика, яка створює об'єкти типу SignerInfo
    /// </summary>
    public static class SignerInfoFactory
    {
        #region Static Fields

        private static readonly DerObjectIdentifier contentTypeAttributeOid;

        private static readonly DerObjectIdentifier digestAttributeOid;

        /// <summary>
        /// Maps a signature algorithm OID string to the signer name passed to
        /// DSTUSignerUtilities.GetSigner; its keys are exactly the two OIDs GetEncOid can return.
        /// </summary>
        private static readonly Hashtable encryptionAlgs;

        private static readonly DerObjectIdentifier signingTimeAttrOid;

        private static readonly Hashtable digestAlgs;

        /// <summary>
        /// OID of the unsigned attribute that holds the timestamp token; it is written by
        /// SignerInfoFromSignedAttribute and looked up by GetSignTime and IsSignerInfoHasTimeStamp,
        /// so all three must agree on it.
        /// </summary>
        private static readonly DerObjectIdentifier timeStampOid;
        #endregion

        /// <summary>
        /// Runs once before the first use of the class, so the tables and OIDs are always filled
        /// before any public method reads them.
        /// </summary>
        static SignerInfoFactory()
        {
            encryptionAlgs = new Hashtable();
            digestAlgs = new Hashtable();
            encryptionAlgs.Add(DSTUObjectIdentifiers.Dstu4145WithGost34311PB.Id, "DSTU4145PB");
            encryptionAlgs.Add(DSTUObjectIdentifiers.Dstu4145WithGost34311ONB.Id, "DSTU4145ONB");
            digestAlgs.Add(DSTUObjectIdentifiers.Gost34311v1.Id, "GOST34311");

            //1.2.840.113549.1.9.3;  content type
            contentTypeAttributeOid = new DerObjectIdentifier("1.2.840.113549.1.9.3");
            //1.2.840.113549.1.9.4;  message digest атрибут кот. содержит в себе область дайджеста.
            digestAttributeOid = new DerObjectIdentifier("1.2.840.113549.1.9.4");
            timeStampOid = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14");
            //1.2.840.113549.1.9.5; signing time
            signingTimeAttrOid = new DerObjectIdentifier("1.2.840.113549.1.9.5");
        }

        #region Public Methods and Operators

        /// <summary>
        ///     Создание SignerInfo
        /// </summary>
        /// <param name="documentHash">хэш документа</param>
        /// <param name="privateKey">пара ключей подписчика</param>
        /// <param name="signerCertificate">сертификат подписчика</param>
        /// <param name="connectTSServer">адрес tsp-сервера</param>
        /// <param name="timeStampCert">сертификат tsp-сервера</param>
        /// <param name="policy">политика tsp-сервера. Если её нет, то null.</param>
        /// <returns>подписанные данные</returns>
        public static SignerInfo SignerInfoFromDocumentHash(
            byte[] documentHash,
            AsymmetricKeyParameter privateKey,
            byte[] signerCertificate, 
            string connectTSServer, 
            byte[] timeStampCert, 
            DerObjectIdentifier policy)
        {
            // Each attribute is a SEQUENCE of its OID and a SET of values; the hash bytes are
            // stored as given, with no check of their length or algorithm.
            var digestAttr = new DerSequence(new Asn1Encodable[] { digestAttributeOid, new DerSet(new DerOctetString(documentHash)) });
            // Signing time comes from the local clock at the moment of the call, encoded as
            // UTCTime.
            var signingTime = new DerSequence(new Asn1Encodable[] { signingTimeAttrOid, new DerSet(new DerUtcTime(DateTime.UtcNow)) });
            // The signature is later computed over this set's encoding and the same set is stored
            // in the SignerInfo, so it must not be rebuilt or re-encoded between the two.
            var signedAttributes = new DerSet(digestAttr, signingTime);
            return SignerInfoFromSignedAttribute(signedAttributes, privateKey, signerCertificate, connectTSServer, timeStampCert, policy);
        }

        /// <summary>
        ///     Создание SignerInfo
        /// </summary>
        /// <param name="privateKey">пара ключей подписчика</param>
        /// <param name="connectTSServer">адрес tsp-сервера</param>
        /// <param name="timeStampCert">сертификат tsp-сервера</param>
        /// <param name="signerCertificate">сертификат подписчика</param>
        /// <param name="signedAttributes">аттрибуты подписанного документа</param>
        /// <param name="policy">политика tsp-сервера. Если её нет, то null.</param>
        /// <returns>подписанные данные</returns>
        private static SignerInfo SignerInfoFromSignedAttribute(DerSet signedAttributes, 
            AsymmetricKeyParameter privateKey, 
            byte[] signerCertificate, 
            string connectTSServer, 
            byte[] timeStampCert,
            DerObjectIdentifier policy)
        {
            // Only DSTU private keys are handled; any other key type falls through to the
            // exception at the end.
            if (privateKey is DSTUPrivateKeyParameters)
            {
                X509Certificate cert;
                try
                {
                    // A parse failure is rethrown as a plain Exception whose message embeds the
                    // full text of the original error.
                    var parser = new X509CertificateParser();
                    cert = parser.ReadCertificate(signerCertificate);
                }
                catch (Exception e)
                {
                    throw new Exception(@"Помилка при розборі сертифіката підписувача! Помилка: " + e);
                }

                // The digest algorithm is fixed to GOST 34311, whatever key parameters are used.
                var digAlg = DSTUObjectIdentifiers.Gost34311v1.Id;
                var encAlg = GetEncOid(privateKey);

                // DigestAlgorithmIdentifier; цю пару треба кодувати
                var digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(digAlg), DerNull.Instance);

                // SignatureAlgorithmIdentifier; цю пару треба кодувати
                var digestEncryptionAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(encAlg), DerNull.Instance);

                // Підпис
                var attr = signedAttributes.GetEncoded();
                // The lookup cannot miss, because GetEncOid only returns the two OIDs registered
                // in the static constructor; e.g. Le parameters give the PB OID and the signer
                // name DSTU4145PB.
                var sig = DSTUSignerUtilities.GetSigner(encryptionAlgs[encAlg] as string);
                sig.Init(true, privateKey);
                // The signer receives the encoded attributes, not the document; the document is
                // bound to the signature only through the hash inside the digest attribute.
                sig.BlockUpdate(attr, 0, attr.Length);
                var signature = sig.GenerateSignature();
                var encDigest = new DerOctetString(signature);

                // Issuer and serial number are read from the re-parsed TBS part of the certificate
                // to build the IssuerAndSerialNumber identifier.
                var tbsCert = TbsCertificateStructure.GetInstance(
                    Asn1Object.FromByteArray(cert.GetTbsCertificate()));
                var issserAndSn = new IssuerAndSerialNumber(tbsCert.Issuer, tbsCert.SerialNumber.Value);

                // Stays null, so the SignerInfo has no unsigned attributes, unless both the server
                // address and its certificate are supplied; one without the other silently skips
                // timestamping.
                Asn1Set unsignedAttributes = null;
                if (connectTSServer != null && timeStampCert != null)
                {
                    // The timestamp request covers the raw signature bytes and carries no nonce;
                    // policy may be null, as the parameter docs allow.
                    var tsRequest = TimeStampFactory.CreateTimeStampRequestNoNonce(signature, policy);
                    var timeStamp = TimeStampFactory.GetTimeStamp(tsRequest, connectTSServer, timeStampCert);
                    // The returned token bytes are parsed back to ASN.1 so they can sit as the
                    // single value of the timestamp attribute.
                    var timeStampAttrValue = new DerSequence(new Asn1Encodable[] { timeStampOid, new DerSet(Asn1Object.FromByteArray(timeStamp)) });
                    unsignedAttributes = new DerSet(timeStampAttrValue);
                }

                // The SignerIdentifier is built from issuer and serial number rather than a key
                // identifier.
                var signerInfo = new SignerInfo(
                    new SignerIdentifier(issserAndSn), // issuerAndSerial
                    digestAlgorithm, // digestAlgId
                    signedAttributes, // authenticatedAttributes; атрибуты, которые ещё раз содержат хэш
                    digestEncryptionAlgorithm, // digestEncryptionAlgorithm;
                    encDigest, // encryptedDigest
                    unsignedAttributes); // unauthenticatedAttributes
                return signerInfo;
            }

            // The message names the runtime type of the rejected key, e.g. an
            // ECPrivateKeyParameters instance.
            throw new Exception(privateKey.GetType().Name + " не підтримується!");
        }

        /// <summary>
        ///     Создать SignerInfo из массива байтов
        /// </summary>
        /// <param name="encodedSignerInfo">массив байтов с SignerInfo</param>
        /// <returns>объект SignerInfo</returns>
        public static SignerInfo SignerInfoFromByteArray(byte[] encodedSignerInfo)
        {
            try
            {
                // Any failure, whether malformed DER or a structure that is not a SignerInfo,
                // surfaces as an ArgumentException.
                var signerInfo = SignerInfo.GetInstance(Asn1Object.FromByteArray(encodedSignerInfo));
                return signerInfo;
            }
            catch (Exception e)
            {
                throw new ArgumentException(@"Помилка при розборі даних підпису! Помилка: " + e);
            }
        }

        /// <summary>
        /// Получает время подписи. Сначала делается попытка открыть время подписи
        /// из неподписанных аттрибутов, в случае не удачи, пробует получить время из
        /// подписанных аттрибутов.
        /// </summary>
        /// <param name="signerInfo">SignerInfo из которого получаем время подписи</param>
        /// <returns>Возвращает время подписи или текущее время</returns>
        public static DateTime GetSignTime(this SignerInfo signerInfo)
        {
            // This is the fallback result: if neither attribute can be read, the caller gets the
            // time of this call, not an error.
            DateTime dateTime = DateTime.UtcNow;
            try
            {
                // The timestamp token's GenTime is preferred. Any exception here, such as a
                // missing attribute or an unparsable token, moves on to the signed signing-time
                // attribute.
                var v = DocumentFactory.GetUnauthAttributeValue(signerInfo, timeStampOid);
                var timeStamp = new CmsSignedData(v.GetEncoded());
                var t = new TimeStampToken(timeStamp);
                dateTime = t.TimeStampInfo.GenTime;
            }
            catch(Exception)
            {
                try
                {
                    // The cast requires a UTCTime value; another time type, or a missing
                    // attribute, throws and is swallowed, leaving the fallback time.
                    var time = (Asn1UtcTime)DocumentFactory.GetAuthAttributeValue(signerInfo, signingTimeAttrOid);
                    dateTime = time.ToDateTime();
                }
                catch (Exception)
                {
                }
            }
            return dateTime;
        }

        /// <summary>
        /// Проверяет, если ли в SignerInfo аттрибут "timestamp-response"
        /// </summary>
        /// <param name="signerInfo">объект SignerInfo</param>
        /// <returns>есть ли аттрибут "timestamp-response"</returns>
        public static bool IsSignerInfoHasTimeStamp(SignerInfo signerInfo)
        {
            try
            {
                // True only when the attribute is found with a non-null value; any exception
                // during lookup is reported as false.
                var v = DocumentFactory.GetUnauthAttributeValue(signerInfo, timeStampOid);
                return v != null;
            }
            catch (Exception)
            {
                return false;
            }
            
        }
        #endregion

        #region Methods

        private static string GetEncOid(AsymmetricKeyParameter key)
        {
            string oid;

            // Public DSTU keys are rejected next; every other key type goes to the else branch
            // exception.
            if (key is DSTUKeyParameters)
            {
                if (!key.IsPrivate)
                {
                    throw new Exception("Expected DSTU private key");
                }

                // Le parameter type selects the PB signature OID; every other parameter type
                // selects ONB.
                oid = ((DSTUKeyParameters)key).getParameters().ParametersType == ParametersType.Le
                       ? DSTUObjectIdentifiers.Dstu4145WithGost34311PB.Id
                       : DSTUObjectIdentifiers.Dstu4145WithGost34311ONB.Id;
            }
            else
            {
                throw new Exception(@"Unknown algorithm in CmsSignedGenerator.GetEncOid");
            }

            return oid;
        }

        #endregion

    }
}
