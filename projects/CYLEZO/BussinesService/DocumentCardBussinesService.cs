/*
 * Serves document cards over WCF: reads cards, statuses, signers and files through
 * DocumentCardDataAccess, checks CMS signatures, saves cards with a derived workflow status, and
 * sends them to a target organization. Most reads run an inherited session check first and then
 * return the data layer's result unchanged. Signature saving counts the signatures against the
 * owner signer list to pick the new status, then goes through SaveDocumentCard, which writes to
 * the database and records the operation; if the type sends automatically, SendDocument follows.
 * SendDocument builds a transport message with MessageGenerator, hands it to DocumentSender and in
 * every outcome stores a transport status through SaveDocumentStatus, which writes through
 * SaveDocumentCard again. The class keeps no fields of its own, so each call works only from its
 * arguments, the database and the server configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using AppliedProtection;
using CmsFileFormat;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Security.Certificates;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using UserIUtils.Types;
using X509CertificateUtils = AppliedProtection.X509CertificateUtils;
using CYLEZO.Options;

namespace CYLEZO.BussinesService
{
    /// <summary>
    /// Сервіс роботи з документами
    /// </summary>
    [ErrorHandlerAttribute(WriteErrorToWindowsLog = true)]
    [ServiceBehavior(MaxItemsInObjectGraph = 2147483647)]
    public class DocumentCardBussinesService : BussinesService, IDocumentCard
    {
        #region Робота з документами за уніікальним ідентифікатором

        /// <summary>
        /// Отримати інформацію про заявку(документ)
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Інформація про заявку(документ)</returns>
        DocumentCardView IDocumentCard.GetDocumentCardView(int idDocumentCard)
        {
            // The inherited session check runs before the lookup. The view is returned exactly as
            // GetDocumentCardView gives it, so an unknown id yields whatever the data layer
            // returns for it.
            VerificationSessionId();
            DocumentCardView documentCardView = DocumentCardDataAccess.GetDocumentCardView(idDocumentCard);
            return documentCardView;
        }

        #endregion

        #region Робота з документами для відображення в таблиці

        /// <summary>
        /// Отримати список заявок(документів) 
        /// </summary>
        /// <returns>Список заявок(документів)</returns>
        List<DocumentCardView> IDocumentCard.GetDocumentCardViewList(int userId)
        {
            // This method uses the ForCrippledMode variant of the session check, as do
            // ExistDocumentCardsByTarget, ExistDocumentCardsByType and
            // ClearSignersAfterChangeDocumentType. The other session-checked methods use
            // VerificationSessionId.
            VerificationSessionIdForCrippledMode();
            List<DocumentCardView> documentCardView;
            // A positive userId limits the list to that employee's organization and role. Zero or
            // a negative id passes 0 for both filters. The third filter argument is 0 in both
            // branches. The employee view is used without a null check, so a positive id must
            // belong to an existing employee.
            if (userId > 0)
            {
                EmployeeView employeeView = EmployeeDataAccess.GetEmployeeView(userId);
                documentCardView = DocumentCardDataAccess.GetDocumentCardViewList(employeeView.IdOrganization,
                                                                               employeeView.IdUserRole, 0);
            }
            else
                documentCardView = DocumentCardDataAccess.GetDocumentCardViewList(0, 0, 0);
            return documentCardView;
        }

        /// <summary>
        /// Отримати список заявок(документів), для поточного користувача, 
        /// пошук може грунтуватися на унікальному ідентифікаторі документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Список заявок(документів), для поточного користувача</returns>
        List<DocumentCardView> IDocumentCard.GetCurrentUserDocumentCardViewList(int idDocumentCard)
        {
            VerificationSessionId();
            try
            {
                // The caller's employee record comes from GetCurrentUser, and the data layer
                // filters by that user and by the optional document id. Any failure, including one
                // while resolving the user, is rethrown as a plain Exception with the original as
                // InnerException.
                EmployeeView currentUser = GetCurrentUser();
                var documentCardViews = DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(currentUser, idDocumentCard);
                return documentCardViews;
            }
            catch (Exception exception)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про документи поточного користувача", exception);
    }
    }

        /// <summary>
        /// Отримати список заявок(документів), для підписання та відправлення
        /// </summary>
        /// <returns>Список документів для поточного користувача, </returns>
        List<DocumentCardView> IDocumentCard.GetDocumentCardViewToSendList(int idDocumentCard)
        {
            VerificationSessionId();
            try
            {
                // This follows the same pattern as the current-user list: resolve the caller, let
                // the data layer pick the documents ready to sign and send for that user and id,
                // and wrap any failure with a send-specific message.
                EmployeeView currentUser = GetCurrentUser();
                var documentCardViews = DocumentCardDataAccess.GetDocumentCardViewToSendList(currentUser, idDocumentCard);
                return documentCardViews;
            }
            catch (Exception exception)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про документи для відправки", exception);
            }
        }

        /// <summary>
        /// Отримати список заявок(документів), для відображення підписантів документів
        /// </summary>
        /// <returns>Список документів для поточного користувача</returns>
        List<DocumentCardView> IDocumentCard.GetSignedDocumentCardViewList(int idDocumentCard)
        {
            VerificationSessionId();
            try
            {
                // This is the same caller-scoped query for the list of documents with their
                // signers. Only the data-layer method and the wrapping message differ from the
                // neighbouring list methods.
                EmployeeView currentUser = GetCurrentUser();
                var documentCardViews = DocumentCardDataAccess.GetSignedDocumentCardViewList(currentUser, idDocumentCard);
                return documentCardViews;
            }
            catch (Exception exception)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про підписані документи", exception);
            }
        }

        /// <summary>
        /// Отримати список заявок(документів), для відображення подорожі документів
        /// </summary>
        /// <returns>Список документів для поточного користувача</returns>
        List<DocumentCardView> IDocumentCard.GetDeliveredDocumentCardViewList(int idDocumentCard)
        {
            VerificationSessionId();
            try
            {
                // This is the caller-scoped query for delivered documents. Errors are wrapped the
                // same way, so the inner exception holds the real cause.
                EmployeeView currentUser = GetCurrentUser();
                var documentCardViews = DocumentCardDataAccess.GetDeliveredDocumentCardViewList(currentUser, idDocumentCard);
                return documentCardViews;
            }
            catch (Exception exception)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про доставлені документи", exception);
            }
            }

        /// <summary>
        /// Отримати список підписантів для документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <param name="includeStamp">Встановник необхідності врахування в переліку печаток</param>
        /// <returns>Список підписантів для документа</returns>
        List<DocumentSignatureView> IDocumentCard.GetDocumentAllSignersByDocument(int idDocumentCard, bool includeStamp)
        {
            VerificationSessionId();
            // includeStamp is passed through unchanged. CheckSignatureListByDocumentId calls the
            // same data-layer method with true, so stamp signatures are verified there as well.
            var documentSignatureViews =
                DocumentCardDataAccess.GetDocumentAllSignersByDocument(idDocumentCard, includeStamp);
            return documentSignatureViews;
        }

        /// <summary>
        /// Перевіряє наявність документу з вказаним номером документа
        /// </summary>
        /// <param name="numDocumentCard">Номер документу</param>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>True - документ з вказаним номером документа існує</returns>
        bool IDocumentCard.ExistDocumentCardWithNumber(string numDocumentCard, int idDocumentCard)
        {
            // Both the number and the document id go to the data layer, which decides how the id
            // affects the match.
            var result = DocumentCardDataAccess.ExistDocumentCardWithNumber(numDocumentCard, idDocumentCard);
            return result;
        }

        /// <summary>
        /// Для документа перевіряє наявність файлу з наповненням документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>True - існує файл документа</returns>
        bool IDocumentCard.ExistDocumentsFile(int idDocumentCard)
        {
            VerificationSessionId();
            // The data layer alone answers whether file content exists for the document.
            var result = DocumentCardDataAccess.ExistDocumentsFile(idDocumentCard);
            return result;
        }

        /// <summary>
        /// Aкаунта/рахунку на який переноситься документ
        /// </summary>
        /// <param name="idOrganization">Унікальний ідентифікатор Aкаунта/рахунку на який переноситься документ</param>
        /// <returns>True - існує документ з вказанним Aкаунтом/Рахунком, на який слід перенести документ</returns>
        bool IDocumentCard.ExistDocumentCardsByTarget(int idOrganization)
        {
            VerificationSessionIdForCrippledMode();
            // This takes an organization id, the target account the document is moved to, and
            // returns whether any document points at it.
            var result = DocumentCardDataAccess.ExistDocumentCardsByTarget(idOrganization);
            return result;
        }

        /// <summary>
        /// Перевіряє наявність документа з вказанним типом документа
        /// </summary>
        /// <param name="idDocumentType">Унікальний ідентифікатор типу документа</param>
        /// <returns>True - документ з вказанним типом документа</returns>
        bool IDocumentCard.ExistDocumentCardsByType(int idDocumentType)
        {
            VerificationSessionIdForCrippledMode();
            // This asks whether any document card uses the given document type.
            var result = DocumentCardDataAccess.ExistDocumentCardsByType(idDocumentType);
            return result;
        }

        /// <summary>
        /// Очищує список підписантів для документа зі статусом "відправлено", відповідного до вказанного типу документа, змінює статус документа на "зберегти"
        /// </summary>
        /// <param name="idDocumentType">Унікальний ідентифікатор типу документа</param>
        void IDocumentCard.ClearSignersAfterChangeDocumentType(int idDocumentType)
        {
            VerificationSessionIdForCrippledMode();

            // The current user's id is resolved to a full employee record because the data layer
            // needs the employee's name for the changed documents.
            var userId = GetCurrentUserId();

            EmployeeView employeeView = EmployeeDataAccess.GetEmployeeView(userId);
            // This guard throws before any signer is cleared, so an unknown initiator leaves the
            // database untouched.
            if (employeeView == null)
                throw new Exception("Не знайдено в БД користувача-ініціатора команди");

            // The data layer returns one entry per affected document. The Key is logged as the
            // document id and the Value is inserted into the message as the document number.
            var documentsInfo = DocumentCardDataAccess.ClearSignersAfterChangeDocumentType(idDocumentType,
                                                                                           employeeView.Name);
            string messageExecute;

            // Each document gets its own Update record, and the message always names the Save
            // status description.
            foreach (var documentInfo in documentsInfo)
            {
                messageExecute = String.Format("Документу № '{0}' змінено статус на '{1}'", documentInfo.Value,
                                               EnumDescriptionAttribute.GetEnumDescription(DocumentStatuseEnum.Save));

                OperationIsExecuted(NameService.DocumentCardService, ModeModification.Update, messageExecute, documentInfo.Key);
    }
        }

        /// <summary>
        /// Дістати інформацію про файл документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Інформація про файл документа</returns>
        DocumentFileView IDocumentCard.GetDocumentFile(int idDocumentCard)
        {
            VerificationSessionId();
            // This returns the file view for the document, which may hold the body itself or a
            // file path.
            var documentFileView = DocumentCardDataAccess.GetDocumentFileView(idDocumentCard);

            return documentFileView;
        }

        /// <summary>
        /// Перевірка підпису документа
        /// </summary>
        /// <param name="signature">Підпис документа</param>
        /// <param name="certificateOwnersSignature">Сертифікат користувача, що підписав документ </param>
        /// <returns>Комбінація результатів: 1 - перевірка підпису документа 2 - наличие штатна отметка 4 - проверка сертификата</returns>
        int IDocumentCard.CheckSignatureByDocumentContent(byte[] signature, byte[] certificateOwnersSignature)
        {
            // The result is a bit set: 1 means the signature is correct, 2 means a timestamp is
            // present, and 4 means the certificate passed. For example, a valid, timestamped
            // signature from a good certificate gives 1|2|4 = 7. The same signature with a CRL
            // failure gives only 2.
            try
            {
                // Both arrays are required. The ArgumentException thrown here is caught by the
                // outer handler and reaches the caller wrapped.
                if (signature == null || certificateOwnersSignature == null)
                    throw new ArgumentException("Для аналізу необхідно передати підпис документа");

                var certificate = X509CertificateUtils.CreateCertificateByArray(certificateOwnersSignature);
                SignerInfo signerInfo = SignerInfoFactory.SignerInfoFromByteArray(signature);
                // The signing time taken from the SignerInfo is later passed to certificate
                // verification.
                DateTime signTime  = SignerInfoFactory.GetSignTime(signerInfo);

                // GetSignedContent supplies the bytes the signature covers: either the
                // authenticated attributes or a rebuilt base document.
                var signedContent = GetSignedContent(signerInfo);

                bool isSignatureCorrect = SignatureCreation.CheckSignature(signedContent, signerInfo, certificate);
                bool isHavedTimeStamp = SignerInfoFactory.IsSignerInfoHasTimeStamp(signerInfo);
                // The certificate flag starts as true and is cleared only by a CrlException below.
                bool isCertificateCorrect = true;

                // Перевірка сертифікату
                try
                {
                    // A WarningException from verification is ignored, so the certificate bit
                    // stays set. Any exception type other than the two caught here escapes to the
                    // outer catch and aborts the whole check.
                    X509CertificateUtils.VerifyCertificate(certificateOwnersSignature, true, signTime);
                }
                catch (System.ComponentModel.WarningException)
                {
                }
                catch (CrlException)
                {
                    // A CRL failure clears both the certificate bit and the signature bit. Callers
                    // that test bit 0 then treat the signature as failed.
                    isCertificateCorrect = isSignatureCorrect = false;
                }

                // Convert.ToByte turns each bool into 0 or 1 before shifting, so the OR produces
                // an int from 0 to 7.
                var result = Convert.ToByte(isSignatureCorrect) | (Convert.ToByte(isHavedTimeStamp) << 1) | (Convert.ToByte(isCertificateCorrect) << 2);
                return result;
            }
            catch (Exception exception)
            {
                throw new Exception("Помилка під час перевірки підпису документа", exception);
            }
        }

        /// <summary>
        /// Перевиряємо підписи документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <param name="checkAllSignatures">Необхідно перевірити всі підписи після першого некoректного</param>
        /// <returns>Ідентифікатор підпису, комбінація результатів перевірки кожного підпису</returns>
        Dictionary<int, int> IDocumentCard.CheckSignatureListByDocumentId(int idDocumentCard, bool checkAllSignatures)
        {
            // The keys are signature ids and the values are the bit sets from
            // CheckSignatureByDocumentContent, with bit 0 also cleared when the signed digest does
            // not match the stored content. A duplicate signature id would make Add throw, and
            // that error is then wrapped.
            var result = new Dictionary<int, int>();
            try
            {
                // The second argument is true, so stamp signatures are checked along with personal
                // ones.
                var docSignatureViewList = DocumentCardDataAccess.GetDocumentAllSignersByDocument(idDocumentCard, true);
                // The signed attributes hold the hash of the file (or report) as it was signed: a file
                // changed since then is not the signed one. Each is hashed once, when a signature needs it.
                Func<byte[], string> hash = content => content == null ? null : DocumentFile.GetHash(new MemoryStream(content));
                var documentFile = DocumentCardDataAccess.GetDocumentFileView(idDocumentCard);
                // Lazy means the file is read at most once and only if some signature covers the
                // file. The body comes from the database when present, otherwise from FilePath. No
                // file view gives a null hash.
                var fileHash = new Lazy<string>(() => hash(documentFile == null ? null : documentFile.FileBody ?? File.ReadAllBytes(documentFile.FilePath)));
                // The report is fetched only when a signature marked IsForReport needs it.
                var reportHash = new Lazy<string>(() => hash(DocumentCardDataAccess.GetDocumentCardView(idDocumentCard).Report));

                int checkSignatureResult;

                foreach (var docSignView in docSignatureViewList)
                {
                    // The call goes through the interface because CheckSignatureByDocumentContent
                    // is implemented explicitly and cannot be called directly on this.
                    checkSignatureResult = ((IDocumentCard)this).CheckSignatureByDocumentContent(docSignView.Signature,
                                           docSignView.CertificateOwnersSignature);

                    // The MessageDigest attribute is read from the authenticated attributes of the
                    // same signature bytes. Its octets are what the signer hashed.
                    var signedHash = (Asn1OctetString)SignerInfoFactory.SignerInfoFromByteArray(docSignView.Signature)
                                         .GetAuthAttributeValue(CmsAttributes.MessageDigest);
                    // Each signature is compared with the hash of what it covers, the report or
                    // the file. For example, a stored result of 7 whose digest differs becomes 7 &
                    // ~1 = 6: the timestamp and certificate bits are kept but the signature counts
                    // as failed.
                    if (EvdeLia.HexEncoding.ToString(signedHash.GetOctets()) != (docSignView.IsForReport ? reportHash : fileHash).Value)
                        checkSignatureResult &= ~1;

                    result.Add(docSignView.Id, checkSignatureResult);

                    // Without checkAllSignatures, the loop stops at the first signature whose bit
                    // 0 is clear. That signature is already in the result, so the caller sees
                    // which one failed.
                    if (!checkAllSignatures && !Convert.ToBoolean(checkSignatureResult & 0x1))
                    {
                        break;
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                throw new Exception("Помилка під час перевірки підписів документа", exception);
            }
        }

        /// <summary>
        /// Отримаємо підписаний вміст повідомлення
        /// </summary>
        /// <param name="signerInfo">Підписант</param>
        ///  <returns>Підписаний вміст повідомлення</returns>
        private byte[] GetSignedContent(SignerInfo signerInfo)
        {
            byte[] result;
            // When authenticated attributes are present, the signature covers their DER encoding,
            // and the message digest inside them ties it to the content.
            if (signerInfo.AuthenticatedAttributes != null)
                result = signerInfo.AuthenticatedAttributes.GetEncoded();
            else
            {
                // Without authenticated attributes, the signed content is the base document
                // itself. It is rebuilt from the unauthenticated attribute and its document bytes
                // are filled in before encoding.
                Asn1Encodable basDocObj =
                    DocumentFactory.GetUnauthAttributeValue(signerInfo, BaseDocument.BaseDocAttrOid);
                BaseDocument currentBaseDocument = BaseDocument.GetInstance(basDocObj, false);
                // The file name is built here but used only by the large-document fallback below.
                var fileName = currentBaseDocument.DocumentId.Number;

                // The Application value becomes the extension. For example, number "17" with
                // Application "pdf" gives "17.pdf", and an empty Application leaves "17".
                if (!string.IsNullOrEmpty(currentBaseDocument.Application))
                    fileName += "." + currentBaseDocument.Application;

                // The document is looked up by number, not id, because the signature carries only
                // the number.
                var documentCardView =
                    DocumentCardDataAccess.GetDocumentCardByNumber(currentBaseDocument.DocumentId.Number);

                if (documentCardView != null)
                {
                    DocumentFileView documentFileView =
                        DocumentCardDataAccess.GetDocumentFileView(documentCardView.Id);

                    // The stored body is used when present; otherwise the file is read from
                    // FilePath.
                    currentBaseDocument.Document = documentFileView.FileBody
                                                        ??
                                                    File.ReadAllBytes(documentFileView.FilePath);
                }
                else
                {
                    // If no card has that number, the content is read from the configured
                    // directory for large documents.
                    ServerOptions serverOptions = ServerOptions.LoadConfig();

                    // The name comes from the signature data, so it goes through
                    // GetPathInsideDirectory, which rejects names that resolve outside that
                    // directory.
                    string fileAttachment = GetPathInsideDirectory(serverOptions.DirectoryBigDocuments, fileName);

                    currentBaseDocument.Document = File.ReadAllBytes(fileAttachment);
                }

                // The document is encoded again with its content filled in, so the signature is
                // checked against the same structure that was signed.
                result = currentBaseDocument.GetEncoded();
            }
            return result;
        }

        /// <summary>
        /// Сформувати повний шлях до файлу в межах вказаного каталогу
        /// </summary>
        /// <param name="directory">Каталог</param>
        /// <param name="fileName">Ім'я файлу</param>
        /// <returns>Повний шлях до файлу</returns>
        private static string GetPathInsideDirectory(string directory, string fileName)
        {
            // An empty or null directory stands for the current directory. GetFullPath makes the
            // base absolute so it can be compared as a prefix.
            string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // GetFullPath collapses ".." segments. If fileName is rooted, Path.Combine returns it
            // as is, and the prefix check below then rejects it.
            string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
            // The trailing separator stops a sibling from matching. For example, base "/data/docs"
            // gives prefix "/data/docs/", so "/data/docs2/a" fails the check while "/data/docs/a"
            // passes.
            string prefix = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())
                                ? baseDirectory
                                : baseDirectory + Path.DirectorySeparatorChar;

            // The comparison ignores case. For example, directory "/data/docs" with name "../x"
            // resolves to "/data/x", which lacks the prefix and throws ArgumentException.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(String.Format("Неприпустиме ім'я файлу документа '{0}'", fileName));

            return fullPath;
        }

        /// <summary>
        /// Звертається для отримання інформації про поточний статус заявки(документу)
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Інформація про поточний статус заявки(документу)</returns>

        DocumentStatuseView IDocumentCard.GetDocumentStatus(int idDocumentCard)
        {
            VerificationSessionId();
            // This returns the document's current workflow status. SendDocument relies on the same
            // call to choose what it sends.
            var documentStatuseView = DocumentCardDataAccess.GetDocumentStatus(idDocumentCard);
            return documentStatuseView;
        }

        /// <summary>
        /// Звертається для отримання списку статусів заявки(документу)
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Список статусів заявки(документу)</returns>
        List<DocumentStatuseView> IDocumentCard.GetDocumentStatuses(int idDocumentCard)
        {

            VerificationSessionId();
            // This returns every status record of the document as the data layer lists them.
            var documentStatuseView = DocumentCardDataAccess.GetDocumentStatuses(idDocumentCard);
            return documentStatuseView;
        }

        /// <summary>
        /// Отримати інформацію про поточний транспортний статус заявки(документу)
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Інформація про поточний транспортний статус</returns>
        TransportStatuseView IDocumentCard.GetDocumentTransportStatus(int idDocumentCard)
        {
            // The current transport status comes straight from the data layer.
            var transportStatuseView = DocumentCardDataAccess.GetDocumentTransportStatus(idDocumentCard);
            return transportStatuseView;
        }

        /// <summary>
        /// Дістати історію змін транспортного статусу для документа
        /// </summary>
        /// <param name="idDocument">Унікальний ідентифікатор документа</param>
        public List<TransportStatuseView> GetTransportStatusesHistory(int idDocument)
        {
            VerificationSessionId();
            // The transport status history is returned as stored.
            var transportStatusesHistory = DocumentCardDataAccess.GetTransportStatusesHistory(idDocument);
            return transportStatusesHistory;
        }

        #endregion

        #region Збереження данних про документ

        /// <summary>
        /// Збереження або оновлення даних про документ
        /// </summary>
        /// <param name="documentCardView">Інформація про заявку(документ)</param>
        /// <param name="message">Деталізоване повідомлення про операцію</param>
        /// <param name="documentFile">Файл документа</param>
        /// <param name="documentStatuse">Статус документа</param>
        /// <param name="documentSignatures">Підписи документа</param>
        /// <param name="transportStatus">Транспортний статус документа</param>
        /// <returns>Унікальний ідентифікатор документа</returns>
        int IDocumentCard.InsertOrUpdate(DocumentCardView documentCardView, string message, DocumentFileView documentFile,
                                         DocumentStatuseView documentStatuse, 
                                         List<DocumentSignatureView> documentSignatures, TransportStatuseView transportStatus)
    {
            // A message is composed here only when the caller gave none and the status is above
            // zero. Otherwise the caller's text or an empty value is passed on, and
            // SaveDocumentCard then supplies its default.
            string messageExecute = message;
            if (documentStatuse != null && documentStatuse.DocumentStatus > 0 && string.IsNullOrEmpty(messageExecute))
            {
                var documentStatus = documentStatuse.DocumentStatus;

                // Rework always gets a "status changed" message, whether the card is new or
                // existing.
                if (documentStatus == DocumentStatuseEnum.Rework)
                {
                    messageExecute = String.Format("Документу № '{0}' змінено статус на '{1}'",
                                               documentCardView.NumberDocument,
                                               EnumDescriptionAttribute.GetEnumDescription(documentStatus));
                }
                else if (documentCardView.Id <= 0)
                {
                    // A new card (Id zero or less) gets an "added with status" message only for
                    // Save. For other statuses the message stays empty and SaveDocumentCard writes
                    // its default "added" text.
                    if (documentStatus == DocumentStatuseEnum.Save)
                        messageExecute = String.Format("Документ № '{0}' додано зі статусом '{1}'",
                                                       documentCardView.NumberDocument,
                                                       EnumDescriptionAttribute.GetEnumDescription(documentStatus));
                }
                else if (documentCardView.Id > 0 && documentStatus == DocumentStatuseEnum.Save)
                {
                    // For an existing card being saved, the stored status decides the wording. For
                    // example, card 5 moving from Rework to Save gets "status changed to Save",
                    // and one already in Save gets the default update text.
                    var presentDocumentStatus = DocumentCardDataAccess.GetDocumentStatus(documentCardView.Id);

                    // A card with an Id but no status record stops the save here, before anything
                    // is written.
                    if (presentDocumentStatus == null)
                        throw new Exception(String.Format("Помилка при збережені даних про документ № '{0}': не знайдено попередній статус документа",
                                                       documentCardView.NumberDocument));

                    if (presentDocumentStatus.DocumentStatus == DocumentStatuseEnum.Rework)
                    {
                        messageExecute = String.Format("Документу № '{0}' змінено статус на '{1}'",
                                                   documentCardView.NumberDocument,
                                                   EnumDescriptionAttribute.GetEnumDescription(documentStatus));
                    }
                }
            }

            return SaveDocumentCard(documentCardView, messageExecute, documentFile, documentStatuse, documentSignatures,
                             transportStatus);
        }

        /// <summary>
        /// Збереження підпису під документом
        /// </summary>
        /// <param name="documentCard">Інформація про заявку(документ)</param>
        /// <param name="docSignatureViews">Інформація про підписи документа</param>
        /// <param name="documentFile">Файл документа</param>
        /// <param name="documentStatuse">Статус документа</param>
        /// <param name="transportStatuse">Транспортний статус документа</param>
        void IDocumentCard.
            SaveSignature(DocumentCardView documentCard, List<DocumentSignatureView> docSignatureViews,
                          DocumentFileView documentFile,
                          DocumentStatuseView documentStatuse,
                          TransportStatuseView transportStatuse)
        {
            // The new status is derived from how many signatures exist against how many owner
            // signers the document type requires. The first branch that matches wins.
            bool checkStamp = false;
            bool isSigned = false;

            DocumentStatuseView presentDocumentStatus;
            List<DocumentSignatureView> signatures;

            var newDocumentStatus = new DocumentStatuseView
                                {
                                    DateCreated = DateTime.Now,
                                    DocumentStatus = DocumentStatuseEnum.None
                                };

            // For a saved card, the stored signatures plus the incoming ones are counted. For a
            // new card, only the incoming ones are counted.
            if (documentCard.Id > 0)
            {
                presentDocumentStatus = DocumentCardDataAccess.GetDocumentStatus(documentCard.Id);

                signatures = DocumentCardDataAccess.GetDocumentSignersByDocument(documentCard.Id, false, true);
                signatures.AddRange(docSignatureViews);
            }
            else
            {
                // A new card without a caller status starts from the None status built above, so
                // any derived status differs from it and counts as a change.
                presentDocumentStatus = documentStatuse ?? newDocumentStatus;
                signatures = docSignatureViews;
            }

            var ownerSignerViews = OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(documentCard.IdTypeDocument, 0, false);

            // Too few signatures gives LackSignature. For example, 3 required signers with 2
            // stored and none incoming gives LackSignature, and one more incoming signature moves
            // on to the stamp check.
            if (ownerSignerViews.Count > signatures.Count)
            {
                newDocumentStatus.DocumentStatus = DocumentStatuseEnum.LackSignature;
            }
            else
            {
                // checkStamp is true when at least one of the counted signatures is a stamp.
                checkStamp = signatures.Count(s => s.IsStamp) > 0;

                // If no owner signer needs a stamp, or a stamp is present, the card is fully
                // signed. The creator's copy becomes Signed and the receiver's becomes Sent. If a
                // stamp is required but absent, the status is Signing.
                if (ownerSignerViews.Count(s => s.IsHavedStamp) == 0 || checkStamp)
                {
                    isSigned = true;
                    newDocumentStatus.DocumentStatus = documentCard.Creator ? DocumentStatuseEnum.Signed : DocumentStatuseEnum.Sent;
                }
                else
                    newDocumentStatus.DocumentStatus = DocumentStatuseEnum.Signing;
            }

            if (newDocumentStatus.DocumentStatus == DocumentStatuseEnum.None)
                return;

            string messageExecute = null;

            // With an unchanged status, only an Update record without a message is written here.
            // messageExecute stays null, so SaveDocumentCard adds its own default entry as well.
            if(presentDocumentStatus.DocumentStatus == newDocumentStatus.DocumentStatus)
                OperationIsExecuted(NameService.DocumentCardService, ModeModification.Update, null, documentCard.Id);
            else
            {
                // The initiator is recorded against the document owner's organization UID.
                OrganizationView organizationView = OrganizationDataAccess.GetOrganizationView(documentCard.IdOwnerDocument);

                // The employee is found by the key identifier of the incoming signature with the
                // highest Id. At least one incoming signature is required, because Last throws on
                // an empty list.
                EmployeeView employeeView = EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(docSignatureViews.OrderBy(ds => ds.Id).Last().KeyIdentifier);

                newDocumentStatus.UIDOrganizationInitiator = organizationView.UID;
                // When a stamp is present, the organization's name is recorded as the initiator
                // instead of the employee's.
                newDocumentStatus.NameEmployeeInitiator = checkStamp ? organizationView.Name : employeeView.Name;

                messageExecute = String.Format("Документу № '{0}' змінено статус на '{1}'",
                                                   documentCard.NumberDocument,
                                                   EnumDescriptionAttribute.GetEnumDescription(newDocumentStatus.DocumentStatus));

                // On the receiving side (not Creator), a change to Sent replaces the caller's
                // transport status with NotSend, dated now.
                if (!documentCard.Creator && 
                    (newDocumentStatus.DocumentStatus == DocumentStatuseEnum.Sent ||
                        newDocumentStatus.DocumentStatus == DocumentStatuseEnum.Rework))
                {
                    transportStatuse = new TransportStatuseView
                        {
                            TransportStatus = TransportStatus.NotSend,
                            DateCreated = DateTime.Now
                        };
                }

            }

            // Only the incoming signatures are passed for saving. The stored ones were combined
            // above just for counting.
            int documentId = SaveDocumentCard(documentCard, messageExecute, documentFile, newDocumentStatus, docSignatureViews,
                                                  transportStatuse);

            // The document type decides whether a fully signed card is sent right after it is
            // saved.
            var ownerDocumentTypeView =
                OwnerDocumentTypeDataAccess.GetOwnerDocumentType(documentCard.IdTypeDocument);

            // The id returned by the save is used, so a card inserted in this call can be sent
            // too. SendDocument is reached through the interface because it is implemented
            // explicitly.
            if (ownerDocumentTypeView.AutoSending && isSigned) ((IDocumentCard)this).SendDocument(documentId);
        }

        /// <summary>
        /// Збереження даних про документ 
        /// </summary>
        /// <param name="documentCardView">Інформація про заявку(документ)</param>
        /// <param name="messageExecute">Деталізоване повідомлення про операцію</param>
        /// <param name="documentFile">Файл документа</param>
        /// <param name="documentStatuse">Статус документа</param>
        /// <param name="documentSignatures">Підписи документа</param>
        /// <param name="transportStatuse">Транспортний статус документа</param>
        /// <returns>Унікальний ідентифікатор документа</returns>
        private int SaveDocumentCard(DocumentCardView documentCardView, string messageExecute, DocumentFileView documentFile = null,
                                     DocumentStatuseView documentStatuse = null, IEnumerable<DocumentSignatureView> documentSignatures = null, 
                                     TransportStatuseView transportStatuse = null)
        {
            // The signature views are converted to DocumentSignature entities. A null sequence
            // stays null rather than becoming an empty list.
            List<DocumentSignature> documentSignatureViews = null;

            if (documentSignatures != null)
                documentSignatureViews =
                    documentSignatures.Select(
                        docSignView =>
                        new DocumentSignature(docSignView)).ToList();

            // Add or Update is decided from the Id before the insert, because the Id the data
            // layer returns is no longer zero for a new card.
            ModeModification modeModification = documentCardView.Id > 0
                                                    ? ModeModification.Update
                                                    : ModeModification.Add;
            
            int documentId = DocumentCardDataAccess.InsertOrUpdate(documentCardView, documentFile, documentStatuse
                                                                  , documentSignatureViews, transportStatuse);

            var messageResult = messageExecute;

            // This is the default text when no message was supplied: "added" for new cards and
            // "data updated" for existing ones, with the document number.
            if (string.IsNullOrEmpty(messageResult))
                messageResult = string.Format(modeModification == ModeModification.Add ? "Документ № '{0}' додано" : "Оновлені дані документа № '{0}'",
                                          documentCardView.NumberDocument);

            // The operation record uses the id returned by InsertOrUpdate, so a new card is logged
            // under its new id.
            OperationIsExecuted(NameService.DocumentCardService, modeModification, messageResult, documentId);

            return documentId;
        }

        /// <summary>
        /// Видалити заявку(документ)
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        void IDocumentCard.DeleteDocumentCard(int idDocumentCard)
        {
            VerificationSessionId();
            // The data layer returns the number of the deleted card, and that number is used in
            // the log message.
            string numberDocument = DocumentCardDataAccess.DeleteDocumentCard(idDocumentCard);
            OperationIsExecuted(NameService.DocumentCardService, ModeModification.Delete,
                                String.Format("Документ № '{0}' видалено", numberDocument), idDocumentCard);
        }
        #endregion

        #region Транспортна складова

        /// <summary>
        /// Відправити документ
        /// </summary>
        /// <param name="idDocument">Унікальний ідентифікатор документа</param>
        void IDocumentCard.SendDocument(int idDocument)
        {
            // Список статусів документа, відповідного яким може бути відправлений документ
            var documentStatuses = new List<DocumentStatuseEnum>
                                       {
                                           DocumentStatuseEnum.Signed,
                                           DocumentStatuseEnum.Sent
                                       };

            // These are declared outside the try so the finally block can store a transport status
            // whether sending succeeded or failed.
            TransportStatuseView transportStatuse = null;

            DocumentCardView documentCardView = null;
            OrganizationView targetOrganization = null;

            try
            {
                // The card, its type, its current status and both organizations are loaded first.
                // Any missing piece throws and ends up as an ErrorSend status.
                documentCardView = DocumentCardDataAccess.GetDocumentCardView(idDocument);

                if (documentCardView == null)
                    throw new Exception(String.Format("Не знайдено об'єкт документа з унікальним ідентифікатором '{0}'", idDocument));

                OwnerDocumentTypeView ownerDocumentTypeView = OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(
                    documentCardView.IdTypeDocument);

                if (ownerDocumentTypeView == null)
                    throw new Exception(String.Format("Не знайдено тип документа № '{0}'", documentCardView.NumberDocument));

                DocumentStatuseView documentStatuseView =
                    DocumentCardDataAccess.GetDocumentStatus(documentCardView.Id);

                if (documentStatuseView == null)
                    throw new Exception(String.Format("Статус для документа № '{0}' невизначено", documentCardView.NumberDocument));

                OrganizationView ownerOrganization = OrganizationDataAccess.GetOrganizationView(
                    documentCardView.IdOwnerDocument);

                targetOrganization = OrganizationDataAccess.GetOrganizationView(
                    documentCardView.IdTargetDocument);

                byte[] targetOrgSertForEncryption = null;

                // Encryption needs both the server setting and a certificate on the target
                // organization. Without the certificate, the message goes out unencrypted rather
                // than failing.
                var serverOptions = ServerOptions.LoadConfig();
                bool encrypt = serverOptions.UseEncryption;

                if (encrypt)
                {
                    if (targetOrganization.CertForEncryption == null || targetOrganization.CertForEncryption.Length == 0)
                        encrypt = false;
                    else
                        targetOrgSertForEncryption =
                            X509CertificateUtils.CreateCertificateByArray(
                                FileUtil.GetFileBodyFromContent(targetOrganization.CertForEncryption)).GetEncoded();
                }

                // The encryption certificate is null when not encrypting. The Transport type is a
                // starting value that the branches below always overwrite.
                var messageGenerator = new MessageGenerator(HighUsageServerVariable.ProviderParams.ProviderType,
                                                            targetOrgSertForEncryption
                                                            , serverOptions.EncAlgOID)
                                           {
                                               Type = TransportMessage.Transport,
                                               Sender = ownerOrganization.UID,
                                               Receiver = targetOrganization.UID
                                           };

                // The workflow status selects the payload: Rework sends a rework notice, Signed or
                // Sent sends the report or the base document, and any other status throws. The
                // thrown error is recorded as ErrorSend.
                var documentStatus = documentStatuseView.DocumentStatus;
                // доработка
                if (documentStatus == DocumentStatuseEnum.Rework)
                {
                    messageGenerator.Document = CreateReworkDocument(documentCardView, ownerDocumentTypeView,
                                                                     documentStatuseView);
                    messageGenerator.Type = TransportMessage.Rework;
                }
                else if(documentStatuses.Contains(documentStatus))
                {
                    // A type that uses an outer processor sends the stored report when one exists.
                    // Without a report, it falls back to the base document.
                    if (ownerDocumentTypeView.UseOuterProcessor && documentCardView.Report != null)
                    {
                        messageGenerator.Document = ReportMessage.GetInstance(Asn1Object.FromByteArray(documentCardView.Report));
                        messageGenerator.Type = TransportMessage.Report;
                    }
                    else
                    {
                        BaseDocument currentBasDocument = CreateBaseDocument(documentCardView, ownerDocumentTypeView);
                        messageGenerator.Document = currentBasDocument;
                        // The message type is taken from the base document's type OID, which comes
                        // from the owner document type.
                        messageGenerator.Type = currentBasDocument.Type;
                    }
                }
                else
                {
                    throw new Exception(string.Format("Документ № '{0}' неможливо відправити, оскільки статус документа не відповідає вимогам",
                        documentCardView.NumberDocument));
                }
                
                // Each signature and its signer certificate are added as a pair, in the order the
                // data layer returns them.
                List<DocumentSignatureView> documentSignatureViews = DocumentCardDataAccess.GetDocumentSignersByDocument(
                    documentCardView.Id, true, true);

                foreach (var documentSignatureView in documentSignatureViews)
                {
                    messageGenerator.AddSignerInfo(documentSignatureView.Signature.ToArray());
                    messageGenerator.AddSignerCertificate(
                        documentSignatureView.CertificateOwnersSignature.ToArray());
                }

                // GenerateTransportMessage encrypts only when encrypt is still true after the
                // certificate check above.
                byte[] messageResult = messageGenerator.GenerateTransportMessage(true, encrypt);
                
                var fileNameTransport = HighUsageServerVariable.CreateTransportFileName(documentCardView.NumberDocument);

                // An unencrypted base document is sent with the file content as a separate stream,
                // because CreateBaseDocument embeds the content only when UseEncryption is on.
                // Reports and rework notices are always sent as the message alone.
                if(messageGenerator.Document is BaseDocument)
                {
                    if (encrypt)
                        DocumentSender.SendDocument(messageResult, ownerOrganization, targetOrganization,
                                             fileNameTransport);
                    else
                    {
                        Stream documentFileStream = FileUploadClient.GetDocumentFileContent(idDocument);
                        // The attachment takes the card number plus the original file's extension.
                        // For example, number "A-15" with file "scan.pdf" gives "A-15.pdf".
                        string fileName =
                            string.Format("{0}{1}",
                                          documentCardView.NumberDocument,
                                          Path.GetExtension(
                                              DocumentCardDataAccess.GetDocumentFileView(idDocument).NameFile));

                        DocumentSender.SendDocument(messageResult, documentFileStream, fileName, ownerOrganization, targetOrganization, fileNameTransport);
                    }
                }
                else
                    DocumentSender.SendDocument(messageResult, ownerOrganization, targetOrganization,
                                             fileNameTransport);

               // The Send status is created only after DocumentSender returns, so any failure
               // before this point leaves one of the error statuses below.
               transportStatuse = new TransportStatuseView
                                   {
                                       Comment = "Документ відправлено",
                                       TransportStatus = TransportStatus.Send
                                   };
            }
            catch (EndpointNotFoundException)
            {
                // An unreachable endpoint is recorded as ErrorSend but not rethrown, so the caller
                // returns normally. When the target is known, its transport channel is named in
                // the comment.
                transportStatuse = new TransportStatuseView
                                        {
                                            TransportStatus = TransportStatus.ErrorSend,
                                            Comment = targetOrganization != null ? 
                                                        string.Format("Помилка під час відправки документа за допомогою транспортного каналу '{0}'. Можливо, відповідна транспортна служба не запущена.",
                                                                     targetOrganization.TransportChannel) : 
                                                        "Помилка під час відправки документа. Необхідно перевірити чи запущені транспортні служби"
                                        };
            }
            catch (Exception exception)
            {
                transportStatuse = new TransportStatuseView
                    {
                        TransportStatus = TransportStatus.ErrorSend
                    };

                // The exception text is cut to the Comment column's size in the database. For
                // example, with a 255-character column, a 300-character message keeps its first
                // 255 characters.
                var maxSizeField = NHibernateHelper.GetFieldSizeInDb(transportStatuse, "Comment");

                transportStatuse.Comment = exception.Message.Length > maxSizeField
                                               ? exception.Message.Substring(0, maxSizeField)
                                               : exception.Message;
                
                // Other errors are rethrown wrapped, after the finally block has stored the
                // ErrorSend status.
                throw new Exception("Виникла помилка під час відправлення документа", exception);
            }
            finally
            {
                ((IDocumentCard)this).SaveDocumentStatus(documentCardView, transportStatuse);
            }
        }

        /// <summary>
        /// Сформувати базовий документ
        /// </summary>
        /// <param name="documentCard">Інформація про заявку(документ)</param>
        /// <param name="ownerDocumentType">Інформація про тип документа</param>
        /// <returns>Базовий документ</returns>
        private BaseDocument CreateBaseDocument(DocumentCardView documentCard,
                                                OwnerDocumentTypeView ownerDocumentType = null)
        {
            try
            {
                // The file view supplies the Application value, the original file name, of the
                // base document.
                DocumentFileView documentFileView =
                    DocumentCardDataAccess.GetDocumentFileView(documentCard.Id);

                // SendDocument passes the type it already loaded. GetDocumentFileWithSigns passes
                // none, so the type is loaded here.
                ownerDocumentType = ownerDocumentType ?? OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);
                if (ownerDocumentType == null)
                    throw new Exception(String.Format("Не знайдено тип документа № '{0}'", documentCard.NumberDocument));

                string userDocTypeOid = ownerDocumentType.UserDocumentTypeOid;

                // A type without a user document type OID cannot produce a base document, so
                // preparation stops here.
                if (string.IsNullOrEmpty(userDocTypeOid))
                    throw new Exception(String.Format("Не знайдено порядок погодження документа № '{0}'", documentCard.NumberDocument));

                var messageResult = new BaseDocument
                {
                    Type = new DerObjectIdentifier(userDocTypeOid),
                    DocumentId = new DocumentId
                    {
                        Number = documentCard.NumberDocument
                    },
                    Application = documentFileView.NameFile,
                    Comments = documentCard.Comment
                };
                
                // The file bytes are embedded only when encryption is configured. This is why an
                // unencrypted send attaches the file separately.
                if (ServerOptions.LoadConfig().UseEncryption)
                {
                    var memoryStream = new MemoryStream();
                    
                    FileUploadClient.GetDocumentFileContent(documentCard.Id).CopyTo(memoryStream);

                    messageResult.Document = memoryStream.ToArray();
                }
                
                return messageResult;
            }
            catch (Exception exception)
            {
                // All preparation errors, including the two above, reach the caller wrapped under
                // one message.
                throw new Exception("Помилка при підготовці документа для відправки", exception);
            }
        }

        /// <summary>
        /// Сформувати повідомлення про доробку
        /// </summary>
        /// <param name="documentCard">Інформація про заявку(документ)</param>
        /// <param name="ownerDocumentType">Інформація про тип документа</param>
        /// <param name="documentStatuse">Інформаці япро статус документа</param>
        /// <returns>Повідомлення про доробку</returns>
        private ReworkDocument CreateReworkDocument(DocumentCardView documentCard,
                                                  OwnerDocumentTypeView ownerDocumentType,
                                                  DocumentStatuseView documentStatuse)
        {
            try
            {
                // The type must have an OID even though the rework notice carries only the status
                // description and the document number.
                string userDocTypeOid = ownerDocumentType.UserDocumentTypeOid;
                if (string.IsNullOrEmpty(userDocTypeOid))
                    throw new Exception(String.Format("Не знайдено порядок погодження документа № '{0}'", documentCard.NumberDocument));

                var messageResult = new ReworkDocument
                    {
                        Message = documentStatuse.DescriptionOfStatus,
                        DocumentId = new DocumentId
                        {
                            Number = documentCard.NumberDocument
                        }
                    };

                return messageResult;
            }
            catch (Exception exception)
            {
                throw new Exception("Помилка при підготовці документа для відправки", exception);
            }
        }

        /// <summary>
        /// Зберегти статус транспортного статусу
        /// </summary>
        /// <param name="documentCard">Інформація про заявку(документ)</param>
        /// <param name="transportStatuse">Інформація про транспортний статус документа</param>
        void IDocumentCard.SaveDocumentStatus(DocumentCardView documentCard, TransportStatuseView transportStatuse)
        {
            // The time is set here, so callers build the transport status without a date.
            transportStatuse.DateCreated = DateTime.Now;
            // Only the transport status is written: file, status and signatures are passed as
            // null. The operation record names the new transport status.
            this.SaveDocumentCard(documentCard, String.Format("Для документа № '{0}' встановлено транспортний статус '{1}'",
                                           documentCard.NumberDocument,
                                           EnumDescriptionAttribute.GetEnumDescription(transportStatuse.TransportStatus)),
                             null, null, null, transportStatuse);
        }

        /// <summary>
        /// Відправити квитанцію
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        void IDocumentCard.SendDocumentTicket(int idDocumentCard)
        {
            // The ticket is stored on the card itself. It is sent between the same owner and
            // target organizations as the document.
            var documentCardView = DocumentCardDataAccess.GetDocumentCardView(idDocumentCard);

            OrganizationView ownerOrganization = OrganizationDataAccess.GetOrganizationView(
                documentCardView.IdOwnerDocument);

            OrganizationView targetOrganization = OrganizationDataAccess.GetOrganizationView(
                documentCardView.IdTargetDocument);

            var documentTicket = documentCardView.Ticket;

            // A null or empty ticket throws before anything is sent.
            if (documentTicket == null || documentTicket.Length == 0)
                throw new Exception(String.Format("Неможливо відправити квитанцію для документа № '{0}'. Квитанція відсутня.",
                                                  documentCardView.NumberDocument));

            string fileNameTransport =
                HighUsageServerVariable.CreateTransportFileName(documentCardView.NumberDocument);

            // The transport file name is built from the document number, the same way SendDocument
            // builds it.
            DocumentSender.SendTicket(documentTicket, ownerOrganization, targetOrganization, fileNameTransport);

            // Sending a ticket writes only a log message. No transport status is stored and no
            // operation record is made.
            WriteLogMessage(String.Format("Квитанцію для документа № '{0}' відправлено", documentCardView.NumberDocument),
                            TypeLogMessage.Information, 0);
        }
        #endregion

        #region Робота з документами для відображення в таблиці

        /// <summary>
        /// Дістати наступних підписантів
        /// </summary>
        /// <param name="idDocument">Унікальний ідентифікатор документа</param>
        /// <returns>Список підписантів, що підписують після того, хто знаходиться у роботі</returns>
        public List<OwnerSignerView> GetUserRoleNextSubscriber(int idDocument)
        {
            VerificationSessionId();
            // The data layer determines which owner signers come after the current one for this
            // document.
            var ownerDocumentTypeView = OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(idDocument);
            return ownerDocumentTypeView;
        }

        #endregion

        /// <summary>
        /// Дістати інформаційне повідомлення для документа
        /// </summary>
        /// <param name="idDocumentCard">Унікальний ідентифікатор документа</param>
        /// <returns>Повідомлення універсального коннектора</returns>
        byte[] IDocumentCard.GetReportMessage(int idDocumentCard)
        {
            try
            {
                // The stored report is an ASN.1-encoded ReportMessage, and only its inner Message
                // bytes are returned.
                var documentCard = DocumentCardDataAccess.GetDocumentCardView(idDocumentCard);

                // A card without a report makes ToArray throw, and that surfaces as the wrapped
                // error below.
                var itemReport = documentCard.Report.ToArray();

                ReportMessage reportMessage = ReportMessage.GetInstance(Asn1Object.FromByteArray(itemReport));

                return reportMessage.Message;
            }
            catch (Exception exception)
            {
                throw new Exception("Помилка при спробі прочитати звіт для документа", exception);
            }
        }

        /// <summary>
        /// Дістати офрмлений документ з підписами
        /// </summary>
        /// <param name="idDocument">Унікальний ідентифікатор документа</param>
        /// <returns>Базовий документ з підписами</returns>
        byte[] IDocumentCard.GetDocumentFileWithSigns(int idDocument)
        {
            // This generator is created without provider or encryption settings, because it only
            // assembles signed data.
            var signerData = new MessageGenerator();

            var documentCard = DocumentCardDataAccess.GetDocumentCardView(idDocument);

            // Through CreateBaseDocument, the file bytes end up inside the result only when
            // UseEncryption is on.
            BaseDocument currentBasDocument = CreateBaseDocument(documentCard);
            signerData.Document = currentBasDocument;
            signerData.Type = currentBasDocument.Type;

            // The signatures are fetched with the same arguments SendDocument uses, so the output
            // carries the same signers as a sent message.
            List<DocumentSignatureView> documentSignatureViews = DocumentCardDataAccess.GetDocumentSignersByDocument(
                idDocument, true, true);

            foreach (DocumentSignatureView documentSignatureView in documentSignatureViews)
            {
                signerData.AddSignerInfo(documentSignatureView.Signature);
                signerData.AddSignerCertificate(documentSignatureView.CertificateOwnersSignature);
            }

            // GenerateSignedData builds a CMS ContentInfo around the base document and the added
            // signer infos and certificates, and its DER encoding is returned.
            ContentInfo docWithSigns = signerData.GenerateSignedData();

            return docWithSigns.GetDerEncoded();
        }
    }
}
