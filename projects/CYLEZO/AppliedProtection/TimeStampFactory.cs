/*
 * Hashes a message with GOST 34.311, wraps the hash in an RFC 3161 time-stamp request, posts it
 * over HTTP to a time-stamp server and returns the DER-encoded token only after checking it.
 * CreateTimeStampRequestNoNonce builds the request, GetTimeStamp sends and verifies it, and
 * GetTimeStampShortCut chains the two. GetTimeStamp checks its inputs before any network call. It
 * then reads the whole reply, matches it to the request, and verifies the token and its signers
 * against the caller-supplied server certificate. FindConstantName only turns a failure code into
 * a readable name for the error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using CYLEZO.Options;

namespace AppliedProtection
{
    public class TimeStampFactory
    {
        /// <summary>
        /// Substitution table given to GOST34311Digest for every hash made here; changing any byte
        /// changes every message imprint this class produces.
        /// </summary>
        public static byte[] sBoxDKE1 = { 0x8A, 0x09, 0xCD, 0x46, 0x9E, 0x6B, 0x74, 0xB5, 0x2F, 0x31, 0x13, 0xFC, 0x57,
                                            0xE0, 0xA8, 0xD2, 0x3F, 0x86, 0xD5, 0x98, 0x6E, 0xBB, 0xFA, 0x04, 0x2C,
                                            0x50, 0xC3, 0xA7, 0x42, 0xE9, 0x11, 0x7D, 0x2F, 0x88, 0x9E, 0x79, 0x57,
                                            0xF2, 0x00, 0xBD, 0xCC, 0x16, 0xD1, 0xE5, 0xAB, 0x34, 0x63, 0x4A, 0x13,
                                            0x28, 0x3B, 0xE5, 0x66, 0xD4, 0xBE, 0x8A, 0xF2, 0xAC, 0xC1, 0x57, 0x79,
                                            0x9F, 0x0D, 0x40 };

        /// <summary>
        /// Hashes the whole message and tags the digest with the DSTU Gost34311v1 OID and a NULL
        /// parameter. It adds a random nonce and certReq false, and includes the policy OID only
        /// when one is given.
        /// </summary>
        public static TimeStampReq CreateTimeStampRequestNoNonce(byte[] message, DerObjectIdentifier policy)
        {
            // Random.Next returns a non-negative int, so the nonce lies in 0 to int.MaxValue minus
            // one.
            Random rand = new Random();
            int nonce = rand.Next();
            var digest = new GOST34311Digest(sBoxDKE1);
            digest.BlockUpdate(message, 0, message.Length);
            // Sizing the buffer from GetDigestSize lets DoFinal write the complete hash at offset
            // zero.
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            string oid = Org.BouncyCastle.Asn1.DSTU.DSTUObjectIdentifiers.Gost34311v1.Id;
            DerObjectIdentifier algOid = new DerObjectIdentifier(oid);
            AlgorithmIdentifier algId = new AlgorithmIdentifier(algOid, DerNull.Instance);
            MessageImprint imprint = new MessageImprint(algId, hash);
            DerInteger nonceD = new DerInteger(nonce);
            // With certReq false the server need not embed its certificate, so GetTimeStamp
            // verifies with the certificate the caller passes in.
            DerBoolean certReq = DerBoolean.GetInstance(false);
            TimeStampReq tsReq = policy == null ? new TimeStampReq(imprint, null, nonceD, certReq, null) : new TimeStampReq(imprint, policy, nonceD, certReq, null);
            return tsReq;
        }

        #region TimeStamp

        /// <summary>
        /// Get timestamp from TimeStamp server.
        /// </summary>
        /// <param name="request">Request which is sending to the server.</param>
        /// <exception cref="ArgumentException">Содержимое полученного с сервера TimeStamp-а невалидно.</exception>
        public static byte[] GetTimeStamp(TimeStampReq request, string connectTSServer,
            byte[] timeStampCert)
        {
            // These DER bytes are both the POST body and the source of ContentLength.
            var encoded = request.GetDerEncoded();
            X509Certificate cert;

            // начинаем создавать запрос на подпись у сервера фиксации времени
           
                if (connectTSServer == null)
                    throw new ArgumentException("Неможливо отримати позначку часу! На сервері не вказано шлях до сервера фіксування часу.");

                // An empty array is rejected like null, before any request is sent.
                if (timeStampCert == null || timeStampCert.Length == 0)
                    throw new ArgumentException("Неможливо отримати позначку часу! Сертифікат сервера фіксування часу відсутній.");

                try
                {
                    cert = new X509CertificateParser().ReadCertificate(timeStampCert);
                }

                catch (Exception ex)
                {
                    // Parse failures are rethrown as ArgumentException with the parser error kept
                    // as the inner exception.
                    throw new ArgumentException("Неможливо отримати позначку часу! Cертифікат сервера фіксування часу пошкоджений.", ex);
                }

            var webRequest = (HttpWebRequest) WebRequest.Create(connectTSServer);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/timestamp-query";
                webRequest.ContentLength = encoded.Length;
                webRequest.Accept = "application/timestamp-reply";
                // Bypassing caches makes every call reach the server; a cached reply would carry
                // an earlier nonce and fail validation.
                webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                Stream tspOutput = webRequest.GetRequestStream();
                tspOutput.Write(encoded, 0, encoded.Length);
                tspOutput.Close();
                

            //получили ответ от сервера
                HttpWebResponse webTSResponse = (HttpWebResponse) webRequest.GetResponse();
                Stream tspIn = webTSResponse.GetResponseStream();
                StreamReader tspInReader = new StreamReader(tspIn);
                byte[] binarTSResponse;
                // ContentLength is -1 when the reply has no length header; then the stream is
                // copied to its end. Otherwise a buffer of the exact length is allocated and
                // filled by the loop below.
                if (webTSResponse.ContentLength < 0)
                {
                    // A reply without its length (chunked) is read to its end.
                    var response = new MemoryStream();
                    tspIn.CopyTo(response);
                    binarTSResponse = response.ToArray();
                }
                else binarTSResponse = new byte[webTSResponse.ContentLength];
                // Read may return fewer bytes than asked, so the loop advances offset; a 3000-byte
                // reply arriving as 1460 then 1540 bytes goes 0, 1460, 3000. After the copy path
                // the stream is drained, so the first Read returns 0 and the loop stops.
                int offset = 0;
                while (offset < binarTSResponse.Length)
                {
                    int read = tspIn.Read(binarTSResponse, offset, binarTSResponse.Length - offset);
                    if (read <= 0) break;
                    offset += read;
                }

                TimeStampResponse tsResponse;
                try
                {
                    tsResponse = new TimeStampResponse(binarTSResponse);

                    // Validate compares the reply with the original request, including its imprint
                    // and nonce. A parse error or a mismatch becomes a general Exception.
                    tsResponse.Validate(new TimeStampRequest(request));
                }
                catch (Exception e)
                {
                    throw new Exception("Отримана позначка часу некоректна", e);
                }
                finally
                {
                    // Runs whether parsing succeeded or not, so the response is closed on both
                    // paths.
                    webTSResponse.Close();
                    tspInReader.Close();
                }

                // Only the Granted status is accepted; every other status, GrantedWithMods
                // included, goes to the error branch.
                if (tsResponse.Status == (int) PkiStatus.Granted)
                {
                    TimeStampToken tst = tsResponse.TimeStampToken;
                    try
                    {
                        tst.Validate(cert);
                        CmsSignedDataParser tspResp = new CmsSignedDataParser(tsResponse.TimeStampToken.GetEncoded());
                        // The streaming parser must consume the signed content before
                        // GetSignerInfos can be read.
                        tspResp.GetSignedContent().Drain();
                        SignerInformationStore signerInfos = tspResp.GetSignerInfos();
                        var signerM0Certs = tspResp.GetCertificates();

                        IEnumerable<SignerInformation> iEnSI = signerInfos.GetSigners().Cast<SignerInformation>();

                        // Every signer must verify against the supplied certificate. If there are
                        // no signers, Any is false and this check passes.
                        if (iEnSI.Any(signer => !signer.Verify(cert)))
                        {
                            throw new Exception("Не пройдено перевірку підпису");
                        }

                        byte[] encodedTst = tsResponse.TimeStampToken.GetEncoded();
                        return encodedTst;
                    }
                    catch (Exception ex)
                    {
                        // Every failure in this block, including the signature failure above,
                        // reaches the caller as ArgumentException.
                        throw new ArgumentException("Отримана позначка часу невірна", ex);
                    }
                }
                else
                {
                    // failInfo can be null, and then the error-code part of the message is empty.
                    var failInfo = tsResponse.GetFailInfo();
                    throw new ArgumentException(
                        String.Format("Не вдалося отримати позначку часу. Статус відповіді: {0}, опис статуса: {1}, код помилки: {2}",
                        tsResponse.Status, tsResponse.GetStatusString(), failInfo != null ? FindConstantName(failInfo.GetType(), failInfo.IntValue) : null));
                }
        }

        /// <summary>
        /// Searches for constant value of type in a type
        /// </summary>
        /// <param name="containingType">Type that contains constant</param>
        /// <param name="value">Constant value</param>
        /// <returns>Constant name</returns>
        private static string FindConstantName<T>(Type containingType, T value)
        {
            // Uses reflection to return the name of the first public static field of exactly type
            // T whose value equals value, or null when none matches. For a type with a public int
            // constant equal to 4, a value of 4 returns that constant's name.
            return containingType.GetFields(BindingFlags.Static | BindingFlags.Public)
               .Where(fieldInfo => fieldInfo.FieldType == typeof (T) && 
                EqualityComparer<T>.Default.Equals(value, (T) fieldInfo.GetValue(null)))
               .Select(fieldInfo => fieldInfo.Name).FirstOrDefault();
        }


        /// <summary>
        /// Gets the time stamp shortcut.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="timeStampCert">The timeStampCert.</param>
        /// <param name="policy">The policy.</param>
        public static byte[] GetTimeStampShortCut(byte[] message,
                        string connectionString, byte[] timeStampCert, DerObjectIdentifier policy)
        {
            // The request built here carries the digest, nonce and policy that GetTimeStamp later
            // checks the reply against.
            TimeStampReq request = CreateTimeStampRequestNoNonce(message, policy);
            return GetTimeStamp(request, connectionString, timeStampCert);
        }
        #endregion
    }
}
