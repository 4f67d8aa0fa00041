using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using AppliedProtection;
using EvdeLia;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Client.Forms;
using CYLEZO.Options;
using DevExpress.XtraEditors;

namespace CYLEZO.Client
{
    /// <summary>
    /// Утілітарний клас для роботи з електронним підписом
    /// в клієнтському додатку
    /// </summary>
    public static class ClientSignatureUtils
    {
        #region Private Methods

        /// <summary>
        /// Gets the owner organization's unique key's identifier.
        /// </summary>
        /// <returns>key's identifier</returns>
        private static string GetOwnerOrganizationKeyIdentifier()
        {
            // The stamp key identifier comes from the owner organisation record, so stamp signing
            // fails with a message if that record or its key field is missing.
            var ownerOrganization = UserClient.GetOwnerOrganization();
            if (ownerOrganization == null)
                throw new Exception("Не знайдено організацію-ініціатора");

            // An empty identifier is rejected because it would form a one-item allowed list that
            // no certificate key could match in a useful way.
            if (string.IsNullOrEmpty(ownerOrganization.IdKeyUsege))
                throw new Exception(
                    "Помилка при отриманні ідентифікатора ключа організації. Поле 'IdKeyUsege' порожнє.");

            return ownerOrganization.IdKeyUsege;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified document status needs to be stamped.
        /// </summary>
        /// <param name="documentStatus">The document status.</param>
        /// <returns>
        /// <see langword="true" /> if the specified document status needs to be stamped; otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="ArgumentException">
        ///     Throws when <paramref name="documentStatus" /> is not 'Projected',
        ///     'Formed' or 'Registered'.
        /// </exception>
        public static bool IsStampNeeded(GeneralUseLibrary.DocumentStatuseEnum documentStatus)
        {
            // Only these three statuses may be signed; any other status throws, so callers must
            // check status before preparing a signature.
            switch (documentStatus)
            {
                case GeneralUseLibrary.DocumentStatuseEnum.Projected:
                case GeneralUseLibrary.DocumentStatuseEnum.Formed:
                    // Draft and formed documents get a personal signature; only a registered
                    // document gets the organisation stamp.
                    return false;
                case GeneralUseLibrary.DocumentStatuseEnum.Registered:
                    return true;
                default:
                    throw new ArgumentException(
                        string.Format("Неможливо виконати підпис документа зі статусом '{0}'",
                                      GeneralUseLibrary.EnumDescriptionAttribute.GetEnumDescription(documentStatus)));
            }
        }

        /// <summary>
        /// Отримання сертифіката з НКІ
        /// </summary>
        /// <param name="checkPin">Флаг необхідності перевірки ПІН коду</param>
        /// <param name="isStamp">Флаг вибору сертифіката підпису печатки</param>
        /// <param name="allowedKeyUsages">List of user identifiers with which the certificate could be hold in HSM</param>
        /// <param name="userRoleName">User role name</param>
        /// <returns>Сертифікат користувача з НКІ</returns>
        private static byte[] GetCertificateFromKeyStore(bool checkPin, bool isStamp,
                                                         List<string> allowedKeyUsages,
                                                         string userRoleName)
        {
            object nkiConnectParams = ClientAplicationConstant.GetNkiParams(isStamp);
            string deviceName = ClientAplicationConstant.GetDeviceName(isStamp);
            byte[] certFromNKI = null;

            // When a PIN was already entered on this key, the certificate is read straight from
            // the device without showing the card choice form.
            if (checkPin
                && ModNki.DO.IsCheckPin(nkiConnectParams, deviceName))
            {
                //В случае, что пользователь уже ввел свой пин-код, больше не проверяем, что карта на месте
                //Получаем также сертификат
                string message = ModNki.DO.GetCert(nkiConnectParams, /*stripParam*/
                                                   1, ref certFromNKI);
                // A non-empty message from the device means the read failed, even if some bytes
                // were written.
                if (!string.IsNullOrEmpty(message))
                    throw new Exception("Помилка під час зчитування сертифіката з НКІ:\n" + message);
            }
            else
            {
                // The form receives the allowed key identifiers so it can offer only keys that fit
                // the role or the stamp.
                using (
                    var frm = new ChoiceOfActiveCards(allowedKeyUsages))
                {
                    frm.CaptionMessage = string.Format("Введіть ПІН-код для НКІ {0}",
                                                       isStamp
                                                           ? "печатки"
                                                           : string.Format("користувача з роллю '{0}'",
                                                                           userRoleName));

                    // If the user cancels, the method returns null and callers treat that as a
                    // stop without an error.
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // Parameters and device name are saved only after a confirmed choice, so a
                        // cancelled dialog keeps the previous connection.
                        ClientAplicationConstant.SetNkiParams(isStamp, frm.NkiConnectParams);
                        ClientAplicationConstant.SetDeviceName(isStamp, frm.DeviceName);
                        certFromNKI = frm.Certificate;

                        // A confirmed choice that yields no certificate is an error, unlike
                        // cancelling.
                        if (certFromNKI == null || certFromNKI.Length == 0)
                            throw new Exception("Не знайдено сертифікат користувача на НКІ");
                    }
                }
            }

            return certFromNKI;
        }

