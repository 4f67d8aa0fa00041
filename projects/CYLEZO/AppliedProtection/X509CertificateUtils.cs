/*
 * Extracts key identifiers from X.509 certificates and verifies a user certificate before use.
 * VerifyCertificate parses the certificate and, if asked, builds its chain from the CA certificate
 * files in a configured folder. It then checks validity periods and, if configured, the revocation
 * list. Finally it raises a warning when expiry is near. Chain building is recursive: each step
 * looks for an issuer whose subject key identifier and chosen name attributes match the current
 * certificate, verifies the signature, and stops at a self-signed certificate.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Org.BouncyCastle.Utilities;
using CmsFileFormat;
using CYLEZO.Options;

namespace AppliedProtection
{
 
    public static class X509CertificateUtils
    { 
        /// <summary>
        /// Returns the SubjectKeyIdentifier of the certificate
        /// or creates it from the public key if the extension not defined
        /// </summary>
        /// <param name="certificate">Certificate to extract the subject identifier from</param>
        /// <returns>The subject identifier</returns>
        public static IKeyIdentifier GetSubjectKeyIdentifier(X509Certificate certificate)
        {
            try
            {
                // The extension value is an octet string that holds the DER-encoded identifier, so
                // it has to be decoded once more. Without the extension, an identifier is computed
                // from the certificate's public key info, so a result is produced either way.
                Asn1OctetString str = certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
                SubjectKeyIdentifier id = str != null ? 
                    SubjectKeyIdentifier.GetInstance(new Asn1InputStream(new MemoryStream(str.GetOctets())).ReadObject()) :
                    new SubjectKeyIdentifier(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(certificate.GetPublicKey()));
                return new BasicKeyIdentifier(id.GetKeyIdentifier());
            }
            catch (Exception ex)
            {
                // Every failure, whether a parsing error or an unsupported key, reaches callers as
                // an IOException.
                throw new IOException("Виникла помилка під час отримання ідентифікатора ключа сертифіката", ex);
            }
        }

        /// <summary>
        /// Returns the SubjectKeyIdentifier of the certificate
        /// or creates it from the public key if the extension not defined
        /// </summary>
        /// <param name="certificateContent">The encoded certificate content</param>
        /// <returns>The subject identifier</returns>
        public static IKeyIdentifier GetSubjectKeyIdentifier(byte[] certificateContent)
        {
            X509Certificate certificate = CreateCertificateByArray(certificateContent);
            return GetSubjectKeyIdentifier(certificate);
        }

        /// <summary>
        /// Creates a new X509 Certificate
        /// </summary>
        /// <param name="source">Encoded certificate content</param>
        /// <returns>New instance of Certificate</returns>
        public static X509Certificate CreateCertificateByArray(byte[] source)
        {
            // The parser reads the first certificate in the given bytes, in either DER or PEM
            // form.
            X509Certificate certificate = new X509CertificateParser().ReadCertificate(source);
            return certificate;
        }

        
        public static void VerifyCertificate(byte[] certificate, bool checkChain, DateTime checkDate)
        {
            // The server configuration supplies the CA folder, the name attributes used for
            // chaining, the revocation switch and the warning threshold. All of them are read once
            // per call.
            var config = ServerOptions.LoadConfig();
           
            X509Certificate decodedCert;
            try
            {
                decodedCert = CreateCertificateByArray(certificate);
                // The identifier itself is discarded. The call only makes sure one can be
                // obtained, so a certificate without usable key data is reported as an invalid
                // format.
                GetSubjectKeyIdentifier(decodedCert);
            }
            catch (Exception ex)
            {
                throw new Exception("Невірний формат сертифіката", ex);
            }
            // Without chain checking, only the user certificate goes through the period,
            // revocation and expiry steps below.
            var certChain = new List<X509Certificate> {decodedCert};
            if (checkChain)
            {
                var certStorePath = config.PathCACertificate;
                if (String.IsNullOrEmpty(certStorePath)) throw new ArgumentNullException(certStorePath, "Не налаштовано шлях до сертифіката зареєстрованої організації");

                try
                {
                    certChain = GetCertificateChain(decodedCert, certStorePath, config.CertOidsForChain);
                    // A chain of one means the user certificate was itself self-signed. This
                    // counts as missing root certificates and is rewrapped by the catch below
                    // together with any error from chain building.
                    if (certChain.Count < 2)
                        throw new Exception(String.Format("Не знайдено кореневих сертифікатів для сертифіката користувача '{0}'", new Subject(decodedCert.SubjectDN).SubjectCommonName));
                }
                catch (Exception ex)
                {
                    throw new Exception("Помилка при спробі побудувати ланцюг сертифікатів для сертифіката користувача", ex);
                }
            }

            // Certificates whose subject and issuer names are equivalent are skipped, so the
            // root's own dates are never checked. Periods are checked against the current time,
            // not against checkDate.
            certChain.Where(cert => !cert.SubjectDN.Equivalent(cert.IssuerDN)).ToList().ForEach(CheckCertValidityPeriod);

            if (config.UseCrl)
            {
                try
                {
                    // Only the user certificate is looked up in the revocation list, and it is
                    // checked as of checkDate.
                    var revokedCert = CrlManager.GetRevokedCertificate(decodedCert, checkDate);

                    // A certificate that is not on the list goes on to the expiry warning below, as one
                    // removed from the list (8) does.
                    var reason = revokedCert == null ? 8 : ((DerEnumerated)X509ExtensionUtilities.FromExtensionValue(revokedCert.GetExtensionValue(X509Extensions.ReasonCode))).Value.IntValue;

                    // Reason 6 gets a "blocked" message and every other listed reason a general
                    // "revoked" one. Both are CrlException, which the first catch passes through
                    // unchanged so callers can tell revocation apart from a failed lookup.
                    switch (reason)
                    {
                        case 6:
                            throw new CrlException(String.Format(
                                "Сертифікат користувача '{0}' заблоковано", new Subject(decodedCert.SubjectDN).SubjectCommonName));
                        case 8:
                            break;
                        default:
                            throw new CrlException(String.Format(
                                 "Сертифікат користувача '{0}' знаходиться в списку відкликаних сертифікатів", new Subject(decodedCert.SubjectDN).SubjectCommonName));
                    }
                }
                catch (CrlException) { throw; }
                catch (Exception ex)
                {
                    throw new Exception("Виникла помилка під час перевірки наявності сертифіката в списку відкликаних сертифікатів", ex);
                }
            }
            
            // Days counts whole days and truncates toward zero. For example, if the certificate
            // expires at the start of tomorrow and the time is now 15:00, the gap is 9 hours, so
            // daysDiff is 0 and a threshold of 0 already warns.
            var daysDiff = ((DateTime)decodedCert.NotAfter).Date.Subtract(DateTime.Now).Days;
            if (daysDiff <= config.CertExpireDaysWarning)
            {
                // Picks the Ukrainian plural of "day" from the last one and two digits. For
                // example, 21 gives день, 23 gives дні, and 13, 12 or 0 give днів.
                var day = daysDiff % 10;
                var tens = daysDiff % 100;
                String days;
                if (day == 1 && tens != 11) { days = "день"; }
                else if (day >= 2 && day < 5 && (tens < 12 || tens > 14)) { days = "дні"; }
                else { days = "днів"; }
                // The warning is the last step, so a caller catching WarningException knows every
                // earlier check passed.
                throw new System.ComponentModel.WarningException(string.Format("Термін дії сертифіката користувача {0} закінчується через {1} {2}.", new Subject(decodedCert.SubjectDN).SubjectCommonName, daysDiff, days));
            }
        }

        
        private static void CheckCertValidityPeriod(X509Certificate certificate)
        {
            // Only the date parts of the validity bounds are compared with the current time. A
            // certificate therefore counts as expired from the day after NotAfter and as started
            // from the start of its NotBefore day.
            if (((DateTime)certificate.NotAfter).Date < DateTime.Now) throw new Exception(String.Format(
                "Термін дії сертифіката з ім'ям суб'єкта '{0}' скінчився", new Subject(certificate.SubjectDN).SubjectCommonName));
            if (((DateTime)certificate.NotBefore).Date > DateTime.Now) throw new Exception(String.Format(
                "Термін дії сертифіката з ім'ям суб'єкта '{0}' ще не почався", new Subject(certificate.SubjectDN).SubjectCommonName));
        }

        private static List<X509Certificate> GetCertificateChain(X509Certificate x509Certificate, string certStorePath, string certChainOids)
        {
            // Only files directly in this folder with a crt, cer or der extension, in any case,
            // are read. A file that fails to parse aborts the whole chain build.
            var info = new DirectoryInfo(certStorePath);

            var certParser = new X509CertificateParser();
            Func<string, X509Certificate> readCertificate = fileName =>
            {
                var fileContent = File.ReadAllBytes(fileName);
                return certParser.ReadCertificate(fileContent);
            };

            var resultChain = new List<X509Certificate> { x509Certificate };
            var certStore = info.GetFiles()
                .Where(f => Regex.IsMatch(f.Extension, @"\.((crt)|(cer)|(der))$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                .Select(f => readCertificate(f.FullName))
                .ToList();

            // The chain list is extended in place, starting from the user certificate.
            BuildCertificateChain(resultChain, certStore, certChainOids);

            return resultChain;
        }

        /// <summary>
        /// Returns true when secondCert looks like the issuer of firstCert, so passing the same
        /// certificate twice tests whether it is self-signed. The key identifiers must match when
        /// firstCert carries an authority key identifier. The chosen name attributes must match in
        /// any order.
        /// </summary>
        private static bool CertificatesAreEqual(X509Certificate firstCert, X509Certificate secondCert, string certChainOids)
        {
            AuthorityKeyIdentifier authKeyIdentifier = null;
            Asn1OctetString authKeyStr = firstCert.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
            if (authKeyStr != null) authKeyIdentifier = AuthorityKeyIdentifier.GetInstance(Asn1Object.FromByteArray(authKeyStr.GetOctets()));

            IKeyIdentifier subjKeyIdentifier = GetSubjectKeyIdentifier(secondCert);

            // The issuer name of the first certificate is compared with the subject name of the
            // second, using only the attributes listed in the configuration.
            var issuerOids = GetOidValues(firstCert.IssuerDN, certChainOids);
            var subjectOids = GetOidValues(secondCert.SubjectDN, certChainOids);

            // порівняння за OID-ами імен
            return ((authKeyIdentifier == null || subjKeyIdentifier == null /* якщо не вказано ідентифікатори ключа в сертифікатах*/
                 || Arrays.AreEqual(authKeyIdentifier.GetKeyIdentifier(), subjKeyIdentifier.KeyIdentifier)/* - порівняння ідентифікованих ключів*/)
                && issuerOids.OrderBy(s => s).SequenceEqual(subjectOids.OrderBy(s => s))/* - порівняння значень імен сертифікатів*/);
        }

        /// <summary>
        /// Повертає список значень OID-ів імені сертифіката
        /// </summary>
        /// <param name="x509Name">X509Name для видобуття значення з ідентифікатора</param>
        /// <param name="certChainOids">Назви OID-ів для видобування</param>
        /// <returns>Перші знайдені значення для кожного OID-а</returns>
        private static List<string> GetOidValues(X509Name x509Name, string certChainOids)
        {
            // The configured list names public static fields of X509Name, separated by commas or
            // spaces. For "CN, O" the first CN and O values are returned. Output follows the field
            // order of X509Name, which is why callers sort before comparing.
            var oids = certChainOids.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var oidValues = typeof(X509Name)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(field => oids.Contains(field.Name))
                .Select(field =>
                {
                    var id = (DerObjectIdentifier)field.GetValue(null);
                    var values = x509Name.GetValueList(id);
                    // A missing attribute yields an empty string, so two names that both lack it
                    // still compare as equal. An empty list makes any two names match.
                    return (values.Count > 0) ? values[0].ToString() : string.Empty;
                })
                .ToList();

            return oidValues;
        }

        /// <param name="chain">Початкова ланцюжка, з якою працюємо</param>
        /// <param name="certStore">Сертифікати в системі (потенційні підписанти сертифікатів вказаних у <paramref name="chain"/>)</param>
        /// <param name="certChainOids">OID-и, по яким складаємо ланцюжку сертифікатів</param>
        private static void BuildCertificateChain(List<X509Certificate> chain, List<X509Certificate> certStore, string certChainOids)
        {
            X509Certificate issuer;
            var lastInChain = chain.Last();
            // Stopping at a self-signed certificate ends the recursion, and such a certificate is
            // never looked up in the store.
            if (CertificatesAreEqual(lastInChain, lastInChain, certChainOids)) return; // Якщо сертифікат самопідписаний, значить це кореневий центр сертифікації
            // The first certificate in the store that matches wins, even if a later one would also
            // pass the signature check.
            issuer = certStore
                .FirstOrDefault(cert => CertificatesAreEqual(lastInChain, cert, certChainOids));

            if (issuer == null) throw new Exception(String.Format(
                "Не знайдено кореневого сертифіката для сертифіката з ім'ям суб'єкта '{0}'", new Subject(lastInChain.SubjectDN).SubjectCommonName));

            try
            {
                // The issuer is added only after its public key verifies the current certificate's
                // DSTU signature. The recursion then continues from the issuer until a self-signed
                // one or a missing issuer ends it.
                lastInChain.Verify(new DSTUVerifierFactoryProvider(issuer.GetPublicKey()));
                chain.Add(issuer); // Add to the chain

                BuildCertificateChain(chain, certStore, certChainOids);
            }
            catch (InvalidKeyException invKeyEx)
            {
                // Only key and certificate exceptions are translated here, naming the issuer. Any
                // other exception travels up unchanged to VerifyCertificate, which wraps it.
                throw new Exception(String.Format(
                    "Сертифікат в послідовності з ім'ям суб'єкта '{0}' має невірний підпис", new Subject(issuer.SubjectDN).SubjectCommonName), invKeyEx);
            }
            catch (CertificateException ex)
            {
                throw new Exception(String.Format(
                    "Невірний сертифікат в послідовності (ім'я суб'єкта - '{0}')", new Subject(issuer.SubjectDN).SubjectCommonName), ex);
            }
        }
    }
}
