/*
 * Keeps an in-memory table of revoked certificate entries, filled from CRL files that are
 * downloaded from distribution point addresses, and answers revocation lookups from it.
 * CreateCrlList and AddCrlToList read those addresses from certificates and write them into an XML
 * list file. DownloadCrlFiles reads that file and, for each address, either loads the local copy
 * and schedules its refresh or starts an asynchronous HTTP download. The download runs
 * ResponseCallback and then ReadCallback, which write the body to disk; CreateCrlUpdateThread then
 * verifies the file, merges it into the table and sets a timer for the next update. Table updates
 * and lookups share one type-wide lock: MethodImplOptions.Synchronized on static methods locks the
 * same type object that CreateCrlWebRequest locks explicitly.
 */
namespace AppliedProtection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;

    using CmsFileFormat;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    using CYLEZO.GeneralUseLibrary;
    using CYLEZO.Options;

    /// <summary>
    /// Діспетчер відкликаних сертифікатів. Отримує і зберігає оновлений список відкликаних сертифікатів.
    /// </summary>
    public class CrlManager
    {
        #region Static Fields

        /// <summary>
        ///     Файл з адресами списків відкликаних сертифікатів
        /// </summary>
        protected static readonly string CrlListFile;

        /// <summary>
        ///     Папка збереження списків відкликаних сертифікатів
        /// </summary>
        protected static readonly string CrlDirectory;

        /// <summary>
        ///     Таймер прострочених списків відкликаних сертифікатів
        /// </summary>
        private static Timer timer;

        /// <summary>
        /// Таблиця списків відкликаних сертифікатів
        /// </summary>
        private static readonly Dictionary<string, Dictionary<BigInteger, List<X509CrlEntry>>> CrlHashTable;

        #endregion

        #region Constructors and Destructors

        static CrlManager()
        {
            // Read once, when the type is first used; later changes to PathCrl in the
            // configuration are not seen until the process restarts.
            CrlDirectory = ServerOptions.LoadConfig().PathCrl;
            // The address list lives in the application base directory, not in CrlDirectory with
            // the downloaded CRL files.
            CrlListFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrlList.xml");
            // The outer key is the issuer common name, compared case-sensitively by the default
            // comparer. The inner key is the serial number. Each list holds every distinct entry
            // seen for that serial across all loaded CRLs of that issuer.
            CrlHashTable = new Dictionary<string, Dictionary<BigInteger, List<X509CrlEntry>>>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Створює файл зі списком адрес списків відкликаних сертифікатів згідно поданої послідовності сертифікатів
        /// </summary>
        /// <param name="certificates">
        ///     Сертифікати
        /// </param>
        public static void CreateCrlList(IEnumerable<X509Certificate> certificates)
        {
            // The list is built only once; later certificates reach an existing file through
            // AddCrlToList instead.
            if (File.Exists(CrlListFile))
            {
                return;
            }

            var crlDocument = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"), 
                new XElement(
                    "crlList"));

            if (crlDocument.Root == null)
            {
                return;
            }

            // Addresses from all certificates are collected and deduplicated before anything is
            // written, so the file is saved in one step.
            AddElementsToCrlList(certificates, crlDocument);

            crlDocument.Save(CrlListFile);
        }

        /// <summary>
        ///     Додає до файлу зі списком адрес списків відкликаних сертифікатів список із сертифікату. Якщо файл зі списками не
        ///     існує - нічого не робить.
        /// </summary>
        /// <param name="certificate">
        ///     Сертифікат
        /// </param>
        public static void AddCrlToList(byte[] certificate)
        {
            // The reverse of CreateCrlList: this method only extends an existing file and never
            // creates one.
            if (!File.Exists(CrlListFile))
            {
                return;
            }

            var x509Certificate = X509CertificateUtils.CreateCertificateByArray(certificate);
            var issuerCn = new Subject(x509Certificate.IssuerDN).SubjectCommonName;

            XDocument crlDocument = XDocument.Load(CrlListFile);
            if (crlDocument.Root == null)
            {
                return;
            }

            // Issuer names are compared case-insensitively here. If any element already names the
            // issuer, the whole certificate is skipped, even when its addresses are new. For
            // example, an existing issuerCn "Test CA" blocks a certificate issued by "TEST CA".
            if (crlDocument.Root.Elements().Any(elem =>
                {
                    var xAttribute = elem.Attribute("issuerCn");
                    return xAttribute != null && xAttribute.Value.Equals(issuerCn, StringComparison.OrdinalIgnoreCase);
                }))
            {
                return;
            }

            AddElementsToCrlList(new List<X509Certificate> { x509Certificate }, crlDocument);
            crlDocument.Save(CrlListFile);
        }

        /// <summary>
        ///     Завантажує списки відкликаних сертифікатів з адрес, вказаних у файлі зі списком адрес,
        ///     до папки, вказаної в конфігураційному файлі. Якщо такий файл вже існує,
        ///     планується його оновлення.
        /// </summary>
        public static void DownloadCrlFiles()
        {
            // With UseCrl off nothing is loaded, so the table stays empty and
            // GetRevokedCertificate returns null for every certificate.
            if (!ServerOptions.LoadConfig().UseCrl)
            {
                return;
            }

            if (!File.Exists(CrlListFile))
            {
                throw new Exception(string.Format("Не існує файлу '{0}', який містить адреси списків відкликаних сертифікатів", CrlListFile));
            }

            XDocument crlDoc = XDocument.Load(CrlListFile);
            XElement root = crlDoc.Root;
            if (root == null)
            {
                return;
            }

            foreach (var crlNode in root.Elements())
            {
                // Elements without an address attribute are passed over without error.
                var attribute = crlNode.Attribute("address");
                if (attribute == null)
                {
                    continue;
                }

                var crlAddress = attribute.Value;
                // The local name is the last path segment of the address. For example, an address
                // ending in /full.crl maps to full.crl in CrlDirectory, so two addresses with the
                // same last segment share one local file.
                var crlPath = Path.Combine(CrlDirectory, Path.GetFileName(crlAddress));
                if (File.Exists(crlPath))
                {
                    // An existing local copy is parsed and scheduled for refresh; a missing one is
                    // fetched first and loaded after the download completes.
                    CreateCrlUpdateThread(crlPath, crlAddress);
                }
                else
                {
                    CreateCrlWebRequest(crlAddress);
                }
            }
        }

        /// <summary>
        ///     Вилучає з списку відкликаних сертифікатів відкликаний сертифікат. Якщо такого сертифіката не знайдено – повертає
        ///     нуль
        /// </summary>
        /// <param name="x509Certificate">Сертифікат з списку відкликаних сертифікатів</param>
        /// <param name="checkDate">Перевіряєма дата</param>
        /// <returns>Відкликаний сертифікат</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static X509CrlEntry GetRevokedCertificate(X509Certificate x509Certificate, DateTime checkDate)
        {
            // The issuer common name must match, case-sensitively, the one taken from the CRL's
            // issuer DN in AddCrlToHashTable.
            var issuerCn = new Subject(x509Certificate.IssuerDN).SubjectCommonName;
            // Null covers both "no CRL loaded for this issuer" and "serial not listed", so callers
            // cannot tell these cases apart.
            if (!CrlHashTable.ContainsKey(issuerCn)
                || !CrlHashTable[issuerCn].ContainsKey(x509Certificate.SerialNumber))
            {
                return null;
            }

            // Picks the latest revocation on or before checkDate. For example, with entries
            // revoked on days 5 and 10, a checkDate of day 7 returns the day-5 entry, and a
            // checkDate of day 3 returns null.
            X509CrlEntry latestRevokedCertificate = null;
            foreach (var revokedCert in CrlHashTable[issuerCn][x509Certificate.SerialNumber])
            {
                // A revocation dated after checkDate does not count, so the certificate is treated
                // as unrevoked at that moment.
                if (revokedCert.RevocationDate > checkDate)
                {
                    continue;
                }

                if (latestRevokedCertificate == null)
                {
                    latestRevokedCertificate = revokedCert;
                }
                else if (revokedCert.RevocationDate > latestRevokedCertificate.RevocationDate)
                {
                    latestRevokedCertificate = revokedCert;
                }
            }

            return latestRevokedCertificate;
        }

        #endregion

        #region Methods

        /// <summary>
        /// extensionValue is the octet string that wraps the DER CRLDistributionPoints sequence, so
        /// its octets are parsed before CrlDistPoint can read them.
        /// </summary>
        private static void AddCrlDistributionToList(
            Dictionary<string, string> crlAddresses, Asn1OctetString extensionValue, string issuerCn)
        {
            if (extensionValue == null)
            {
                return;
            }

            var asn1Object = Asn1Object.FromByteArray(extensionValue.GetOctets());

            var crlDistPoint = CrlDistPoint.GetInstance(asn1Object);
            DistributionPoint[] points = crlDistPoint.GetDistributionPoints();

            foreach (DistributionPoint point in points)
            {
                var pointName = point.DistributionPointName.Name.ToString();
                try
                {
                    // IndexOf returns -1 when a scheme is absent. The query tests "http" before
                    // "ldap" and takes the first index found, so http wins when both appear. For
                    // example, "ldap" at index 10 with no "http" cuts the name from index 10. When
                    // neither is present, First throws.
                    const int Ind = -1;

                    // ищем вхождение в CDP ldap://, http://
                    var extIndices = new List<string> { "http", "ldap" }.Select(ext => pointName.IndexOf(ext, StringComparison.OrdinalIgnoreCase)).First(ind => ind > Ind);

                    // обрезаем все, что до ldap:// или http://
                    string crlAddr = pointName.Substring(extIndices).Trim();
                    // An address already collected, possibly from another certificate, keeps the
                    // issuer name that came first.
                    if (!crlAddresses.ContainsKey(crlAddr))
                    {
                        crlAddresses.Add(crlAddr, issuerCn);
                    }
                }
                catch (Exception)
                {
                    // Returning ends the loop, so the remaining distribution points of this
                    // extension are not added.
                    return;
                }
            }
        }

        private static void AddCrlToHashTable(string crlFileName)
        {
            var parser = new X509CrlParser(true);
            X509Crl crl;
            string issuerCn;
            // FileMode.Open throws if the file is missing. The stream is closed before
            // verification, which only needs the parsed object.
            using (var crlFile = new FileStream(crlFileName, FileMode.Open))
            {
                crl = parser.ReadCrl(crlFile);
                issuerCn = new Subject(crl.IssuerDN).SubjectCommonName;
            }

            // The list is taken only with the signature of its issuer, whose certificate is among the CA certificates.
            crl.Verify(new DSTUVerifierFactoryProvider(new DirectoryInfo(ServerOptions.LoadConfig().PathCACertificate).GetFiles()
                .Where(f => Regex.IsMatch(f.Extension, @"\.((crt)|(cer)|(der))$", RegexOptions.IgnoreCase))
                .Select(f => X509CertificateUtils.CreateCertificateByArray(File.ReadAllBytes(f.FullName)))
                .First(certificate => certificate.SubjectDN.Equivalent(crl.IssuerDN)).GetPublicKey()));

            // The issuer bucket is created before the entry check, so a CRL with no entries still
            // leaves an empty bucket. If Verify above throws, nothing is added and the exception
            // reaches the caller.
            if (!CrlHashTable.ContainsKey(issuerCn))
            {
                CrlHashTable.Add(issuerCn, new Dictionary<BigInteger, List<X509CrlEntry>>());
            }

            Dictionary<BigInteger, List<X509CrlEntry>> sertList = CrlHashTable[issuerCn];
            var revokedCertificates = crl.GetRevokedCertificates();
            // BouncyCastle returns null rather than an empty set when the CRL lists no
            // certificates.
            if (revokedCertificates == null)
            {
                return;
            }

            // Entries are only ever added, never removed. A serial stays in the table after later
            // CRLs stop listing it, and reloading the same CRL adds nothing that Contains already
            // finds.
            foreach (X509CrlEntry serNum in revokedCertificates)
            {
                if (!sertList.ContainsKey(serNum.SerialNumber))
                {
                    sertList.Add(serNum.SerialNumber, new List<X509CrlEntry> { serNum });
                }
                else
                {
                    List<X509CrlEntry> crlEntries = sertList[serNum.SerialNumber];
                    if (!crlEntries.Contains(serNum))
                    {
                        crlEntries.Add(serNum);
                    }
                }
            }
        }

        /// <summary>
        /// Each certificate contributes the addresses from its CRL distribution points and its
        /// freshest-CRL (delta) extension. The dictionary keeps each address once, and one crl
        /// element is written per address.
        /// </summary>
        private static void AddElementsToCrlList(IEnumerable<X509Certificate> certificates, XDocument crlDocument)
        {
            if (crlDocument.Root == null)
            {
                return;
            }

            var crlAddresses = new Dictionary<string, string>();
            foreach (X509Certificate certificate in certificates)
            {
                var issuerCn = new Subject(certificate.IssuerDN).SubjectCommonName;

                // GetExtensionValue yields null when the certificate lacks the extension;
                // AddCrlDistributionToList returns early on null.
                var extensionValue = certificate.GetExtensionValue(X509Extensions.CrlDistributionPoints);
                AddCrlDistributionToList(crlAddresses, extensionValue, issuerCn);

                extensionValue = certificate.GetExtensionValue(X509Extensions.FreshestCrl);
                AddCrlDistributionToList(crlAddresses, extensionValue, issuerCn);
            }

            foreach (var keyValuePair in crlAddresses)
            {
                crlDocument.Root.Add(
                    new XElement(
                        "crl", 
                        new XAttribute("address", keyValuePair.Key), 
                        new XAttribute("issuerCn", keyValuePair.Value)));
            }
        }

        /// <summary>
        /// Holds the type-wide lock, so AddCrlToHashTable, which is called only from here, never
        /// runs during a lookup or while a download is being started.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void CreateCrlUpdateThread(string crlPath, string crlAddress)
        {
            try
            {
                var crlParser = new X509CrlParser();
                var crl = crlParser.ReadCrl(File.ReadAllBytes(crlPath));
                // A CRL without a nextUpdate field makes Value throw. The error is logged, and
                // neither a timer nor the entries are set up.
                var nextUpdate = crl.NextUpdate.Value;

                // вычисляем сколько осталось до актуализации
                var periodInMs = (long)nextUpdate.Subtract(DateTime.Now.ToUniversalTime()).TotalMilliseconds;

                // An out-of-date file is deleted and fetched again, and its entries are not
                // loaded. The new download comes back here when it finishes.
                if (periodInMs < 0)
                {
                    File.Delete(crlPath);
                    CreateCrlWebRequest(crlAddress);
                }
                else
                {
                    // A period of -1 makes the timer fire once. It re-downloads the CRL, and that
                    // download schedules the next timer. The timer is set before the entries are
                    // loaded, so a verification failure on the next line still leaves the refresh
                    // scheduled.
                    timer = new Timer(CreateCrlWebRequest, crlAddress, periodInMs, -1);
                    AddCrlToHashTable(crlPath);
                }
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка під час отримання списку відкликаних сертифікатів: {0}", ex));
            }
        }

        /// <summary>
        /// Takes object so it can serve as the TimerCallback. The old local file is deleted before
        /// the request, so that ReadCallback's appends start from an empty file. An address that
        /// WebRequest cannot turn into an HttpWebRequest throws here, and the error is only logged.
        /// </summary>
        private static void CreateCrlWebRequest(object crlAddress)
        {
            try
            {
                lock (typeof(CrlManager))
                {
                    var address = (string)crlAddress;
                    var request = (HttpWebRequest)WebRequest.Create(address);
                    var requestState = new WebRequestState
                        {
                            Request = request, 
                            ResultFileName = Path.Combine(CrlDirectory, Path.GetFileName(address)), 
                            CrlAddress = address
                        };
                    File.Delete(requestState.ResultFileName);
                    // Only the start of the request happens under the lock. The response and read
                    // callbacks run later on pool threads and take no lock until
                    // CreateCrlUpdateThread.
                    var asyncResult = request.BeginGetResponse(ResponseCallback, requestState);
                }
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка під час отримання списку відкликаних сертифікатів: {0}", ex));
            }
        }

        /// <summary>
        /// Each completed read is appended to the result file by reopening it in Append mode, and
        /// the next read reuses the same buffer. A read of 0 marks the end of the body. For
        /// example, a 20,000-byte body takes at least three appends of at most 8192 bytes each.
        /// </summary>
        private static void ReadCallback(IAsyncResult asyncResult)
        {
            var myRequestState = (WebRequestState)asyncResult.AsyncState;
            var responseStream = myRequestState.ResponseStream;
            try
            {
                var read = responseStream.EndRead(asyncResult);

                // Append the received block to the file and read the next one.
                if (read > 0)
                {
                    using (var fs = new FileStream(myRequestState.ResultFileName, FileMode.Append))
                    {
                        fs.Write(myRequestState.ReadBuffer, 0, read);
                    }

                    var asynchronousInputRead = responseStream.BeginRead(
                        myRequestState.ReadBuffer, 
                        0, 
                        WebRequestState.BufferSize, 
                        ReadCallback, 
                        myRequestState);
                    return;
                }

                // The stream is closed before the file is loaded, so the data written so far is
                // the whole CRL.
                responseStream.Close();

                // загружаем список в таблицу и планируем его обновление
                CreateCrlUpdateThread(myRequestState.ResultFileName, myRequestState.CrlAddress);
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка під час отримання списку відкликаних сертифікатів: {0}", ex));
            }
        }

        /// <summary>
        /// EndGetResponse throws for HTTP error statuses; the error is logged, and the local file
        /// stays deleted. The stream is stored in the shared state so that ReadCallback can
        /// continue the reads.
        /// </summary>
        private static void ResponseCallback(IAsyncResult asynchronousResult)
        {
            var myRequestState = (WebRequestState)asynchronousResult.AsyncState;
            var request = myRequestState.Request;
            try
            {
                var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                var responseStream = response.GetResponseStream();
                myRequestState.ResponseStream = responseStream;
                // A missing response stream ends the chain; nothing is loaded and no refresh is
                // scheduled.
                if (responseStream == null)
                {
                    return;
                }

                // Begin reading the response content.
                var asynchronousInputRead = responseStream.BeginRead(
                    myRequestState.ReadBuffer, 0, WebRequestState.BufferSize, ReadCallback, myRequestState);
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка під час отримання списку відкликаних сертифікатів: {0}", ex));
            }
        }

        #endregion

        /// <summary>
        /// One instance per download, passed as AsyncState through both callbacks. It carries the
        /// request, the response stream, the buffer, the target file and the address used for
        /// rescheduling.
        /// </summary>
        private class WebRequestState
        {
            #region Fields

            /// <summary>
            /// Also the largest byte count that a single BeginRead asks for.
            /// </summary>
            public const int BufferSize = 8192;

            private byte[] readBuffer;

            private HttpWebRequest request;

            private Stream streamResponse;

            private string resultFileName;

            private string crlAddress;

            #endregion

            #region Constructors and Destructors

            public WebRequestState()
            {
                // Allocated once per download and reused by every read in the chain; each block is
                // written out before the next read starts.
                ReadBuffer = new byte[BufferSize];
                Request = null;
                ResponseStream = null;
            }

            #endregion

            #region Properties

            public byte[] ReadBuffer
            {
                get { return readBuffer; }
                private set { readBuffer = value; }
            }

            public HttpWebRequest Request
            {
                get { return request; }
                set { request = value; }
            }

            public Stream ResponseStream
            {
                get { return streamResponse; }
                set { streamResponse = value; }
            }

            public string ResultFileName
            {
                get { return resultFileName; }
                set { resultFileName = value; }
            }

            public string CrlAddress
            {
                get
                {
                    return crlAddress;
                }
                set
                {
                    crlAddress = value;
                }
            }

            #endregion
        }
    }
}