        /// <summary>
        /// Creates the signature for document.
        /// </summary>
        /// <param name="documentCard">The document card.</param>
        /// <param name="nkiConnectParams">The NKI connect params.</param>
        /// <param name="certificate">The signer's certificate.</param>
        /// <param name="isForReport">if set to <c>true</c> than use document's report for signature otherwise use document's file.</param>
        /// <returns>The signature for the document.</returns>
        public static byte[] CreateSignatureForDocument(DocumentCardView documentCard,
                                                        object nkiConnectParams, byte[] certificate,
                                                        bool isForReport)
        {
            byte[] hash;
            // The file hash is taken as stored with the file record; the report hash is computed
            // here from the report bytes.
            if (!isForReport)
            {
                var file = DocumentCardClient.GetDocumentFile(documentCard.Id);
                if (file == null)
                    throw new Exception(
                        "Картка документа не містить файл, який необхідно підписати");
                // The stored hash is a hex string; it is turned into raw bytes before it goes to
                // the signature.
                hash = HexEncoding.GetBytes(file.Hash);
            }
            else
            {
                if (documentCard.Report == null)
                    throw new Exception(
                        "Картка документа не містить звіт, який необхідно підписати");
                // The stream wraps the report bytes already held by the card, so no service call
                // is made for the report.
                string stringHash = DocumentFile.GetHash(new MemoryStream(documentCard.Report));
                hash = HexEncoding.GetBytes(stringHash);
            }

            byte[] timeStampCert = null;
            string timeStampAddress = null;
            DerObjectIdentifier policyOid = null;

            ServerOptions serverOptions = ServerOptionsClient.GetServerOptions();
            // With timestamps turned off all three values stay null, and the signature is made
            // without a timestamp.
            if (serverOptions.UseTimeStamp)
            {
                try
                {
                    // A malformed policy OID, or a failure to fetch the timestamp certificate, is
                    // reported as a server settings error; the original exception is not kept.
                    policyOid = new DerObjectIdentifier(serverOptions.PolicyOid);
                    timeStampCert = ServerOptionsClient.GetTimeStampCertificate();
                    timeStampAddress = serverOptions.TimeStampServerAddress;
                }
                catch
                {
                    throw
                        new Exception(
                            "В налаштуваннях сервера невірно вказана політика для сервера фіксування часу!\nЗверніться до адміністратора! ");
                }
            }

            return SignatureCreation.CreateSignature(hash, nkiConnectParams, certificate,
                                                     timeStampAddress, timeStampCert, policyOid);
        }

        /// <summary>
        /// Signing the document on NKI
        /// </summary>
        /// <param name="documentSigningArgs">Arguments for signing</param>
        /// <returns>True if document was signed successfully</returns>
        public static bool SignDocument(DocumentSigningArgs documentSigningArgs)
        {
            // Signs only the first card of the list; other cards need the index overload.
            return SignDocument(documentSigningArgs, 0);
        }

