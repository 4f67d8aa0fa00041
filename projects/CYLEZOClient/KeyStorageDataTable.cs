/*
 * A DataTable with one row per device name returned by ModNki.DO.GetDeviceList, keyed by
 * DeviceName, built either as a plain device list or as a certificate registry with organisation
 * UID and validity dates. Fill clears the table, sorts the names and calls FillDataRowByDeviceName
 * for each one. That method calls OpenSession and GetnkiUID, reads the certificate at index 1,
 * passes it to FillRowByCertificate and calls CloseSession in finally. FillRowByCertificate skips
 * RSA certificates and, when KeyUsageFilter is set, any certificate whose subject key identifier
 * is not in the list. GetCertificateFromSelectedRow opens a session again for a chosen row,
 * optionally checks a PIN and returns what GetCert gives for that row's CertificateIndex.
 */
namespace CYLEZO.Client
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using AppliedProtection;
    using CmsFileFormat;
    using EvdeLia;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.X509;
    using CYLEZO.BussinesService;
    using CYLEZO.GeneralUseLibrary;

    /// <summary>
    /// Реестр: список сертификатов, находящихся в NKI репозитарии, либо активных устройств устройства КЛЮЧ.
    /// </summary>
    [Serializable]
    public class KeyStorageDataTable : DataTable
    {
        #region Private members

        /// <summary>
        /// Параметры соединения с NKI сервисом.
        /// </summary>
        private object nkiConnectParams;

        /// <summary>
        /// Список активных устройств
        /// </summary>
        private readonly bool isDeviceList;

        /// <summary> Список Использовать сертификаты с ключами.</summary>
        private List<string> keyUsageFilter;

        #endregion

        #region Public properties

        /// <summary>
        /// Write-only. The value is read in FillRowByCertificate, so it must be set before Fill to
        /// affect the rows, and null turns filtering off.
        /// </summary>
        public List<string> KeyUsageFilter
        {
            set
            {
                this.keyUsageFilter = value;
            }
        }

        #endregion

        #region Ctors
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="nkiConnectParams">Параметры соединения с NKI сервисом.</param>
        /// <param name="isDeviceList">Список активных устройств</param>
        public KeyStorageDataTable(object nkiConnectParams, bool isDeviceList)
        {
            // OpenSession, CheckPin and CloseSession take this field by ref, so they may replace
            // the value stored here.
            this.nkiConnectParams = nkiConnectParams;
            this.isDeviceList = isDeviceList;
            // The first four columns exist in both modes. DeviceName is the primary key, so a
            // second row with the same device name makes Rows.Add throw a ConstraintException.
            this.Columns.Add("CertificateIndex", typeof(int));
            this.Columns.Add("DeviceName", typeof(string));
            this.Columns.Add("UIDCard", typeof(string));
            this.Columns.Add("NameOrganization", typeof(string));
            this.PrimaryKey = new DataColumn[] { this.Columns["DeviceName"] };
            // A device list stops here, so UIDOrganization, DateBegin and DateEnd do not exist in
            // that mode and FillRowByCertificate must not write them.
            if (isDeviceList)
                return;
            this.Columns.Add("UIDOrganization", typeof(string));
            this.Columns.Add("DateBegin", typeof(DateTime));
            this.Columns.Add("DateEnd", typeof(DateTime));
        } 
        #endregion

        #region Public methods

        /// <summary>
        /// Получить список сертификатов.
        /// </summary>
        public void Fill()
        {
            try
            {
                // Clearing first lets Fill run again without key clashes against rows from an
                // earlier call.
                this.Clear();
                var deviceList = new string[0];
                // A non-empty returned string is treated as error text and thrown; like any
                // failure in this block, it is then wrapped with the original as InnerException.
                var result = ModNki.DO.GetDeviceList(this.nkiConnectParams, ref deviceList, true);
                if (!string.IsNullOrEmpty(result))
                    throw new Exception(result);
                // Names are sorted with the default string comparer, so devices named B and A are
                // filled as A, then B.
                foreach (var deviceName in deviceList.OrderBy(name => name))
                    this.FillDataRowByDeviceName(deviceName);
            }
            catch (Exception err)
            {
                throw new Exception("Виникла помилка під час отримання списку під'єднаних пристроїв", err);
            }
        }

        public void FillDataRowByDeviceName(string deviceName)
        {
            var uid = string.Empty;
            // The session must open before anything else is read. A failure throws before the try,
            // so CloseSession is not called for it.
            var result = ModNki.DO.OpenSession(ref this.nkiConnectParams, deviceName);
            if (!string.IsNullOrEmpty(result))
                throw new Exception(result);
            ModNki.DO.GetnkiUID(this.nkiConnectParams, deviceName, ref uid);
            try
            {
                // When the provider type contains "BKP DSTU", the UID is replaced by the device
                // name's hash code in hexadecimal; a hash of 255, for example, becomes "FF".
                if (HighUsageServerVariable.ProviderParams.Type.Contains("BKP DSTU"))
                    uid = deviceName.GetHashCode().ToString("X");
                // Only the certificate at index 1 is read, and that same index is stored in the
                // row.
                var certificate = this.GetCertificateByIndex(this.nkiConnectParams, 1);
                // A row is added for a non-empty certificate, or in device-list mode for a null
                // one. An empty array adds nothing in either mode, and GetCertificateByIndex
                // starts from an empty array.
                if (this.isDeviceList && certificate == null || certificate != null && certificate.Length > 0)
                {
                    this.FillRowByCertificate(certificate, deviceName, 1, uid);
                }
            }
            catch (Exception err)
            {
                throw new Exception("Виникла помилка при формуванні реєстру сертифікатів, що знаходяться в активних пристроях", err);
            }
            finally
            {
                // CloseSession runs on success and on failure. Its own exceptions are swallowed,
                // so they cannot replace an exception thrown from the try.
                try
                {
                    ModNki.DO.CloseSession(ref this.nkiConnectParams);
                }
                catch (Exception){}
            }
        }

        private byte[] GetCertificateByIndex(object nkiConnectParam, int certificateIndex)
        {
            // If GetCert leaves the reference unchanged, the result is zero bytes rather than
            // null. A non-empty status is only logged, and whatever certificate holds is returned.
            var certificate = new byte[0];
            var result = ModNki.DO.GetCert(nkiConnectParam, certificateIndex, ref certificate);
            if (!string.IsNullOrEmpty(result))
                CYLEZOEventLog.WriteClientErrorMessage("Отримання сертифікату під час формування реєстру сертифікатів:" + result);
            return certificate;
        }

        private void FillRowByCertificate(byte[] certificateBody, string deviceName, int certIndex, string hexUid)
        {
            try
            {
                X509Certificate certificate = null;
                string subjectName = string.Empty;
                
                // A null body only gets here in device-list mode, where it produces a row with an
                // empty NameOrganization.
                if (certificateBody != null)
                {
                    certificate = X509CertificateUtils.CreateCertificateByArray(certificateBody);
                    // Certificates with an RSA public key are left out of the table.
                    if (certificate.GetPublicKey() is RsaKeyParameters)
                        return;
                    // The string form of the subject key identifier must match a list entry
                    // exactly.
                    if (this.keyUsageFilter != null && !this.keyUsageFilter.Contains(X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString()))
                        return;
                    var subject = new Subject(certificate.SubjectDN);
                    subjectName = subject.SubjectCommonName;
                }
                var newRow = this.NewRow();
                newRow["NameOrganization"] = subjectName;
                newRow["DeviceName"] = deviceName;
                newRow["CertificateIndex"] = certIndex;
                newRow["UIDCard"] = hexUid;
                // The guard keeps writes away from the three columns that do not exist in
                // device-list mode.
                if (!this.isDeviceList && certificate != null)
                {
                    newRow["UIDOrganization"] = Subject.GetSubjectUID(certificate.SubjectDN);
                    newRow["DateBegin"] = certificate.NotBefore;
                    newRow["DateEnd"] = certificate.NotAfter;
                }
                this.Rows.Add(newRow);
            }
            catch (Exception err)
            {
                // Failures such as a duplicate DeviceName key are rethrown with the original as
                // InnerException.
                throw new Exception("Виникла помилка при формуванні запису реєстра", err);
            }
        }

        /// <summary>
        /// Получить сертификат выбранной записи
        /// </summary>
        /// <returns>Сертификат в массиве байтов.</returns>
        public byte[] GetCertificateFromSelectedRow(DataRow selectedRow, bool checkPinCode = false, string pinCode = null)
        {
            if (selectedRow == null) throw new ArgumentNullException("selectedRow");

            string deviceName = selectedRow["DeviceName"].ToString();
            string result = ModNki.DO.OpenSession(ref nkiConnectParams, deviceName);
            if (!string.IsNullOrEmpty(result))
                throw new Exception(result);

            // The PIN is checked only after the session opens, and a non-empty status aborts with
            // that text. When no check is requested, pinCode is not used.
            if (checkPinCode)
            {
                result = ModNki.DO.CheckPin(ref nkiConnectParams, deviceName, pinCode, "");

                if (!string.IsNullOrEmpty(result))
                    throw new Exception(result);

            }
            // CertificateIndex is stored as a boxed int, so the cast holds for rows made by
            // FillRowByCertificate. A failed read is only logged, so the caller may receive an
            // empty array instead of an exception.
            var certificate = GetCertificateByIndex(this.nkiConnectParams, (int)selectedRow["CertificateIndex"]);
            return certificate;
        }
         #endregion

    }
}
