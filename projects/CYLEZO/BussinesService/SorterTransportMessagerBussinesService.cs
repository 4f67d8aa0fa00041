/*
 * Receives transport messages exchanged between organizations and turns them into stored document
 * cards, statuses, signatures and reply tickets. ParseDocument decodes and decrypts an incoming
 * message and resolves the sender and receiver organizations through ParsingTransportDocument. It
 * then checks the signatures and branches on the message type: it records a report, applies a
 * ticket to a sent card, creates a new card or updates an existing one. Most failures are answered
 * with a ticket from CreateAndSendTicket before the exception is rethrown. LoadDocumentFromOutside
 * accepts gateway uploads and answers with an encoded ticket. Files move between a configured
 * folder and the database by size, and received cards may be exported to disk and processed
 * asynchronously, with automatic signing through subscribed client callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using UserIUtils.Types;
using CYLEZO.ClientService;
using CYLEZO.DataAccess;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using AppliedProtection;
using EvdeLia;

using Org.BouncyCastle.Cms;

using Org.BouncyCastle.X509;

using CmsFileFormat;

using static EvdeLia.ModNki;


namespace CYLEZO.BussinesService
{
    using DataAccess = CYLEZO.DataAccess.DataAccess;

    /// <summary>
    /// Сервис обработки сообщений от вторичных продуктов
    /// </summary>
    [ErrorHandlerAttribute(WriteErrorToWindowsLog = true, LogMessageType = TypeLogMessage.Critical)]
    [ServiceBehavior(MaxItemsInObjectGraph = Int32.MaxValue)]
    public class SorterTransportMessagerBussinesService : BussinesService, ISorterTransportMessager
    {
        /// <summary>
        /// Handles one encoded transport message pushed to this server. The first block only
        /// decodes, decrypts and resolves organizations. Any failure there becomes an
        /// ArgumentException, because no document number is known yet to report on. After that
        /// block, every branch uses documentNumber, recieverOrganization (this side) and
        /// senderOrganization (the remote side) to log, record statuses and send tickets back to
        /// the sender.
        /// </summary>
        void ISorterTransportMessager.ParseDocument(byte[] file)
        {
            // Declared before the try so the code after the decode block can still use them;
            // ParsingTransportDocument fills the two organizations through ref.
            OrganizationView senderOrganization = null;
            OrganizationView recieverOrganization = null;
            TransportMessage decodedTransport;
            IDocument parsedDocument;
            string documentNumber;
            try
            {
                // Loaded here for the decryption container and PIN; the save step below loads the
                // options again for the folder path.
                var serverOptions = ServerOptions.LoadConfig();

                // The raw bytes must hold a DER-encoded ASN.1 transport structure; malformed input
                // throws here and is wrapped by the catch below.
                decodedTransport = TransportMessage.GetInstacne(Asn1Object.FromByteArray(file));

                // Decrypts with the server's container name and PIN from the options and the
                // provider type from HighUsageServerVariable. The message is passed by ref, so
                // parsing below works on whatever decodedTransport holds after this call. When the
                // result is null, the disk write below is skipped.
                var decryptedDocument =
                    DocumentFactory.DecryptTransportMessage(ref decodedTransport,
                                                            HighUsageServerVariable.ProviderParams.ProviderType,
                                                            serverOptions.ContainerName, serverOptions.PINEncrypt);

                // Uses the overload that identifies the sender as an organization, so errors
                // propagate to the catch below instead of becoming a ticket; both organization
                // references are set on success.
                parsedDocument = ParsingTransportDocument(decodedTransport, ref recieverOrganization,
                                                              ref senderOrganization);

                // A null parse result ends processing with no ticket, no log entry and no
                // exception.
                if (parsedDocument == null)
                    return;

                documentNumber = parsedDocument.DocumentId.Number;

                // The decrypted payload is written to DirectoryBigDocuments, named with the
                // document number plus the extension of the Application name. For example number
                // 'A-15' with Application 'scan.pdf' gives 'A-15.pdf'. The Transport branch and
                // LoadDocumentinOnlineMode later open this same file by the same name.
                // GetPathInFolder throws when the resulting name would resolve outside that
                // folder.
                if ((decryptedDocument != null) && (parsedDocument is BaseDocument))
                {
                    var doc = parsedDocument as BaseDocument;
                    String filename = documentNumber;
                    if (!String.IsNullOrEmpty(doc.Application)) filename += Path.GetExtension(doc.Application);
                    filename = GetPathInFolder(ServerOptions.LoadConfig().DirectoryBigDocuments, filename);
                    File.WriteAllBytes(filename, decryptedDocument);
                }
            }
            catch (Exception ex)
            {

                //делаю так, потому как у меня нет документа, нет ничего, что бы занести в статус
                throw new ArgumentException("Помилка при спробі прочитати вхідне повідомлення", ex);
            }

            //загрузка необходимых входных переменных для работы следующих последующих процедур
            CurrentOrgEmployees = DataAccess.EmployeeDataAccess.GetEmployeeViewList(recieverOrganization.Id).ToDictionary(empl => empl.Id, empl => empl.IdUserRole);

            #region Проверка подписи под полученным документом
            // Only Report, TicketWithSign and Transport messages get a format string here. A plain
            // Ticket leaves message empty and skips the signature block, so documentSignature
            // stays an empty list and cmsSignedData stays null. The CurrentOrgEmployees map built
            // above holds the receiving organization's employees (employee Id to role Id) and is
            // narrowed later for new Transport documents.
            String message = String.Empty;

            if (decodedTransport.Type.Id == TransportMessage.Report.Id)
                message = "Звіт до документа № '{0}' має невірний підпис ";
            else if (decodedTransport.Type.Id == TransportMessage.TicketWithSign.Id)
                message = "Квитанція до документа № '{0}' має невірний підпис";
            else if (decodedTransport.Type.Id == TransportMessage.Transport.Id)
                message = "Документ № '{0}' має невірний підпис";

            var documentSignature = new List<DocumentSignatureView>();
            CmsSignedData cmsSignedData = null;

            if (!String.IsNullOrEmpty(message))
            {
                // The transport content is read as CMS signed data; the Transport branch later
                // reads its SignedContentType and relies on this object having been set here.
                cmsSignedData = new CmsSignedData(decodedTransport.Content.GetEncoded());

                try
                {
                    // Signatures are extracted without gateway checks (isFromGateway false), so
                    // every view keeps IdUserRole 0 and IsOwner false.
                    documentSignature = ConversionSignatures(cmsSignedData, false);
                    foreach (var sign in documentSignature)
                    {
                        // The verification result is a bit mask. The bit with value 1 must be set
                        // for a valid signature, and the bit with value 4 must be set for the
                        // certificate to pass the revocation test. For example a result of 5
                        // passes both, 1 fails the revocation test, and 4 already fails on
                        // validity.
                        var result = ClientService.DocumentCardClient.CheckSignatureByDocumentContent(
                        sign.Signature,
                        sign.CertificateOwnersSignature);

                        bool isValid = Convert.ToBoolean(result & 1);

                        if (!isValid)
                            throw new Exception(String.Format(message, documentNumber));

                        if (!Convert.ToBoolean(result & 4))
                        {
                            // Replaces the format string, so the catch below reports the
                            // revocation text instead of the type-specific invalid-signature text.
                            message = "Сертифікат, за допомогою якого було створено один із підписів документа № '{0}', знаходиться в списку відкликаних сертифікатів";
                            throw new Exception(String.Format(message, documentNumber));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any extraction or verification failure is logged and answered with a
                    // WrongSignature ticket from this receiving organization to the sender. It is
                    // then rethrown as an ArgumentException before any card is read or changed.
                    WriteErrorLogMessage(new Exception(string.Format("Отримання документа № '{0}': {1}", documentNumber, ex.Message), ex));
                    CreateAndSendTicket(documentNumber, ex.Message, TicketStatus.WrongSignature, recieverOrganization, senderOrganization);
                    throw new ArgumentException(ex.Message, ex);
                }
            }
            #endregion

            // A report needs an existing card that has no report yet. The lookup and checks sit in
            // their own try, so a failure there sends a GeneralError ticket, while the save path
            // below sends an Ok ticket.
            if (decodedTransport.Type.Id == TransportMessage.Report.Id)
            {
                #region Сохранение документа формата "Отчет"
                DocumentCardView documentCard;
                try
                {
                    //проверяем наличие документа и принятого отчета в системе
                    documentCard = DataAccess.DocumentCardDataAccess.GetDocumentCardByNumber(documentNumber);

                    if (documentCard == null)
                        throw new Exception(String.Format("Документ № '{0}' не знайдено! Прийняти звіт неможливо.", documentNumber));
                    
                    // A second report for the same number is refused rather than overwriting the
                    // first.
                    if (documentCard.Report != null)
                        throw new Exception(String.Format("Для документа № '{0}' вже прийнято звіт", documentCard.NumberDocument));
                }
                catch (Exception ex)
                {
                    CreateAndSendTicket(documentNumber, ex.Message, TicketStatus.GeneralError, recieverOrganization,
                                        senderOrganization);
                    // Rethrown after the ticket so the caller still sees the failure.
                    throw;
                }

                //записываем полученный отчет
                documentCard.Report = ((ReportMessage)parsedDocument).GetEncoded();

                //делаем запись в статус документа о том, что по нему есть отчет
                var documentStatus = new DocumentStatuseView
                {
                    DateCreated = DateTime.Now,
                    DocumentStatus = DocumentStatuseEnum.OrgDocumentReceived,
                    UIDOrganizationInitiator = senderOrganization.UID,
                    NameEmployeeInitiator = senderOrganization.Name,
                    DescriptionOfStatus = "Прийнято звіт"
                };

                // The card and the new transport status record both become Delivered.
                documentCard.TransportStatus = TransportStatus.Delivered;

                var transportStatus = new TransportStatuseView
                {
                    TransportStatus = TransportStatus.Delivered,
                    Comment = "Звіт отримано",
                    DateCreated = DateTime.Now
                };

                //выставляем подписантам, что они получили отчет
                documentSignature.ForEach(s => s.IsForReport = true);

                // The same text is logged, carried in the Ok ticket and stored as the save
                // comment. The ticket is sent before InsertOrUpdate runs. CreateAndSendTicket
                // returns null instead of throwing when sending fails.
                var message2 = String.Format("Прийнято звіт для документа № '{0}'", documentCard.NumberDocument);
                WriteLogMessage(message2, TypeLogMessage.Info, 0);

                CreateAndSendTicket(documentCard.NumberDocument,
                                    message2, TicketStatus.Ok, 
                                    recieverOrganization, senderOrganization);

                //обновляем/сохраняем информацию по документу, статусу документа, транспортному статуса и добавляем электронные подписи
                ClientService.DocumentCardClient.InsertOrUpdate(documentCard, message2, null, documentStatus,
                                     documentSignature, transportStatus);
                #endregion
            }
            else
            {
                // Unsigned tickets skip the signature block. A ticket counts as an error when its
                // code is neither Ok nor DocumentAdopted, and only then is its status message
                // passed on as the error description.
                if (decodedTransport.Type.Id == TransportMessage.Ticket.Id)
                {
                    #region Отправка квитанции без подписи

                    //Была получена квитанция без подписи на стороне приема документов, 
                    //не требуется проверять квитанции на стороне приема документов.

                    var ticketMessage = (TicketMessage) parsedDocument;

                    // For example a GeneralError code gives errorTicket true and the ticket's text
                    // becomes the description, while a DocumentAdopted code gives false and an
                    // empty description.
                    var errorTicket = ticketMessage.StatusInfo.Code.Code != TicketStatus.Ok.Code &&
                                      ticketMessage.StatusInfo.Code.Code != TicketStatus.DocumentAdopted.Code;

                    var description = String.Empty;

                    if (errorTicket)
                        description = ticketMessage.StatusInfo.Message;

                    // Updates the transport status of the card the ticket refers to;
                    // ChangeTransportStatusDocumentCard only acts while that status is Sended.
                    ChangeTransportStatusDocumentCard(documentNumber, errorTicket, description, senderOrganization);

                    #endregion
                }
                // A plain if rather than else-if, but the type ids differ, so at most one of the
                // two ticket blocks runs. The else-if below belongs to this test, so a plain
                // Ticket also reaches the Transport test and fails it.
                if (decodedTransport.Type.Id == TransportMessage.TicketWithSign.Id)
                {
                    #region Отправка квитанции с подписью
                    /*
                     Была получена квитанция с подписью
                    */
                    try
                    {
                        var ticketMessage = (TicketMessage) parsedDocument;

                        var errorTicket = ticketMessage.StatusInfo.Code.Code != TicketStatus.Ok.Code &&
                                          ticketMessage.StatusInfo.Code.Code != TicketStatus.DocumentAdopted.Code;

                        var description = String.Empty;

                        if (errorTicket)
                            description = ticketMessage.StatusInfo.Message;

                        // When the remote side reports DocumentAdopted, the whole encoded signed
                        // transport message is stored as the card's Ticket before the transport
                        // status changes. Any exception in this block, including a missing card in
                        // ChangeTransportStatusDocumentCard, is answered with a GeneralError
                        // ticket and rethrown.
                        if (ticketMessage.StatusInfo.Code.Code == TicketStatus.DocumentAdopted.Code)
                        {
                            var documentCard = DataAccess.DocumentCardDataAccess.GetDocumentCardByNumber(documentNumber);
                            documentCard.Ticket = decodedTransport.GetEncoded();

                            ClientService.DocumentCardClient.InsertOrUpdate(documentCard,
                                        String.Format(
                                            "Прийнято підписану квитанцію для документа № '{0}'",
                                            documentNumber));
                            WriteLogMessage(string.Format("Документ № '{0}' прийнято до розгляду організацією-отримувачем",
                                                      documentNumber), TypeLogMessage.Source, 0);
                        }

                        // Runs for every signed ticket, whether it was adopted or not.
                        ChangeTransportStatusDocumentCard(documentNumber, errorTicket, description, senderOrganization);
                    }
                    catch (Exception ex)
                    {
                        CreateAndSendTicket(documentNumber, ex.Message, TicketStatus.GeneralError, recieverOrganization, senderOrganization);
                        throw;
                    }
                    #endregion
                }

                else if (decodedTransport.Type.Id == TransportMessage.Transport.Id)
                {
                    #region Сохранение трансопртного документа

                    // The CMS signed content type OID says what kind of document this is. The
                    // Rework OID marks a document returned for rework, and any other value is
                    // looked up as an owner document type. cmsSignedData is set here because
                    // Transport messages always pass through the signature block above.
                    var messageType = cmsSignedData.SignedContentType.Id;
                    OwnerDocumentType docType = null;
                    DocumentCardView documentCard;

                    try
                    {
                        //происходят проверки на наличие документа в системе и на соответствие подписей порядку погодження
                        documentCard = DataAccess.DocumentCardDataAccess.GetDocumentCardByNumber(documentNumber);

                        if (messageType == TransportMessage.Rework.Id)
                        {
                            //документ, возвращенный на доработку, должен уже существовать в системе
                            if (documentCard == null)
                                throw new Exception(String.Format("Помилка при отриманні документа!.\nНе знайдено документ № '{0}'", documentNumber));
                        }
                        else
                        {
                            // Only a non-rework document needs a known type. When that type
                            // requires it, StrictSignCheck matches the signer keys one by one
                            // against the sender organization's employees.
                            docType = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentType(messageType);
                            if (docType == null)
                                throw new Exception(String.Format("Тип документа '{0}' неможливо ідентифікувати за порядком погодження документів", messageType));

                            if (docType.StrictSignCheck)
                                StrictSignCheck(documentSignature, senderOrganization.Id, documentNumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        CreateAndSendTicket(documentNumber, ex.Message, TicketStatus.GeneralError, recieverOrganization, senderOrganization);
                        throw;
                    }
                    #endregion

                    // No card with this number exists, so this path is only reached by non-rework
                    // messages and docType is set. The new card records this receiving
                    // organization as owner and the sender as target, with Creator false to mark
                    // it as received rather than created here.
                    if (documentCard == null)
                    {
                        #region Создание документа
                        //формирование данных для карты документа
                        documentCard = new DocumentCardView
                        {
                            NumberDocument = documentNumber, 
                            DateCreated = DateTime.Now, 
                            IdOwnerDocument = recieverOrganization.Id, 
                            IdTargetDocument = senderOrganization.Id, 
                            IdTypeDocument = docType.Id,
                            Creator = false
                        };

                        //создаем запись статуса транспортного документа
                        var transportStatus = new TransportStatuseView
                        {
                            Comment = "Документ отримано",
                            DateCreated = DateTime.Now,
                            TransportStatus = TransportStatus.Delivered
                        };

                        //создание записи о том, что документ получен
                        var documentStatus = new DocumentStatuseView
                        {
                            DateCreated = DateTime.Now,
                            NameEmployeeInitiator = senderOrganization.Name,
                            UIDOrganizationInitiator = senderOrganization.UID,
                            DocumentStatus = DocumentStatuseEnum.Sent,
                            DescriptionOfStatus = "Отримано документ"
                        };

                        // A parsed document that is not a BaseDocument cannot supply a file name
                        // or comments, so it is refused with a GeneralError ticket and an
                        // exception.
                        var baseDocument = parsedDocument as BaseDocument;

                        if (baseDocument == null)
                        {
                            CreateAndSendTicket(parsedDocument.DocumentId.Number, "Документ має невірний формат", TicketStatus.GeneralError, recieverOrganization, senderOrganization);
                            throw new Exception("Документ має невірний формат");
                        }

                        // Rebuilds the name ParseDocument used for the decrypted file;
                        // FileMode.Open below throws if no such file was written.
                        var attachedFileName = documentNumber;

                        if (!String.IsNullOrEmpty(baseDocument.Application))
                            attachedFileName += Path.GetExtension(baseDocument.Application);

                        var serverOption = ServerOptions.LoadConfig();

                        var filePath = GetPathInFolder(serverOption.DirectoryBigDocuments, attachedFileName);

                        //формирование данных для файла
                        DocumentFileView documentFile;

                        // Opened once to hash and measure the file; the stream is closed before
                        // the file is read again or deleted.
                        using (var fstream = new FileStream(filePath, FileMode.Open))
                        {
                            documentFile = new DocumentFileView
                            {
                                NameFile = baseDocument.Application,
                                FilePath = filePath,
                                Hash = DocumentFile.GetHash(fstream),
                                Length = (int)fstream.Length
                            };
                        }


                        // Files up to MaxFileSizeForDbSaving bytes move into the database: the
                        // body is read, the path cleared and the disk copy deleted. Larger files
                        // stay on disk and only their path is stored. For example with a 1 MB
                        // limit, a 300 KB file ends in FileBody and a 5 MB file keeps FilePath; a
                        // file exactly at the limit goes to the database.
                        if (documentFile.Length <= serverOption.MaxFileSizeForDbSaving)
                        {
                            documentFile.FilePath = null;
                            documentFile.FileBody = File.ReadAllBytes(filePath);
                            File.Delete(filePath);
                        }

                        #region Добавляем комментарий документа если он есть
                        if (!String.IsNullOrEmpty(baseDocument.Comments))
                            documentCard.Comment = baseDocument.Comments;
                        #endregion

                        // The first save creates the card together with its file, Sent status,
                        // extracted signatures and Delivered transport status, and returns the new
                        // Id that the following lookups and saves need.
                        documentCard.Id = ClientService.DocumentCardClient.InsertOrUpdate(
                            documentCard, null, documentFile, documentStatus, documentSignature,
                            transportStatus);

                        // Narrows CurrentOrgEmployees to employees whose role is among the next
                        // expected signers of the new card. For example next-signer roles {3} keep
                        // only the entries whose value is 3.
                        var signersList = DataAccess.OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(documentCard.Id);
                        CurrentOrgEmployees = CurrentOrgEmployees.Where(p => signersList.Select(s => s.IdUserRole).Contains(p.Value)).ToDictionary(p => p.Key, p => p.Value);

                        //отправка квитанции "Документ принят к рассмотрению"
                        try
                        {
                            // Built directly rather than through CreateAndSendTicket so the bytes
                            // can be stored on the card before sending. It asks for a technical
                            // signature by default and falls back to an unsigned ticket if signing
                            // throws.
                            var ticketMessage = CreateTransportTicket(documentNumber, String.Format("Документ № '{0}' отримано на розгляд", documentNumber),
                                                       TicketStatus.DocumentAdopted, recieverOrganization, senderOrganization);

                            // From here on, errors (including export failures in
                            // DocumentUploading) are only logged. The card is already stored, and
                            // automatic processing below still runs.
                            if (ticketMessage == null || ticketMessage.Length == 0)
                                throw new Exception(String.Format("Квитанцію для документа № '{0}' не було відправлено. Квитанція відсутня.", documentNumber));
                            
                            documentCard.Ticket = ticketMessage;

                            ClientService.DocumentCardClient.InsertOrUpdate(documentCard,
                                        String.Format(
                                            "Збережено квитанцію для документа № '{0}'",
                                            documentNumber));

                            //отправка квитанции
                            var targetFileName = HighUsageServerVariable.CreateTransportFileName(documentNumber);
                            DocumentSender.SendTicket(ticketMessage, recieverOrganization, senderOrganization, targetFileName);

                            // documentFile serves only as a non-null flag and for its file name;
                            // DocumentUploading fetches the content by card Id.
                            DocumentUploading(documentCard, documentFile);
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLogMessage(new Exception(string.Format("Отримання документа № '{0}': {1}",
                                                                             documentNumber, ex.Message), ex));
                        }
                        #endregion

                        //обработка созданного пользователем документа на основе отложенной задачи (или обработка документов пользователей через обработчики)
                        DocumentAutomaticProcessing(documentCard);
                    }
                    else
                    {
                        // An existing card with the Rework OID gets a rework status. Any other
                        // type is treated as a resend of the document for that card.
                        if (messageType == TransportMessage.Rework.Id)
                            LoadReworkDocument(documentCard, parsedDocument as ReworkDocument, documentSignature,
                                               senderOrganization, recieverOrganization);
                        else
                            LoadDocumentinOnlineMode(documentCard, parsedDocument as BaseDocument, documentSignature,
                                                     senderOrganization, recieverOrganization);
                    }
                }
            }
        }

        /// <summary>
        /// Выполнение проверки соответствия набор подписей и владельцев подписей порядку погодения документа
        /// </summary>
        /// <param name="docSignatures">Полученный набор подписей</param>
        /// <param name="senderId">Ид организации-поставщика документа</param>
        /// <param name="docCardNumber">номер документа</param>
        /// <exception cref="Exception">Возникает, если полученные подписи и сертификаты не соответствуют порядку погодения документа</exception>
        private void StrictSignCheck(IEnumerable<DocumentSignatureView> docSignatures, int senderId, string docCardNumber)
        {
            //Все сотрудники организации-отправителя
            var orgSignatures =
                    DataAccess.EmployeeDataAccess.GetEmployeeViewList(senderId).Select(
                        empl => new Tuple<String, byte[]>(empl.IdKeyUsege, FileUtil.GetFileBodyFromContent(empl.Certificate))).ToList();

            //Сертификаты и ключи владельцев подписей
            var docSignatures2 = docSignatures.Select(ds => new Tuple<string, byte[]>(ds.KeyIdentifier, ds.CertificateOwnersSignature)).ToList();
            
            //списки невалидных сгенерированных ключей для отдельных владельцев подписей
            List<string> excessKeyIds;

            //списки строк для текста сообщений
            List<Tuple<string, byte[]>> source;
            // The larger side sets the direction of the check. With more signatures than
            // employees, signature keys are the source and a leftover names an unknown signer.
            // Otherwise employee keys are the source and a leftover names a missing signature.
            // Equal counts take the second path, so every employee of the sender must have signed.
            // For example 3 employees and 2 matching signatures report the one employee left over.
            List<string> secondCollection;
            string messageOne, messageTwo;

            //Берем соответствующие источник и коллекцию для сравнения
            //В случае, если подписей больше чем сотрудников
            if (docSignatures2.Count > orgSignatures.Count)
            {
                #region в случае, когда сертификат пользователя не был найден среди содержимого сертификатов подписантов
                // Employees are compared by IdKeyUsege and signatures by KeyIdentifier, each
                // suffixed per occurrence so repeated keys are counted rather than merged.
                source = GetSourceForStrictSignCheck(docSignatures2);
                secondCollection = GetSecondForStrictSignCheck(orgSignatures);
                messageOne = "Сертифікат користувача {0} не було знайдено серед підписантів документа № '{1}'";
                messageTwo = "Сертифікати користувачів {0} не було знайдено серед підписантів документа № '{1}'";
                #endregion
            }
            //иначе (если подписей не больше чем сотрудников)
            else
            {
                #region в случае, когда отсутствуют подписи
                source = GetSourceForStrictSignCheck(orgSignatures);
                secondCollection = GetSecondForStrictSignCheck(docSignatures2);
                messageOne = "Відсутній підпис користувача {0} серед підписів документа № '{1}'";
                messageTwo = "Відсутні підписи користувачів {0} серед підписів документа № '{1}'";
                #endregion
            }

            //исключающее объединение по ключам из первого и второго набора
            excessKeyIds = source.Select(s => s.Item1).Except(secondCollection).ToList();
            
            //если найдены лишние ключи, то формируем соответствующее сообщение и выбрасываем исключение
            if (excessKeyIds.Any())
            {
                // Each leftover is named by the common name of the certificate kept with its key,
                // quoted and joined with commas. The leftover count chooses between the singular
                // and plural message.
                var excessDocumentSignatures = source.Where(tuple => excessKeyIds.Contains(tuple.Item1))
                                           .Select(tuple => String.Format("'{0}'", new Subject(X509CertificateUtils.CreateCertificateByArray(tuple.Item2).SubjectDN).SubjectCommonName));
                throw new Exception(string.Format(excessKeyIds.Count == 1 ? messageOne : messageTwo, String.Join(", ", excessDocumentSignatures), docCardNumber));
            }
        }
        
        /// <summary>
        /// Groups the entries by key and renames each one to key_n, with n counting from 0 inside
        /// its group; the certificate is kept. For example keys A, B, A give A_0, A_1, B_0, and
        /// against A_0, B_0 the leftover is A_1. The counter resets for each group, and AddRange
        /// consumes the query at once.
        /// </summary>
        private List<Tuple<string, byte[]>> GetSourceForStrictSignCheck(IEnumerable<Tuple<string, byte[]>> original)
        {
            var result = new List<Tuple<string, byte[]>>();

            foreach (var grouping in original.GroupBy(orig => orig.Item1))
            {
                var conter = 0;
                result.AddRange(from g in grouping
                    let strFormat = "{0}_{1}"
                    select new Tuple<string, byte[]>(String.Format(strFormat, grouping.Key, conter++), g.Item2));
            }
            
            return result;
        }
        
        /// <summary>
        /// Applies the same key_n numbering as GetSourceForStrictSignCheck but keeps only the
        /// names, so Except can compare the two lists as plain strings.
        /// </summary>
        private List<string> GetSecondForStrictSignCheck(IEnumerable<Tuple<string, byte[]>> original)
        {
            var result = new List<string>();

            foreach (var grouping in original.GroupBy(orig => orig.Item1))
            {
                var conter = 0;
                result.AddRange(from g in grouping let strFormat = "{0}_{1}" select String.Format(strFormat, grouping.Key, conter++));
            }

            return result;
        }


        /// <summary>
        /// Applies a resent document to an existing card, reading the file ParseDocument wrote to
        /// DirectoryBigDocuments. A card received here (Creator false) takes the new file only
        /// while its last status is Rework. A card created here (Creator true) accepts only a file
        /// with the same hash, and this records that the signed document came back. Failures are
        /// answered with a GeneralError ticket and not rethrown.
        /// </summary>
        private void LoadDocumentinOnlineMode(DocumentCardView documentCard, BaseDocument baseDocument, List<DocumentSignatureView> documentSignatures, OrganizationView sender, OrganizationView receiver)
        {
            //Поступил документ, на обработку документа без проверки роутинга
            //"онлайновый" режим. В этом случае принимаем документ, как будто он получен через обработку

            var attachedFileName = documentCard.NumberDocument + Path.GetExtension(baseDocument.Application);

            // Path.GetExtension of an empty Application yields an empty string, so the name
            // matches the one ParseDocument wrote in both cases.
            var filePath = GetPathInFolder(ServerOptions.LoadConfig().DirectoryBigDocuments,
                                        attachedFileName);

            var hash = String.Empty;
            int length;

            // Hash and length are read before the try so that the finally block can use length to
            // decide whether to delete the file.
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                hash = DocumentFile.GetHash(fs);
                length = (int)fs.Length;
            }

            try
            {
                //В БД хранится статус документа, поэтому достаем его
                DocumentStatuseView lastDocumentStatus = DataAccess.DocumentCardDataAccess.GetDocumentStatus(documentCard.Id);

                // Both the current status and the stored file record must exist; if either is
                // missing, the code throws into the catch below.
                if (lastDocumentStatus == null)
                    throw new Exception(string.Format("Помилка при отриманні повідомлення: не знайдено поточний статус документа № '{0}'", documentCard.NumberDocument));

                //Получаем файл, который уже есть в БД
                DocumentFileView docFile = DataAccess.DocumentCardDataAccess.GetDocumentFileView(documentCard.Id);

                if (docFile == null)
                    throw new Exception(string.Format("Помилка при отриманні повідомлення: не знайдено файл документа № '{0}'", documentCard.NumberDocument));

                DocumentFileView documentFile = null;
                DocumentStatuseView documentStatus;
                TransportStatuseView transportStatus;
                string message;
                // On the Creator path documentFile stays null, so the stored file record is not
                // replaced and DocumentUploading returns early.
                if (!documentCard.Creator)
                {
                    //Если отправил документ НЕ создатель, значит это документ, выданный на доработку.
                    //Принять его можно только если документ находится в статусе доработки
                    if (lastDocumentStatus.DocumentStatus != DocumentStatuseEnum.Rework)
                        throw new Exception(string.Format("Помилка при отриманні повідомлення: документ № '{0}' вже прийнято до розгляду!", documentCard.NumberDocument));

                    //Заполняем данные по документу
                    documentFile = new DocumentFileView
                    {
                        Id = docFile.Id,
                        NameFile = baseDocument.Application,
                        FilePath = filePath,
                        Hash = hash,
                        Length = length
                    };

                    // Small files are loaded into FileBody and their path is cleared; the finally
                    // block removes the disk copy using the same size test. The new record reuses
                    // the stored file's Id.
                    if (documentFile.Length <= ServerOptions.LoadConfig().MaxFileSizeForDbSaving)
                    {
                        documentFile.FilePath = null;
                        documentFile.FileBody = File.ReadAllBytes(filePath);
                    }

                    //а) меняем статусы документа
                    documentStatus = new DocumentStatuseView
                    {
                        DateCreated = DateTime.Now,
                        DocumentStatus = DocumentStatuseEnum.Sent,
                        UIDOrganizationInitiator = sender.UID,
                        NameEmployeeInitiator = sender.Name,
                        DescriptionOfStatus = "Отримано документ"
                    };
                    
                    //б) транспортный статус о том, что документ принят
                    transportStatus = new TransportStatuseView
                    {
                        Comment = "Документ прийнято",
                        DateCreated = DateTime.Now,
                        TransportStatus = TransportStatus.Delivered
                    };
                    
                    message = String.Format("Надійшов документ № '{0}'", documentCard.NumberDocument);
                    WriteLogMessage(message, TypeLogMessage.Info, 0);

                    // Stores the bytes of the Ok ticket on the card; they are null when sending
                    // failed.
                    documentCard.Ticket = CreateAndSendTicket(documentCard.NumberDocument,
                                        message,
                                        TicketStatus.Ok, receiver,
                                        sender);
                }
                else
                {
                    //Если создатель повторно отправил подписанный документ, значит он вернул подписанный документ
                    
                    if (hash != docFile.Hash)
                        throw new Exception("Помилка при отриманні повідомлення:\nДокумент відрізняється від початкової версії! Змінювати документ не дозволяється!");

                    //а) меняем статусы документа
                    documentStatus = new DocumentStatuseView
                    {
                        DateCreated = DateTime.Now,
                        DocumentStatus = DocumentStatuseEnum.OrgDocumentReceived,
                        UIDOrganizationInitiator = sender.UID,
                        NameEmployeeInitiator = sender.Name,
                        DescriptionOfStatus = "Отримано підписаний документ"
                    };

                    //б) Подписанный документ получен
                    transportStatus = new TransportStatuseView
                    {
                        Comment = "Документ отримано",
                        DateCreated = DateTime.Now,
                        TransportStatus = TransportStatus.Delivered
                    };

                    //в) Добавляем квитанцию
                    message = String.Format("Документу № '{0}' змінено статус на '{1}' і встановлено транспортний статус '{2}'",
                                                documentCard.NumberDocument,
                                                documentCard.Creator ? DocumentStatuseEnum.OrgDocumentReceived.GetEnumDescription() : DocumentStatuseEnum.Sent.GetEnumDescription(),
                                                TransportStatus.Delivered.GetEnumDescription());

                    // As in the other branch, the sent ticket bytes replace the card's stored
                    // Ticket.
                    documentCard.Ticket = CreateAndSendTicket(documentCard.NumberDocument,
                                       message,
                                       TicketStatus.Ok, receiver,
                                       sender);
                }

                //сохраняем изменения в БД
                ClientService.DocumentCardClient.InsertOrUpdate(documentCard, message, documentFile,
                                              documentStatus, documentSignatures, transportStatus);
                
                //Если поданный на обработку документ получен первичным источником (создателем), то ему не нужно делать роутинг, но его нужно экспортировать
                DocumentUploading(documentCard, documentFile);
            }
            catch (Exception ex)
            {
                // The exception is swallowed after the GeneralError ticket, so ParseDocument
                // returns normally after a rejected resend.
                CreateAndSendTicket(documentCard.NumberDocument, ex.Message, TicketStatus.GeneralError, receiver,
                                    sender);
            }
            finally
            {
                // Runs on success and on failure. A file within the database limit is deleted from
                // disk; a larger one stays as the stored copy. On the Creator path nothing was
                // copied into the database, so a small resend is simply discarded.
                if (length <= ServerOptions.LoadConfig().MaxFileSizeForDbSaving)
                    File.Delete(filePath);
            }
        }

        /// <summary>
        /// Records that the counterpart sent the document back for rework. The first signer's
        /// certificate, if there is one, supplies organization, common name and optional title
        /// lines, followed by a blank line and the rework message. That block becomes the status
        /// description, and the common name becomes the initiator. The card is saved without a new
        /// file, and then an Ok ticket is sent.
        /// </summary>
        private void LoadReworkDocument(DocumentCardView documentCard,
                                        ReworkDocument decodedDocument,
                                        List<DocumentSignatureView> documentSignatures,
                                        OrganizationView sender, OrganizationView receiver)
        {
            var documentMessage = new StringBuilder();

            Subject subject = null;

            // With no signatures the description holds only the blank line and the message, and
            // the initiator name is null.
            if (documentSignatures.Count > 0)
            {
                var cert =
                    X509CertificateUtils.CreateCertificateByArray(
                        documentSignatures[0].CertificateOwnersSignature.ToArray());

                subject = new Subject(cert.SubjectDN);

                documentMessage.AppendLine(String.Format("Організація: '{0}'", subject.SubjectOrganizationName));
                documentMessage.AppendLine(String.Format("Співробітник: '{0}'", subject.SubjectCommonName));

                if (!String.IsNullOrEmpty(subject.SubjectTitle))
                    documentMessage.AppendLine(String.Format("Посада: '{0}'", subject.SubjectTitle));
            }
            documentMessage.AppendLine().AppendLine(decodedDocument.Message);

            var documentStatus = new DocumentStatuseView
                                     {
                                         DateCreated = DateTime.Now,
                                         DocumentStatus = DocumentStatuseEnum.Rework,
                                         UIDOrganizationInitiator = sender.UID,
                                         NameEmployeeInitiator = (subject != null) ? subject.SubjectCommonName : null,
                                         DescriptionOfStatus = documentMessage.ToString()
                                     };

            var transportStatus = new TransportStatuseView
                                      {
                                          Comment = "Документ отримано",
                                          DateCreated = DateTime.Now,
                                          TransportStatus = TransportStatus.Delivered
                                      };

            var message = String.Format("Документу № '{0}' змінено статус на '{1}'",
                               documentCard.NumberDocument,
                               DocumentStatuseEnum.Rework.GetEnumDescription());

            ClientService.DocumentCardClient.InsertOrUpdate(documentCard, message, null, documentStatus, documentSignatures,
                                          transportStatus);

            CreateAndSendTicket(documentCard.NumberDocument,
                                message,
                                TicketStatus.Ok, receiver,
                                sender);
        }

        /// <summary>
        /// Applies a received ticket to the card with the given number. A missing card throws. A
        /// card whose latest transport status is absent, or anything other than Sended, is left
        /// unchanged, so a repeated or late ticket has no effect. An error ticket sets Error with
        /// the ticket text as comment; any other ticket sets Available.
        /// </summary>
        private void ChangeTransportStatusDocumentCard(string numberDocumentCard, bool isErrorTicket, string descriptionError, OrganizationView senderOrganization)
        {
            var documentCard = DataAccess.DocumentCardDataAccess.GetDocumentCardByNumber(numberDocumentCard);

            if (documentCard == null)
                throw new Exception(string.Format("Помилка при отриманні квитанції від організації '{0}'.\nНе знайдено документ № '{1}'",
                                                  senderOrganization.Name, numberDocumentCard));

            var transportStatus = DataAccess.DocumentCardDataAccess.GetDocumentTransportStatus(documentCard.Id);
            
            if ((transportStatus == null) || (transportStatus.TransportStatus != TransportStatus.Sended))
                return;

            TransportStatuseView newTransportStatus;

            if (isErrorTicket)
            {
                newTransportStatus = new TransportStatuseView
                {
                    TransportStatus = TransportStatus.Error
                };

                //Ограничиваем длину строки для вставки в БД
                var maxMessageLength = NHibernateHelper.GetFieldSizeInDb(newTransportStatus, "Comment");

                // Truncates to the Comment column size read from the NHibernate mapping; for
                // example a 255-character limit keeps the first 255 characters of a 400-character
                // description.
                newTransportStatus.Comment = descriptionError.Length > maxMessageLength
                                                 ? descriptionError.Substring(0, maxMessageLength)
                                                 : descriptionError;
            }
            else
            {
                newTransportStatus = new TransportStatuseView
                {
                    Comment = "Документ доставлено",
                    TransportStatus = TransportStatus.Available
                };
            }

            ClientService.DocumentCardClient.SaveDocumentStatus(documentCard, newTransportStatus);
        }

        /// <summary>
        /// Builds, sends and logs a ticket about a document and returns its encoded bytes. When
        /// anything fails, it logs the error and returns null, so callers never get an exception
        /// from it. The sender parameter is the organization issuing the ticket: callers in this
        /// class pass the receiving organization here and the original sender as receiver. A
        /// signature is requested only when the autoSignCard section has a non-empty cardUID, and a
        /// missing section counts as a failure.
        /// </summary>
        private byte[] CreateAndSendTicket(string numberDocument, string message, TicketStatus ticketStatus, OrganizationView sender, OrganizationView receiver)
        {
            try
            {
                byte[] ticketMessage;
                var section = (Hashtable)ConfigurationManager.GetSection("autoSignCard");
                if (section == null)
                    throw new Exception("Помилка при формуванні квитанції: В конфігураційному файлі не знайдено секцію з параметрами НКІ для автоматичного підпису (autoSignCard)");
                var card = (string)section["cardUID"];

                ticketMessage = CreateTransportTicket(numberDocument, message, ticketStatus, sender, receiver, !String.IsNullOrEmpty(card));

                if (ticketMessage == null || ticketMessage.Length == 0)
                    throw new Exception(String.Format("Квитанцію для документа № '{0}' не було відправлено. Квитанція відсутня.", numberDocument));
                
                // HighUsageServerVariable derives the outgoing file name from the document number.
                var targetFileName = HighUsageServerVariable.CreateTransportFileName(numberDocument);
                DocumentSender.SendTicket(ticketMessage, sender, receiver, targetFileName);

                WriteLogMessage(String.Format("Квитанцію для документа № '{0}' було відправлено.", numberDocument),
                    TypeLogMessage.Source, 0);
                return ticketMessage;
            }
            catch (Exception exc)
            {
                WriteErrorLogMessage(exc);
                return null;
            }
        }

        /// <summary>
        /// Wraps a TicketMessage for the document number in a transport message from the sender UID
        /// to the receiver UID. With isWithSign it tries a technical signature. If that throws, the
        /// problem is logged and the ticket goes out unsigned with type Ticket instead of
        /// TicketWithSign. Only the final generation step turns errors into an exception naming the
        /// receiver and the document.
        /// </summary>
        private byte[] CreateTransportTicket(string numberDocumentCard, string message, TicketStatus ticketStatus, OrganizationView sender, OrganizationView receiver, bool isWithSign = true)
        {
            var ticketStatusInfo = CreateTicketStatusInfo(message, ticketStatus);

            var ticket = new TicketMessage
            {
                DocumentId = new DocumentId { Number = numberDocumentCard },
                StatusInfo = ticketStatusInfo,
            };

            var msgGenerator = new MessageGenerator
            {
                Receiver = receiver.UID, 
                Sender = sender.UID, 
                Document = ticket
            };

            if (isWithSign)
            {
                //в системе выполняется процедура автоматического подписания на основе технических сертификатов
                //в этом случае подписываем квитанцию техническим сертификатом

                byte[] techSignature;
                byte[] techCertificate; 
                
                try
                {
                    // The signature covers the encoded ticket; the certificate comes back through
                    // the out parameter, and both are attached to the generator.
                    techSignature = CreateTechSignature(ticket, out techCertificate);

                    //записываем сгенерированную подпись
                    msgGenerator.AddSignerInfo(techSignature);

                    //добавляем технический сертификат
                    msgGenerator.AddSignerCertificate(techCertificate);
                }
                catch (Exception ex)
                {
                    WriteLogMessage(String.Format("{0}. Для документа № '{1}' буде відправлено квитанцію без підпису", ex.Message, numberDocumentCard), TypeLogMessage.Error, 0);
                    isWithSign = false;
                }
                
            }

            try
            {
                msgGenerator.Type = isWithSign
                                        ? TransportMessage.TicketWithSign
                                        : TransportMessage.Ticket;

                // By now isWithSign tells whether signing succeeded; it sets both the message type
                // above and the generation mode here.
                return msgGenerator.GenerateTransportMessage(isWithSign, false);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Помилка при формуванні квитанції для відправки до організації з ідентифікатором '{0}' стосовно документа № '{1}'",
                                                  receiver.UID, numberDocumentCard), ex);
            }
        }

        // The signers come from CmsSignedData, not CmsSignedDataParser: the parser digests the content
        // with the algorithms BouncyCastle knows, and finds no digest for GOST 34.311.
        private static List<DocumentSignatureView> ConversionSignatures(CmsSignedData cmsSignedData, bool isFromGateway)
        {
            // Produces one view per SignerInformation, in the order BouncyCastle returns them.
            // Each view holds the encoded SignerInfo, the signing time, the signer's certificate
            // and its subject key identifier, with role 0. Any error, including an unknown gateway
            // signer, is wrapped in a single exception.
            try
            {
                var documentSignature = new List<DocumentSignatureView>();

                var signers = cmsSignedData.GetSignerInfos();
                var certificates = cmsSignedData.GetCertificates();

                foreach (SignerInformation s in signers.GetSigners())
                {
                    var signerInfo = s.ToSignerInfo();

                    var signDate = SignerInfoFactory.GetSignTime(signerInfo);

                    // The signer's certificate is taken as the first certificate in the CMS store
                    // that matches the SignerID.
                    var certCollection = certificates.EnumerateMatches(s.SignerID);
                    var certsEnumerator = certCollection.GetEnumerator();

                    certsEnumerator.MoveNext();
                    var cert = (Org.BouncyCastle.X509.X509Certificate)certsEnumerator.Current;

                    var documentSignatureView = new DocumentSignatureView
                    {
                        IsOwner = isFromGateway,
                        IdUserRole = 0,
                        IsStamp = false,
                        Signature = signerInfo.GetEncoded(),
                        DateCreated = signDate,
                        CertificateOwnersSignature = cert.GetEncoded(),
                        KeyIdentifier = X509CertificateUtils.GetSubjectKeyIdentifier(cert).ToString()
                    };
                    // For gateway uploads each signer must be an employee found by subject key
                    // identifier. The employee's role is copied onto the view, and the signature
                    // is checked against the signed attributes and the certificate.
                    if (isFromGateway)
                    {
                        //Только приходящий через шлюз документ может иметь такие данные
                        //Получаем сотрудника по KeyIdentifier
                        var empl =
                            DataAccess.EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(documentSignatureView.
                                                                                            KeyIdentifier);
                        if (empl == null)
                            throw new Exception(
                                String.Format(
                                    "Неможливо ідентифікувати підписувача за ідентифікатором ключа '{0}'",
                                    documentSignatureView.KeyIdentifier));

                        documentSignatureView.IdUserRole = empl.IdUserRole;

                        if (!SignatureCreation.CheckSignature(s.GetEncodedSignedAttributes(), signerInfo, cert))
                            throw new Exception(String.Format("Не пройшов перевірку підпис документа, який сформував користувач '{0}'.",
                                                              new Subject(cert.SubjectDN).SubjectCommonName));
                    }
                    documentSignature.Add(documentSignatureView);
                }
                return documentSignature;
            }
            catch (Exception ex)
            {
                throw new Exception("Помилка при отриманні підписів з повідомлення", ex);
            }
        }

        /// <summary>
        /// Organization mode: the sender is an organization subject, the ticket output is discarded
        /// and errors are rethrown to the caller.
        /// </summary>
        private IDocument ParsingTransportDocument(TransportMessage decodedTransport,
                                                   ref OrganizationView recieverOrganization,
                                                   ref OrganizationView senderOrganization)
        {
            //без обработки мета-данных
            byte[] ticketMessage;
            return ParsingTransportDocument(decodedTransport, ref recieverOrganization, ref senderOrganization, out ticketMessage, false);
        }

        /// <summary>
        /// Employee mode: the sender is an employee's certificate or key identifier, and errors
        /// come back as a ticket with a null result.
        /// </summary>
        private IDocument ParsingTransportDocument(TransportMessage decodedTransport,
                                                   ref OrganizationView recieverOrganization,
                                                   ref OrganizationView senderOrganization, out byte[] ticket)
        {
            return ParsingTransportDocument(decodedTransport, ref recieverOrganization, ref senderOrganization, out ticket, true);
        }

        /// <summary>
        /// Resolves the sender and receiver organizations from the transport header and builds the
        /// document from the message. In employee mode the sender must be a registered employee; a
        /// certificate sender also yields the organization that owns the certificate, whose UID
        /// identifies the sender organization. In organization mode the UID comes from the sender
        /// subject. In employee mode the catch returns a GeneralError ticket with an empty number
        /// and the full exception text; in organization mode it rethrows.
        /// </summary>
        private IDocument ParsingTransportDocument(TransportMessage decodedTransport,
                                                   ref OrganizationView recieverOrganization,
                                                   ref OrganizationView senderOrganization, out byte[] ticket,
                                                   bool senderIsEmployee)
        {
            //получение данных из метаданных
            ticket = new byte[0];

            try
            {
                var uid = String.Empty;
                
                if (senderIsEmployee)
                {
                    EmployeeView empl;

                    if (decodedTransport.Sender is Org.BouncyCastle.X509.X509Certificate)
                    {
                        var cert = decodedTransport.Sender as Org.BouncyCastle.X509.X509Certificate;

                        //ищем сотрудника-отправителя по его ключу
                        empl =
                            DataAccess.EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(
                                X509CertificateUtils.GetSubjectKeyIdentifier(cert).ToString());
                        var org = DataAccess.OrganizationDataAccess.GetOwnerOrganization(cert.GetEncoded());
                        if (org == null) 
                            throw new Exception(String.Format(
                                "Не знайдено організацію-ініціатора, співробітником якої є користувач '{0}'",
                                new Subject(cert.SubjectDN).SubjectCommonName));
                        uid = org.UID;
                    }
                    else
                        empl =
                            DataAccess.EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(
                                decodedTransport.Sender as String);

                    if (empl == null)
                        throw new Exception("Помилка при отриманні повідомлення:\nв БД не знайдено підписувача повідомлення");
                }
                else
                {
                    uid = DataAccess.OrganizationDataAccess.GetSubjectUID(decodedTransport.Sender);
                }

                //Организация-отправитель документа определена по UID, либо в случае, если она отправляет документ, будучи сотрудником организации
                if (!String.IsNullOrEmpty(uid))
                    senderOrganization = DataAccess.OrganizationDataAccess.GetOrganizationByUID(uid);
                else
                    throw new Exception("Неможливо ідентифікувати організацію, яка завантажила документ");

                // A UID that maps to no organization is reported together with that UID.
                if (senderOrganization == null)
                    throw new Exception(String.Format(
                        "В БД не знайдено організацію-відправника повідомлення з ідентифікатором '{0}'", uid));

                //Заполняем общую часть документов
                var documentCard = DocumentFactory.GetDocumentFromMessage(decodedTransport, senderIsEmployee);

                //Проверка типа документа по списку пользовательских типов документов
                var currectDocumentType = HighUsageServerVariable.GetUserDocumentTypeList();

                // The message's document type is validated against the list of user document
                // types.
                DocumentFactory.CheckDocumentType(decodedTransport, currectDocumentType);

                // The receiver is resolved from its subject UID in both modes.
                var receiverUid = DataAccess.OrganizationDataAccess.GetSubjectUID(decodedTransport.Receiver);
                recieverOrganization = DataAccess.OrganizationDataAccess.GetOrganizationByUID(receiverUid);

                if (recieverOrganization == null)
                    throw new ArgumentNullException(String.Format(
                        "Помилка при отриманні повідомлення:\nв БД не знайдено організацію-отримувача повідомлення з ідентифікатором '{0}'",
                        receiverUid));

                // An employee upload may not target an organization flagged IsOwner.
                if (senderIsEmployee)
                    if (recieverOrganization.IsOwner)
                        throw new Exception("Невірно вказано організацію-отримувача документа: організація-ініціатор не може бути отримувачем");

                return documentCard;
            }
            catch (Exception ex)
            {
                if (!senderIsEmployee) throw;

                //в случае ошибки при обработке формируется квитанция с отказом.
                ticket = CreateTicketMessage(string.Empty, ex.Message + "\n" + ex, TicketStatus.GeneralError);
                return null;
            }
        }


        /// <summary>
        /// Accepts a signed Transport document uploaded through the gateway and answers with an
        /// encoded ticket. Parsing, certificate, duplicate-number, document type, signing-rights,
        /// comment-length and save failures each map to their own ticket status instead of an
        /// exception. The card is created or updated with Creator true, the sender as owner, the
        /// receiver as target and a Sent status. ipAddressSender only appears in the log and in the
        /// Ok ticket text.
        /// </summary>
        byte[] ISorterTransportMessager.LoadDocumentFromOutside(byte[] file, bool loadSignatures, string ipAddressSender)
        {
            OrganizationView recieverOrganization = null;
            OrganizationView senderOrganization = null;
            var numberDocument = String.Empty;

            DocumentCardView documentCardView;
            BaseDocument document;
            string messageType;
            CmsSignedData cmsSignedData;

            try
            {
                var decodedTransport = TransportMessage.GetInstacne(Asn1Object.FromByteArray(file));

                // Only Transport messages are accepted here.
                if (decodedTransport.Type.Id != TransportMessage.Transport.Id)
                    throw new Exception("Невірний тип транспортного повідомлення");

                //парсинг документа и получение его основных параметров; в случае ошибки возвращается квитанция
                byte[] ticket;
                // Employee mode: a parsing failure already carries its own GeneralError ticket,
                // which is returned unchanged.
                var documentCard = ParsingTransportDocument(decodedTransport, ref recieverOrganization, ref senderOrganization, out ticket);

                if (documentCard == null)
                    return ticket;

                numberDocument = documentCard.DocumentId.Number;

                document = documentCard as BaseDocument;

                if (document == null)
                    return CreateTicketMessage(numberDocument, "Помилка читання інформації з повідомлення", TicketStatus.GeneralError);

                cmsSignedData = new CmsSignedData(decodedTransport.Content.GetEncoded());

                messageType = cmsSignedData.SignedContentType.Id;

                //Проверка сертификатов подписчиков
                var certStore = cmsSignedData.GetCertificates();
                var signers = cmsSignedData.GetSignerInfos();

                // The verification service checks each signer's certificate at the current UTC
                // time; a failure throws and becomes an InternalGatewayError ticket.
                foreach (SignerInformation signer in signers.GetSigners())
                {
                    ICollection certCollection = certStore.EnumerateMatches(signer.SignerID).ToList();

                    IEnumerator certsEnumerator = certCollection.GetEnumerator();
                    certsEnumerator.MoveNext();
                    var cert = (Org.BouncyCastle.X509.X509Certificate)certsEnumerator.Current;

                    ClientService.VerificationClient.VerifyCertificate(cert.GetEncoded(), true, DateTime.UtcNow);
                }
                // Here CurrentOrgEmployees maps the sender organization's employees, unlike
                // ParseDocument, which uses the receiver's.
                CurrentOrgEmployees = DataAccess.EmployeeDataAccess.GetEmployeeViewList(senderOrganization.Id).ToDictionary(empl => empl.Id, empl => empl.IdUserRole);

                documentCardView = DataAccess.DocumentCardDataAccess.GetDocumentCardByNumber(numberDocument);
            }
            catch (Exception ex)
            {
                return CreateTicketMessage(numberDocument, ex.Message, TicketStatus.InternalGatewayError);
            }

            #region Проверяем существует ли такой документ в системе и по какой причине?

            var isCardAlreadyExist = false;

            // An existing number can only be reused while its last status is Rework, and then that
            // card is updated instead of a new one being created. Any other status returns
            // DocumentNumberAlreadyInUse with the current status description.
            if (documentCardView != null)
            {
                var stat = DataAccess.DocumentCardDataAccess.GetDocumentStatus(documentCardView.Id);
                if (stat.DocumentStatus != DocumentStatuseEnum.Rework)
                    return
                        CreateTicketMessage(numberDocument,
                                            String.Format(
                                                "Документ з номером '{0}' вже існує, статус документа - '{1}'",
                                                documentCardView.NumberDocument, stat.DocumentStatus.GetEnumDescription()), TicketStatus.DocumentNumberAlreadyInUse);

                isCardAlreadyExist = true;
            }

            #endregion

            // Collects the signer roles allowed to sign the document at this stage.
            var idUserRole = new List<int>();
            OwnerDocumentType ownerDocumentType;
            List<DocumentSignatureView> documentSignatures;

            try
            {
                ownerDocumentType = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentType(messageType);
                if (ownerDocumentType == null)
                    return
                        CreateTicketMessage(numberDocument,
                                            string.Format(
                                               "Тип документа '{0}' неможливо ідентифікувати за порядком погодження документів",
                                               messageType), TicketStatus.UnknownDocumentType);

                var signerList = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(ownerDocumentType.Id,
                                                                                               0, false);

                if (signerList == null)
                    throw new Exception(
                        "Неможливо перевірити права на підпис отриманого документа");

                // For a parallel type every role in the signer list is allowed; otherwise only the
                // role with RoleNumber 1. For example roles 1 to 3 in sequence admit only role 1.
                // A null signer list throws, and all errors in this block end as a WrongSignature
                // ticket.
                if (ownerDocumentType.IsParallel)
                    idUserRole.AddRange(signerList.Select(o => o.IdUserRole));
                else
                {
                    var firstSigner = signerList.SingleOrDefault(o => o.RoleNumber == 1);
                    if (firstSigner != null)
                        idUserRole.Add(firstSigner.IdUserRole);
                }

                // Gateway mode resolves each signer's role and verifies each signature; an unknown
                // key or a failed check throws into the WrongSignature ticket below.
                documentSignatures = ConversionSignatures(cmsSignedData, true);

                // With loadSignatures, every signature's role must be in the allowed set; without
                // it, the signatures are still verified but the roles are not enforced.
                if (loadSignatures)
                    if (documentSignatures.Any(sign => !idUserRole.Contains(sign.IdUserRole)))
                        throw new Exception(
                            "Помилка під час завантаження підписаного документа: користувач не має права в даний момент підписувати документ за порядком погодження");
            }
            catch (Exception exc)
            {
                WriteErrorLogMessage(exc, TypeLogMessage.Critical);

                return CreateTicketMessage(numberDocument, exc.Message + "\n" + exc,
                                           TicketStatus.WrongSignature);
            }

            #region Вычисляем данные по документу

            // A new card gets only its number here; the fields set below apply to new and reused
            // cards alike.
            if (!isCardAlreadyExist)
                //такого документа не было, значит формируем карту для документа
                documentCardView = new DocumentCardView
                                   {
                                       NumberDocument = numberDocument
                                   };

            // A number longer than the NumberDocument column throws instead of returning a ticket.
            var maxMessageLength = NHibernateHelper.GetFieldSizeInDb(documentCardView, "NumberDocument");

            if (numberDocument.Length > maxMessageLength)
                throw new Exception(String.Format("Довжина номера документа не може перевищувати {0} символів!",
                    maxMessageLength));

            //статус транспортного документа
            var transportStatus = new TransportStatuseView
                                  {
                                      Comment = "Документ завантажено",
                                      TransportStatus = TransportStatus.NotSended,
                                      DateCreated = DateTime.Now
                                  };

            // A reused card also gets a new creation date.
            documentCardView.DateCreated = DateTime.Now;

            //ид организации-ицициатора документа
            documentCardView.IdOwnerDocument = senderOrganization.Id;

            //ид организации-назначения отправки
            documentCardView.IdTargetDocument = recieverOrganization.Id;

            //ИД типа документа
            documentCardView.IdTypeDocument = ownerDocumentType.Id;

            //является первоначальным создателем
            documentCardView.Creator = true;

            // The stored name joins the number, a dot and Application as given; for example number
            // 'A-15' with Application 'pdf' gives 'A-15.pdf'.
            var attachedFileName = numberDocument;

            if (!String.IsNullOrEmpty(document.Application))
                attachedFileName = attachedFileName + "." + document.Application;

            // The hash is computed over the whole body in memory before the size decision.
            var documentFile = new DocumentFileView
            {
                FileBody = document.Document,
                NameFile = attachedFileName,
                Length = document.Document.Length,
                Hash = DocumentFile.GetHash(new MemoryStream(document.Document))
            };

            // Bodies over MaxFileSizeForDbSaving are written to DirectoryBigDocuments and only
            // their path is stored. ParseDocument works the other way round: its files start on
            // disk, and small ones move into the database.
            if (document.Document.Length > ServerOptions.LoadConfig().MaxFileSizeForDbSaving)
            {
                //если размер документа превышает допустимый для хранения в базе данных, то документ хранится
                //на диске, в каталоге, указанном в файле настроек
                documentFile.FileBody = null;
                documentFile.FilePath = GetPathInFolder(ServerOptions.LoadConfig().DirectoryBigDocuments, attachedFileName);
                File.WriteAllBytes(documentFile.FilePath, document.Document);
            }

            // The Comment column size bounds the document comment; a longer comment returns a
            // GeneralError ticket naming the limit.
            var maxCommentLength = NHibernateHelper.GetFieldSizeInDb(documentCardView, "Comment");

            if (!String.IsNullOrEmpty(document.Comments))
            {
                if (document.Comments.Length > maxCommentLength)
                    return CreateTicketMessage(numberDocument,
                                               String.Format("Довжина коментарю до документа не може перевищувати {0} символів",
                                                             maxCommentLength), TicketStatus.GeneralError);

                documentCardView.Comment = document.Comments;
            }

            // Dates the Sent status 10 ms before the earliest signing time, converted to local
            // time. For example a first signature at 09:00:00.000 local time gives 08:59:59.990.
            // With no signatures the current time is used.
            var documentStatus = new DocumentStatuseView
            {
                DateCreated = documentSignatures.Any() ? documentSignatures.OrderBy(ds => ds.DateCreated).First().DateCreated.ToLocalTime().AddMilliseconds(-10) : DateTime.Now,
                DocumentStatus = DocumentStatuseEnum.Sent,
                UIDOrganizationInitiator = senderOrganization.UID,
                NameEmployeeInitiator = senderOrganization.Name,
                DescriptionOfStatus = String.Format("Документ {0} через шлюз", isCardAlreadyExist ? "оновлено" : "отримано")
            };

            #endregion

            try
            {
                /*
                 * В случае, если документ несет в себе подписи, также сохраняем их
                 */
                if (loadSignatures)
                {
                    // With signatures, the card is saved first to get its Id, and then
                    // SaveSignature stores the signature views against that Id; without them a
                    // single save is enough.
                    documentCardView.Id = ClientService.DocumentCardClient.InsertOrUpdate(
                        documentCardView, null, documentFile, documentStatus, null, transportStatus);
                    ClientService.DocumentCardClient.SaveSignature(documentCardView, documentSignatures,
                                                                   null, null, null);
                }
                else
                {
                    ClientService.DocumentCardClient.InsertOrUpdate(
                        documentCardView, null, documentFile, documentStatus, null, transportStatus);
                }

                var message = new StringBuilder(String.Format("Документ № '{0}' {1} через шлюз",
                                                              documentCardView.NumberDocument,
                                                              isCardAlreadyExist ? "оновлено" : "отримано"));
                // AppendFormat extends the same builder, so the Ok ticket text below also ends
                // with the sender's IP address.
                WriteLogMessage(message.AppendFormat(" з IP '{0}'", ipAddressSender).ToString(), TypeLogMessage.Info, 0);

                return CreateTicketMessage(numberDocument, message.ToString(), TicketStatus.Ok);
            }
            catch (Exception ex)
            {
                // Save failures return InternalGatewayError with the full exception text.
                return CreateTicketMessage(numberDocument,
                                           String.Format("Помилка під час збереження документа:\n{0}", ex),
                                           TicketStatus.InternalGatewayError);
            }
        }

        /// <summary>
        /// Builds an unsigned, unwrapped ticket and returns its encoding without sending it;
        /// callers return these bytes as their answer.
        /// </summary>
        private static byte[] CreateTicketMessage(string documentNumber, string message, TicketStatus tickeStatus)
        {
            var ticket = new TicketMessage
                            {
                                DocumentId = new DocumentId { Number = documentNumber },
                                StatusInfo = CreateTicketStatusInfo(message, tickeStatus)
                            };

            return ticket.GetEncoded();
        }

        /// <summary>
        /// Returns Path.Combine(folder, fileName) once its full path is confirmed to lie inside the
        /// full path of folder. The comparison ignores case and uses the folder with exactly one
        /// trailing separator; an empty folder means the current directory. For example folder
        /// 'C:\Docs' accepts 'a.pdf' but rejects '..\a.pdf' and 'C:\Docs2\a.pdf'. A rooted fileName
        /// replaces the folder in Path.Combine, so DocumentUploading can pass a full path just for
        /// the check.
        /// </summary>
        private static string GetPathInFolder(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName);
            var baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(String.Format("Неприпустиме ім'я файлу документа '{0}'", fileName));
            return path;
        }

        /// <summary>
        /// The status time is stamped in local time.
        /// </summary>
        private static TicketStatusInfo CreateTicketStatusInfo(string message, TicketStatus ticketStatus)
        {
            var ticketStatusInfo = new TicketStatusInfo
                                    {
                                        Message = message,
                                        Code = ticketStatus,
                                        Occurred = DateTime.Now
                                    };

            return ticketStatusInfo;
        }

        /// <summary>
        /// Looks up an organization by the UID and name parts of an X.509 name and returns its
        /// stored certificate. The out ticket reports the outcome: on success, Ok with an empty
        /// number and empty text. On any failure, including a null name or an unreadable
        /// certificate, InternalGatewayError with the error text and a null result.
        /// </summary>
        public Org.BouncyCastle.X509.X509Certificate GetCerificateByNameOrganazation(X509Name x509Name, out byte[] ticket)
        {
            try
            {
                if (x509Name == null)
                    throw new ArgumentNullException("x509Name", String.Format("Об'єкт типу '{0}' не може бути пустим", typeof (X509Name).Name));

                var uid = DataAccess.OrganizationDataAccess.GetSubjectUID(x509Name);
                var subject = new Subject(x509Name);
                var org = DataAccess.OrganizationDataAccess.GetOrganizationView(uid, subject.SubjectCommonName, subject.SubjectCountryName,
                                                                            subject.SubjectStateOrProvinceName, subject.SubjectLocalityName, false);

                // The message names the organization by common name, or by UID when the common
                // name is empty.
                if (org == null)
                    throw new Exception(String.Format("Не знайдено організацію " + (String.IsNullOrEmpty(subject.SubjectCommonName) ? " з UID '{1}'" : "'{0}'в БД"),
                                                      subject.SubjectCommonName, uid));

                var certBody = FileUtil.GetFileBodyFromContent(org.Certificate);
                var cert = X509CertificateUtils.CreateCertificateByArray(certBody);
                if (cert == null)
                    throw new Exception("Невірний формат сертифіката або його відсутність");
                ticket = CreateTicketMessage(String.Empty, String.Empty, TicketStatus.Ok);

                return cert;
            }
            catch (Exception ex)
            {
                ticket = CreateTicketMessage(String.Empty, ex.Message, TicketStatus.InternalGatewayError);
                return null;
            }
        }

        /// <summary>
        /// Decodes a DER-encoded X.509 name and returns the certificate's encoding, or null
        /// together with the failure ticket; a malformed name throws before any ticket is made.
        /// </summary>
        public byte[] GetCerificateByNameOrganazation(byte[] x509Name, out byte[] ticketMessage)
        {
            //десериализация имени организации
            var x509 = X509Name.GetInstance(new Asn1InputStream(new MemoryStream(x509Name)).ReadObject());
            var cert = GetCerificateByNameOrganazation(x509, out ticketMessage);
            return cert == null ? null : cert.GetEncoded();
        }

        /// <summary>
        /// Reports whether the named organization is known. A TargetHaveNoCertificate ticket counts
        /// as existing. Otherwise the result is true only when the ticket is not UnknownTarget and
        /// a certificate was found.
        /// </summary>
        bool ISorterTransportMessager.ExistOrganization(byte[] x509Name, out byte[] ticketMessage)
        {
            //получение сертификата организации
            var cert = GetCerificateByNameOrganazation(x509Name, out ticketMessage);

            //десериализация ответного сообщения
            var ticket = TicketMessage.GetInstance(new Asn1InputStream(new MemoryStream(ticketMessage)).ReadObject());

            if (ticket.StatusInfo.Code == TicketStatus.TargetHaveNoCertificate)
            {
                ticket.StatusInfo.Code = TicketStatus.Ok;
                return true;
            }

            return ticket.StatusInfo.Code != TicketStatus.UnknownTarget && cert != null;
        }

        /// <summary>
        /// Returns an encoded list that pairs each user document type key having an owner document
        /// type with that type's name; keys without one are skipped, and any failure is wrapped.
        /// </summary>
        public byte[] GetDocumentTypes()
        {
            var types = new DocumentTypeList();
            try
            {
                var docTypes = HighUsageServerVariable.GetUserDocumentTypeList();

                foreach (var docType in docTypes.Keys)
                {
                    var type = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentType(docType);
                    if (type != null)
                        types.Add(docType, type.Name);
                }

                return types.GetEncoded();
            }
            catch (Exception exc)
            {
                throw new Exception("Виникла внутрішня помилка формування переліку типів документів", exc);
            }

        }

        /// <summary>
        /// Asks each required signer role, in signer list order, to sign through a client callback.
        /// For each role the first employee with an active session is used, and a role with none
        /// throws. A role whose session has no BussinesService callback subscription is skipped.
        /// The first false from SignDocument stops the loop. The result is the last callback
        /// answer, or true when the list is empty or every role was skipped.
        /// </summary>
        private static bool DocumentAutoSigning(DocumentCardView documentCard)
        {
            var result = true;

            var signersList = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(documentCard.IdTypeDocument,
                                                                                            0, false);
            foreach (var sign in signersList)
            {
                var usersList = DataAccess.EmployeeDataAccess.GetEmployeesByUserRoleId(sign.IdUserRole);
                var firstEmployee = usersList.FirstOrDefault(emp => UsersOpenSession.UserHasActiveSession(emp.Id));

                if (firstEmployee == null)
                {
                    throw new Exception(String.Format(
                            "Неможливо сформувати підпис для документа № '{0}': в системі не знайдено активного користувача, який має роль '{1}'"
                            , documentCard.NumberDocument, sign.UserRoleName));
                }

                var userSessionId = UsersOpenSession.GetSessionIdByUserId(firstEmployee.Id);

                // SingleOrDefault expects at most one BussinesService subscription per session id.
                var customerKeys =
                    MainBussinesService.SubscribedClients.SingleOrDefault(
                        c => (c.Service == NameService.BussinesService) && (c.UserSessionId == userSessionId));

                if (customerKeys == null)
                {
                    //клиент не подписан на обратный вызов, переходим к следующему подписанту
                    continue;
                }

                var customerCalback = customerKeys.CurrentContext.GetCallbackChannel<IContractCallback>();

                result = customerCalback.SignDocument(documentCard.Id, sign, false);

                if (!result)
                {
                    //подпись не сформирована, прекращаем дальнейшие попытки
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Exports a received document's file to a path built from the document type's
        /// DocUploadingPath. Cards created here, a null file record, types without uploading and an
        /// empty path return at once. The placeholders %DocNumber%, %ReceiverUID%, %SenderUID% and
        /// %NameFile% are matched without regard to case and replaced; unknown placeholders and
        /// empty values stay in the text.
        /// </summary>
        private void DocumentUploading(DocumentCardView documentCard, DocumentFileView documentFile)
        {
            var docType = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);

            if (documentCard.Creator || (documentFile == null) || !docType.DocumentUploading ||
                String.IsNullOrEmpty(docType.DocUploadingPath))
                return;

            try
            {
                var expressions = docType.DocUploadingPath;
                // The folder that the path names before its first expression; the document is written inside it.
                var exportFolder = expressions.Substring(0, expressions.Split('%')[0].LastIndexOfAny(new[] { '\\', '/' }) + 1);
                //поддерживаемые выражения
                //%DocNumber% 
                //%ReceiverUID%
                //%SenderUID%
                //%NameFile%

                var regexInstake = new Regex("%(\\w*[^%]*)+%");
                var parammatches = regexInstake.Matches(expressions);

                foreach (Match match in parammatches)
                {
                    String str = null;
                    switch (match.ToString().Trim('%').ToLower())
                    {
                        case "docnumber":
                            str = documentCard.NumberDocument;
                            break;
                        case "receiveruid":
                            str = DataAccess.OrganizationDataAccess.GetOrganizationView(documentCard.IdTargetDocument).UID;
                            break;
                        case "senderuid":
                            str = DataAccess.OrganizationDataAccess.GetOrganizationView(documentCard.IdOwnerDocument).UID;
                            break;
                        case "namefile":
                            str = documentFile.NameFile;
                            break;
                    }
                    if (!String.IsNullOrEmpty(str))
                        expressions = expressions.Replace(match.ToString(), str);
                }

                // For example 'D:\Export\%SenderUID%\%DocNumber%' with sender UID 'ORG1', number
                // '15' and file 'a.pdf' becomes 'D:\Export\ORG1\15'. D:\Export\ORG1 must already
                // exist, the missing extension makes the name '15.pdf', and the result must stay
                // inside 'D:\Export\'.
                if (!Directory.Exists(Path.GetDirectoryName(expressions)))
                    throw new DirectoryNotFoundException(String.Format("Вказаного каталогу '{0}' на сервері не існує", Path.GetDirectoryName(expressions)));

                // A path that ends in a separator has no file name, so the stored file name is
                // appended.
                if (String.IsNullOrEmpty(Path.GetFileName(expressions)))
                    expressions = Path.Combine(expressions, documentFile.NameFile);

                if (String.IsNullOrEmpty(Path.GetExtension(expressions)))
                    expressions += Path.GetExtension(documentFile.NameFile);

                // Called only for its check: it throws when the expanded path leaves the folder
                // that precedes the first placeholder, for example when a substituted value
                // contains '..\'.
                GetPathInFolder(exportFolder, Path.GetFullPath(expressions));

                // FileMode.Create overwrites an existing file, and the content is streamed from
                // the file service by card Id.
                using (var file = new FileStream(expressions, FileMode.Create))
                {
                    Stream stream = ClientService.FileUploadClient.GetDocumentFileContent(documentCard.Id);
                    stream.CopyTo(file);
                }
                WriteLogMessage(
                    String.Format("Документ № '{0}' було збережено за шляхом '{1}' на сервері",
                                  documentCard.NumberDocument, expressions), TypeLogMessage.Source, 0);
            }
            catch (Exception ex)
            {
                // Every failure, including the directory and path checks, reaches the caller as
                // one wrapped exception.
                throw new Exception("Помилка під час вивантаження документа", ex);
            }
        }

        /// <summary>
        /// For received cards only, starts the type's DocumentProcessor through an asynchronous
        /// delegate call and passes the card Id as async state; OuterProcessingIsDone finishes the
        /// work, and this method returns before processing ends.
        /// </summary>
        private void DocumentAutomaticProcessing(DocumentCardView documentCard)
        {
            var ownerDocType = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);

            if (documentCard.Creator)
                return;

            DocumentProcessor processor = new DocumentProcessor(ownerDocType);

            Func<DocumentCardView, byte[]> methodDelegate = processor.ProcessDocument;

            if (ownerDocType.UseOuterProcessor)
                WriteLogMessage(String.Format("Документ № '{0}' передано для зовнішньої обробки.",
                                              documentCard.NumberDocument), TypeLogMessage.Source, 0);

            methodDelegate.BeginInvoke(documentCard, OuterProcessingIsDone, documentCard.Id);
        }

        /// <summary>
        /// Completion callback for the delegate started in DocumentAutomaticProcessing. It takes
        /// the delegate from AsyncResult and the card Id from AsyncState; EndInvoke rethrows any
        /// processor exception. The card is reloaded by Id, and a non-empty report becomes a
        /// ReportMessage stamped in UTC and saved. Received cards of AutoProcessing types then go
        /// through DocumentAutoSigning. FaultException is ignored silently; other errors are only
        /// logged.
        /// </summary>
        private void OuterProcessingIsDone(IAsyncResult asyncResult)
        {
            var result = (AsyncResult) asyncResult;
            Func<DocumentCardView, byte[]> caller = (Func<DocumentCardView, byte[]>) result.AsyncDelegate;
            var id = (Int32) result.AsyncState;

            try
            {
                byte[] report = caller.EndInvoke(asyncResult);

                DocumentCardView documentCard = DataAccess.DocumentCardDataAccess.GetDocumentCardView(id);

                if (documentCard == null) 
                    throw new Exception(String.Format("Не знайдено документ з ідентифікатором '{0}'. Можливо, він був видалений.", id));
                
                if ((report != null) && (report.Length > 0))
                {
                    var reportmsg = new ReportMessage
                                        {
                                            DocumentId = new DocumentId {Number = documentCard.NumberDocument},
                                            Message = report,
                                            Occurred = DateTime.UtcNow
                                        };
                    documentCard.Report = reportmsg.GetEncoded();

                    ClientService.DocumentCardClient.InsertOrUpdate(documentCard,
                        String.Format("Сформовано звіт для документа № '{0}'", documentCard.NumberDocument));
                }

                var ownerDocType = DataAccess.OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);

                if (!documentCard.Creator && ownerDocType.AutoProcessing)
                    //для полученного документа формируем автоматические подписи
                    if (!DocumentAutoSigning(documentCard))
                    {
                        throw new Exception(
                            String.Format("Підпис для документа № '{0}' сформовано не було", documentCard.NumberDocument));
                    }
            }
            catch (FaultException)
            {
                //документ не найден - предупреждать оператора не стоит
            }
            catch(Exception ex)
            {

                WriteErrorLogMessage(ex);
            }
        }

        /// <summary>
        /// Clears the report on the loaded view and all signers of the card in the database, then
        /// runs automatic processing again, which saves a report only if the processor returns one.
        /// Errors from loading or starting are wrapped here; errors inside processing surface later
        /// in OuterProcessingIsDone.
        /// </summary>
        void ISorterTransportMessager.DocumentAutomaticReprocessing(Int32 idDocumentCard)
        {
            try
            {
                var docCard = DataAccess.DocumentCardDataAccess.GetDocumentCardView(idDocumentCard);
                docCard.Report = null;
                DataAccess.DocumentCardDataAccess.ClearSigners(idDocumentCard);
                DocumentAutomaticProcessing(docCard);
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час повторної обробки документа зовнішнім обробником", ex);
            }
        }

        /// <summary>
        /// Метод для формирования подписи к отправляемой квитанции
        /// </summary>
        /// <param name="ticket">Сама квитанция</param>
        /// <returns>Сгенерированная подпись</returns>
        private static byte[] CreateTechSignature(Asn1Encodable ticket, out byte[] techCertificate)
        {
            // Signs the ticket with the technical card named in the autoSignCard section. Each DO
            // call reports success as an empty string and failure as a message, which is thrown.
            // The steps run in order: find the device by card UID, open a session, read the
            // certificate, check the PIN, sign the ticket hash, close the session. The certificate
            // comes back through the out parameter, and all errors are wrapped.
            techCertificate = new byte[0];
            var nkiParam = NKIProvider.GetNKIConnectParam();
            string deviceName = string.Empty;

            try
            {
                var section = (Hashtable) ConfigurationManager.GetSection("autoSignCard");
                if (section == null)
                    throw new Exception("В конфігураційному файлі не знайдено секцію з параметрами НКІ для автоматичного підпису (autoSignCard)");
                
                var card = (string)section["cardUID"];
                var pin = (string)section["cardPIN"];
                

                //Выполнение подключения к НКИ
                var res = DO.GetDeviceNameFromCardUID(nkiParam, card, ref deviceName);

                if ((res != string.Empty) || (string.IsNullOrEmpty(deviceName)))
                    throw new Exception(String.Format("Не вдалося знайти картку за вказаним значенням UID ({0}): {1}", card, res));

                DO.OpenSession(ref nkiParam, deviceName);
                
                //Получение сертификата
                res = DO.GetCert(nkiParam, 1, ref techCertificate);
                if (res != string.Empty)
                    throw new Exception(res);

                
                //Проверка ПИН-кода устройства
                res = DO.CheckPin(ref nkiParam, deviceName, pin, "techSignature");
                if (res != string.Empty)
                    throw new Exception(res);
                


                //Создание подписи
                var hash = DocumentFile.GetHash(new MemoryStream(ticket.GetEncoded()));
                // The hex hash string from DocumentFile.GetHash is decoded into the bytes that get
                // signed.
                var hashBytes = EvdeLia.HexEncoding.GetBytes(hash);

                byte[] timeStampCertificate = null;
                DerObjectIdentifier policyOid = null;
                string timeStampAddress = null;

                var options = ServerOptions.LoadConfig();

                // With UseTimeStamp, the server address, the optional policy OID and the
                // time-stamp certificate go to the signer; otherwise all three stay null.
                if (options.UseTimeStamp)
                {
                    timeStampAddress = options.TimeStampServerAddress;

                    if (!string.IsNullOrEmpty(options.PolicyOid))
                        policyOid = new DerObjectIdentifier(options.PolicyOid);

                    //Данные сертификата программно-аппаратного комплекса штемпелювання
                    timeStampCertificate = ServerOptionsClient.GetTimeStampCertificate();
                }

                var byteSign = SignatureCreation.CreateSignature(hashBytes, nkiParam, techCertificate, timeStampAddress, timeStampCertificate, policyOid);

                DO.CloseSession(ref nkiParam);

                return byteSign;
            }
            catch (Exception ex)
            {
                throw new Exception("Помилка при формуванні підпису для квитанції", ex);
            }
        }
    }
}