        /// <summary>
        /// Signing the document on NKI
        /// </summary>
        /// <param name="args">Аргументи для підпису</param>
        /// <param name="index">Індекс картки документа</param>
        /// <returns>True if document was signed successfully</returns>
        public static bool SignDocument(object args, int index)
        {
            // Takes object so it can be called with untyped arguments; anything other than
            // DocumentSigningArgs is rejected.
            var documentSigningArgs = args as DocumentSigningArgs;
            if (documentSigningArgs == null)
                throw new ArgumentException("Переданий параметр не є об'єктом класу DocumentSigningArgs", "args");

            var nkiConnectParams = documentSigningArgs.NkiConnectParams;
            var certFromNki = documentSigningArgs.SignerCertificate;
            // The document type decides whether the report or the file is signed, so it must be
            // read for every card.
            var ownerDocType =
                    OwnerDocumentTypeClient.GetOwnerDocumentTypeView(documentSigningArgs.DocumentCards[index].IdTypeDocument);
            // Формувати підпис для звіту, якщо тип документа використовує зовнішній обробник і документ створено не власником
            bool useArchive = ownerDocType.UseOuterProcessor &&
                              !documentSigningArgs.DocumentCards[index].Creator;

            var signature = CreateSignatureForDocument(documentSigningArgs.DocumentCards[index],
                                                       nkiConnectParams, certFromNki, useArchive);

            // An empty signature is treated as failure before anything is saved.
            if (signature == null || signature.Length == 0)
                throw new Exception(string.Format(
                    "Підпис для документа № '{0}' сформовано не було (довжина підпису - 0 байт)",
                    documentSigningArgs.DocumentCards[index].NumberDocument));
            var item = new DocumentSignatureView
            {
                CertificateOwnersSignature = certFromNki,
                IdUserRole = documentSigningArgs.UserRoleId,
                KeyIdentifier = documentSigningArgs.KeyIdentifier.ToString(),
                Signature = signature,
                IsStamp = documentSigningArgs.IsStampNeeded,
                IsOwner = true,
                DateCreated =
                    SignerInfoFactory.GetSignTime(
                        SignerInfoFactory.SignerInfoFromByteArray(signature)),
                IsForReport = useArchive
            };

            try
            {
                // Failures here are wrapped with the document number and keep the original
                // exception as inner.
                DocumentCardClient.SaveSignature(documentSigningArgs.DocumentCards[index],
                                                  new List<DocumentSignatureView> {item},
                                                  null, null, null);
                LogClient.AddLogMessage(HighUsageClientVariable.UserId,
                                        string.Format("Сформовано підпис для документа № '{0}'",
                                                      documentSigningArgs.DocumentCards[index].NumberDocument),
                                        "", TypeLogMessage.UserAction);
                return true;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(
                    "Виникла помилка під час збереження підпису для документа № '{0}'",
                    documentSigningArgs.DocumentCards[index].NumberDocument), e);
            }
        }

        /// <summary>
        /// Prepares the signing arguments.
        /// </summary>
        /// <param name="documentCards">The document cards.</param>
        /// <param name="idUserRole">The id user role.</param>
        /// <param name="userRoleName">The user role name.</param>
        /// <param name="checkPin">If <see langword="true" /> on NKI card was previously entered
        ///     PIN-code and checked and reader wasn't disconnected, otherwise PIN-code should
        ///     be entered.</param>
        /// <param name="showNkiDialog">If <see langword="true" /> the NKI dialog will be shown
        ///     but if <see langword="false" /> the NKI dialog will not be shown.</param>
        /// <returns>The signing arguments (<see cref="DocumentSigningArgs" />)</returns>
        public static DocumentSigningArgs PrepareSigningArgs(List<DocumentCardView> documentCards,
                                                             int idUserRole, string userRoleName,
                                                             bool checkPin, bool showNkiDialog = true)
        {
            // The status of the first card sets stamp or user signing for the whole list; the
            // cards are expected to share that status.
            bool isStamp =
                    ClientSignatureUtils.IsStampNeeded(documentCards.First().StatusDocument);

            //Якщо направляється печатка - набір дозволених записів ідентифікаторів тільки для печатки,
            //інакше всі ідентифікатори для підписування проекту
            List<string> allowedKeyUsages = isStamp
                                                ?
                                                    new List<string> { GetOwnerOrganizationKeyIdentifier() }
                                                : UserClient.GetEmployeesByUserRoleId(idUserRole).Select(
                                                    user => user.IdKeyUsege).ToList();

            //Сертифікат який буде використовуватись для підпису документа
            //буде отримано з НКІ
            byte[] certFromNKI;

            //Якщо потрібне відображення форми дозволу НКІ – відображаємо її
            if (showNkiDialog)
            {
                // checkPin decides whether a PIN already entered may be reused or the card choice
                // form must be shown.
                certFromNKI = GetCertificateFromKeyStore(checkPin, isStamp, allowedKeyUsages, userRoleName);
            }
            else
            {
                //В противному випадку отримуємо сертифікат користувача з глобальної змінної
                certFromNKI = HighUsageClientVariable.UserCertificate;
                // Without the dialog the certificate is taken from memory, so the user's key must
                // still be connected with its PIN checked.
                if (!ModNki.DO.IsCheckPin(ClientAplicationConstant.GetNkiParams(false),
                                          ClientAplicationConstant.GetDeviceName(false)))
                    throw new Exception(
                        "Неможливо сформувати підпис для документа оскільки НКІ користувача був відключений");
            }

            // Null here means the user cancelled the key choice; callers read null as "not
            // signed".
            if (certFromNKI == null || certFromNKI.Length == 0)
                return null;
            

            // Only warnings from the service are ignored; any other verification failure stops
            // signing.
            try
            {
                VerificationClient.VerifyCertificate(certFromNKI, true, DateTime.UtcNow);
            }
            catch (FaultException<WarningException>)
            {
                //Попередження під час перевірки сертифіката не перешкоджає підпису
            }

            // отримання ідентифікатора ключа із сертифіката
            IKeyIdentifier keyId = X509CertificateUtils.GetSubjectKeyIdentifier(certFromNKI);
            //Якщо ідентифікатор ключа знайденого сертифіката не входить в набір
            //унікальних ідентифікаторів для підписування простим користувачем - не даємо підписувати
            //(випадок - користувач-бухгалтер бере сертифікат начальника і намагається підписати від його імені)
            if (!allowedKeyUsages.Contains(keyId.ToString()))
            {
                string messageWarning = isStamp
                                            ? "Вказаний НКІ не містить печатки організації"
                                            : string.Format(
                                                "Вказаний НКІ не містить сертифіката користувача з роллю '{0}'",
                                                userRoleName);
                throw new InvalidOperationException(messageWarning);
            }

            return new DocumentSigningArgs
                       {
                           SignerCertificate = certFromNKI,
                           DocumentCards = documentCards,
                           KeyIdentifier = keyId,
                           IsStampNeeded = isStamp,
                           NkiConnectParams = ClientAplicationConstant.GetNkiParams(isStamp),
                           UserRoleId = idUserRole
                       };
        }

        /// <summary>
        /// Signing the document on authority platform.
        /// </summary>
        /// <param name="idDocument">ID of the signed document.</param>
        /// <param name="ownerSigner">Document's owner signer</param>
        /// <param name="showNkiDialog">If <see langword="true" /> in NKI dialog will be shown else
        ///     NKI dialog will not be shown.</param>
        /// <returns><see langword="true" /> if the document was signed successfully.</returns>
        public static bool SignedDocument(int idDocument, OwnerSignerView ownerSigner, bool showNkiDialog = true)
        {
            DocumentCardView documentCard = null;
            try
            {
                documentCard = DocumentCardClient.GetDocumentCardView(idDocument);
                if (documentCard == null)
                    throw new Exception(
                        string.Format("Не знайдено документ з унікальним ідентифікатором '{0}' в БД",
                                      idDocument));

                // Automatic reprocessing runs only when the dialog is shown; without the dialog it
                // is skipped.
                if (showNkiDialog)
                {
                    //Якщо тип документа використовує зовнішній обробник - виконуємо автоматичну обробку документа
                    var ownerDocType = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);
                    if (ownerDocType.UseOuterProcessor && !documentCard.Creator)
                        if (!BussinesUtilit.DocumentAutomaticReprocessing(documentCard, true))
                            return false;
                }
                // checkPin is always false here, so the card choice form is shown every time the
                // dialog is on.
                var signingArgs = PrepareSigningArgs(new List<DocumentCardView> { documentCard },
                                                     ownerSigner.IdUserRole, ownerSigner.UserRoleName, false, showNkiDialog);
                // A null argument object, meaning the user cancelled, returns false without an
                // error.
                return signingArgs != null && SignDocument(signingArgs);
            }
            catch (InvalidOperationException e)
            {
                // Rebuilt with the document number but only the message is kept; the inner
                // exception and its stack are lost.
                throw new InvalidOperationException(
                    string.Format("Виникла помилка під час формування підпису для документа № '{0}': {1}",
                                  documentCard == null ? "" : documentCard.NumberDocument, e.Message));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(
                    "Виникла помилка під час формування підпису для документа № '{0}'",
                    documentCard == null ? "" : documentCard.NumberDocument), e);
            }
        }

        /// <summary>
        /// Verifying the signature and timestamp of for the specified document.
        /// </summary>
        /// <param name="idDocumentCard">The id document card.</param>
        public static void CheckDocumentSignatures(int idDocumentCard)
        {
            try
            {
                var checkList =
                    DocumentCardClient.CheckSignatureListByDocumentId(idDocumentCard,
                                                                      false).Select(
                                                                          pair =>
                                                                          pair.Value).ToList();

                // Each result is a bit set: 1 for a valid signature, 2 for a timestamp, 4 for not
                // being revoked. For example, 5 means valid and not revoked but without a
                // timestamp.
                bool isVerify = checkList.All(res => Convert.ToBoolean(res & 1));
                // With no signatures the list is empty, All returns true for each flag, and the
                // check is reported as successful.
                bool isTimeStampExist = checkList.All(res => Convert.ToBoolean(res & 2));
                bool isNotInCRL = checkList.All(res => Convert.ToBoolean(res & 4));
                // Each flag must hold for every signature, so one failing signature turns the
                // whole document result into a warning.
                XtraMessageBox.Show(GetCheckSignatureMessage(isVerify, isTimeStampExist, isNotInCRL),
                                     "Перевірка підписів документа", MessageBoxButtons.OK, isVerify && isNotInCRL
                                                                                               ? MessageBoxIcon.Information
                                                                                               : MessageBoxIcon.Warning);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(e.Message, "Перевірка підписів документа", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Gets the check signature message.
        /// </summary>
        /// <param name="isVerify">if set to <c>true</c> than document successfully was verified.</param>
        /// <param name="haveTimeStamp">if set to <c>true</c> than signs contains time stamp.</param>
        /// <param name="isNotInCrl">if set to <c>true</c> than certificate is not in CRL list.</param>
        /// <returns>The check signature message.</returns>
        private static string GetCheckSignatureMessage(bool isVerify, bool haveTimeStamp,
                                                       bool isNotInCrl)
        {
            string message;
            if (isVerify && isNotInCrl)
            {
                message = haveTimeStamp
                              ? "Перевірка підписів документа пройшла успішно"
                              : "Перевірка підписів документа пройшла успішно, але час\nпостановки деяких підписів не підтверджений міткою часу";
            }
            else
            {
                // Reached when verification fails or some signer certificate is revoked; a revoked
                // certificate gets its own text.
                message = isNotInCrl
                              ? "Документ не пройшов перевірку підписів"
                              : "Документ не пройшов перевірку підписів оскільки деякі\nсертифікати знаходяться в cпиcку відкликаних сертифікатів";
            }

            return message;
        }

        #endregion
    }
}
