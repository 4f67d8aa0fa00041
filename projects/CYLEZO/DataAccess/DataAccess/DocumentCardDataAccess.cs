/*
 * Reads and writes document cards and their files, statuses, transport statuses and signatures
 * through NHibernate named queries and ObjectDataAccess. Most readers open their own short-lived
 * session, bind query parameters (often enum values cast to int) and return view objects; several
 * wrap failures in a general Exception that keeps the original as its inner exception.
 * InsertOrUpdate is the central write path: it loads or builds a card, attaches the file and
 * signatures, and either hands a new card to AddDocumentCard or appends status and transport
 * history to an existing one. ClearSignersAfterChangeDocumentType drives InsertOrUpdate once per
 * matching card, which in turn can call ClearSigners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NHibernate;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.DataAccess
{
    /// <summary>
    /// Stateless static class; it holds no fields, so every call that takes no session argument
    /// works in its own session.
    /// </summary>
    public static class DocumentCardDataAccess
    {
        /// <summary>
        /// Passing 0 for documentId is the default; GetDocumentCardView instead passes 0 for both
        /// owner and role and a real id. How the named query treats zero values is decided by the
        /// query, not here.
        /// </summary>
        public static List<DocumentCardView> GetDocumentCardViewList(int idOwnerDocument, int idUserRole, int documentId = 0)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentCardViewList")
                        .SetInt32("UserRoleId", idUserRole)
                        .SetInt32("IdOwnerDocument", idOwnerDocument)
                        .SetInt32("DocumentId", documentId);
                    // The list is materialised with ToList before the using block disposes the
                    // session, so callers never touch a closed session.
                    List<DocumentCardView> documentCardViews = query.List<DocumentCardView>().ToList();
                    return documentCardViews;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from opening the session, is rethrown as a plain
                // Exception with the original kept as InnerException.
                throw new Exception("Виникла помилка під час отримання з БД інформації про документи", ex);
            }
        }

        /// <summary>
        /// Unlike GetDocumentCardViewList, this method and the next three have no try/catch, so
        /// NHibernate exceptions reach the caller unwrapped.
        /// </summary>
        public static List<DocumentCardView> GetCurrentUserDocumentCardViewList(EmployeeView employeeView, int idDocumentCard)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // The employee supplies the IdKeyUsege key and its organization as document owner;
                // the three status values are bound as ints so the query can compare them with
                // stored status codes.
                IQuery query = session.GetNamedQuery("GetCurrentUserDocumentCardViewList")
                    .SetString("IdKeyUsege", employeeView.IdKeyUsege)
                    .SetInt32("IdDocument", idDocumentCard)
                    .SetInt32("IdOwnerDocument", employeeView.IdOrganization)
                    .SetInt32("SignedDocumentStatus", (int)DocumentStatuseEnum.Signed)
                    .SetInt32("ApprovedDocumentStatus", (int)DocumentStatuseEnum.Approved)
                    .SetInt32("ReworkDocumentStatus", (int)DocumentStatuseEnum.AtRework);
                List<DocumentCardView> documentCardViews = query.List<DocumentCardView>().ToList();
                return documentCardViews;
            }
        }

        public static List<DocumentCardView> GetDocumentCardViewToSendList(EmployeeView employeeView, int idDocumentCard)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // Binds the card id, the employee's role and organization, three document statuses
                // and the Driver transport status as the query's filter values.
                IQuery query = session.GetNamedQuery("GetDocumentCardViewToSendList")
                    .SetInt32("IdDocument", idDocumentCard)
                    .SetInt32("UserRoleId", employeeView.IdUserRole)
                    .SetInt32("IdOwnerDocument", employeeView.IdOrganization)
                    .SetInt32("DocStatusSigned", (int)DocumentStatuseEnum.Signed)
                    .SetInt32("DocStatusApproved", (int)DocumentStatuseEnum.Approved)
                    .SetInt32("DocStatusRework", (int)DocumentStatuseEnum.AtRework)
                    .SetInt32("TransStatusDeliver", (int)TransportStatus.Driver);
                List<DocumentCardView> documentCardViews = query.List<DocumentCardView>().ToList();
                return documentCardViews;
            }
        }

        public static List<DocumentCardView> GetSignedDocumentCardViewList(EmployeeView employeeView, int idDocumentCard)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // Only the Signed status is bound here, compared with the three statuses bound by
                // GetDocumentCardViewToSendList.
                IQuery query = session.GetNamedQuery("GetSignedDocumentCardViewList")
                    .SetInt32("IdDocument", idDocumentCard)
                    .SetInt32("UserRoleId", employeeView.IdUserRole)
                    .SetInt32("IdOwnerDocument", employeeView.IdOrganization)
                    .SetInt32("DocStatusSigned", (int)DocumentStatuseEnum.Signed);
                List<DocumentCardView> documentCardViews = query.List<DocumentCardView>().ToList();
                return documentCardViews;
            }
        }

        public static List<DocumentCardView> GetDeliveredDocumentCardViewList(EmployeeView employeeView, int idDocumentCard)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // Binds Approved plus both the Driver and DriverError transport statuses, so the
                // query receives both delivery outcomes as parameters.
                IQuery query = session.GetNamedQuery("GetDeliveredDocumentCardViewList")
                    .SetInt32("IdDocument", idDocumentCard)
                    .SetInt32("UserRoleId", employeeView.IdUserRole)
                    .SetInt32("IdOwnerDocument", employeeView.IdOrganization)
                    .SetInt32("DocStatusApproved", (int)DocumentStatuseEnum.Approved)
                    .SetInt32("DeliverWithErrorStatus", (int)TransportStatus.DriverError)
                    .SetInt32("DeliverStatus", (int)TransportStatus.Driver);
                List<DocumentCardView> documentCardViews = query.List<DocumentCardView>().ToList();
                return documentCardViews;
            }
        }
        /// <summary>
        /// Reuses the list query with owner and role set to 0 and the id as filter.
        /// </summary>
        public static DocumentCardView GetDocumentCardView(int id)
        {
            // SingleOrDefault returns null when no row matches and throws when more than one does;
            // that throw happens outside GetDocumentCardViewList's try block, so it is not
            // wrapped.
            return GetDocumentCardViewList(0, 0, id).SingleOrDefault();
        }

        /// <summary>
        /// The optional session is passed through so InsertOrUpdate and DeleteDocumentCard can load
        /// and save the entity in one session; with null, ObjectDataAccess decides how to get one.
        /// </summary>
        public static DocumentCard GetDocumentCard(int id, ISession session = null)
        {
            try
            {
                var documentCard = ObjectDataAccess.GetItemById<DocumentCard>(id, session);
                return documentCard;
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про документ", ex);
            }
        }

        /// <summary>
        /// Looks a card up by its document number and returns null when none matches.
        /// </summary>
        public static DocumentCardView GetDocumentCardByNumber(string numberDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentCardByNumber")
                        .SetString("NumberDocument", numberDocumentCard);
                    // Here SingleOrDefault runs inside the try, so a duplicate number surfaces as
                    // the wrapped exception below.
                    return query.List<DocumentCardView>().SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про документ за його номером", ex);
            }
        }

        /// <summary>
        /// Returns the file view for a card, or null when the query yields no row.
        /// </summary>
        public static DocumentFileView GetDocumentFileView(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentFileView")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    return query.List<DocumentFileView>().SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про файл документа з ідентифікатором " + idDocumentCard, ex);
            }
        }

        /// <summary>
        /// The named query returns a count; any value above zero means the card has a file.
        /// </summary>
        public static bool ExistDocumentsFile(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("ExistDocumentsFile")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    // UniqueResult<long> expects the query to yield a single scalar of type long,
                    // such as a count.
                    long count = query.UniqueResult<long>();
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про існування файлу документа", ex);
            }
        }

        /// <summary>
        /// Shares the GetDocumentStatuses query but keeps only its first row, so which status is
        /// returned depends on the order the query defines.
        /// </summary>
        public static DocumentStatuseView GetDocumentStatus(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    // SetMaxResults(1) makes the database return at most one row, which keeps the
                    // SingleOrDefault below from throwing on several statuses.
                    IQuery query = session.GetNamedQuery("GetDocumentStatuses")
                        .SetInt32("IdDocumentCard", idDocumentCard)
                        .SetFirstResult(0)
                        .SetMaxResults(1);
                    return query.List<DocumentStatuseView>().SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про статус документа", ex);
            }
        }

        /// <summary>
        /// Returns every status row of the card in the query's order; an unknown card gives an
        /// empty list.
        /// </summary>
        public static List<DocumentStatuseView> GetDocumentStatuses(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentStatuses")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    var statuses = query.List<DocumentStatuseView>().ToList();
                    return statuses;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про перелік статусів документа", ex);
            }
        }

        /// <summary>
        /// Returns the card's transport status view, or null when none exists; more than one row
        /// ends in the wrapped exception.
        /// </summary>
        public static TransportStatuseView GetDocumentTransportStatus(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentTransportStatus")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    return query.List<TransportStatuseView>().SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про транспортний статус документа", ex);
            }
        }

        /// <summary>
        /// Deletes a card and its file on disk and returns the deleted card's number.
        /// </summary>
        public static string DeleteDocumentCard(int documentId)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // Loads through the same session used for the delete, so the entity is attached to
                // that session.
                DocumentCard documentCard = GetDocumentCard(documentId, session);
                if (documentCard == null)
                    throw new Exception(string.Format("Не знайдено документ з ідентифікатором '{0}' в БД", documentId));
                // The file reference and number are read before the delete, while the entity is
                // still loaded.
                DocumentFile documentFile = documentCard.DocumentFile;
                string numberDocument = documentCard.NumberDocument;

                // The database delete runs first; if it throws, the file on disk is left in place.
                // If File.Delete fails afterwards, the database row is already gone.
                ObjectDataAccess.Delete(documentCard, session);
                if (documentFile != null)
                {
                    var pathToFile = documentFile.FilePath;
                    // Cards whose file has no path, or no file at all, skip the disk step.
                    if (!string.IsNullOrEmpty(pathToFile))
                        File.Delete(pathToFile);
                }
                return numberDocument;
            }
        }

        /// <summary>
        /// Saves a card described by a view. An existing card (found by the view's Id) is updated
        /// in place; otherwise a new DocumentCard is built from the view and finished by
        /// AddDocumentCard. File, status, signatures and transport status are optional: null leaves
        /// that part unchanged on an existing card.
        /// </summary>
        public static int InsertOrUpdate(DocumentCardView documentCardView, DocumentFileView documentFile, DocumentStatuseView docStatuseView,
            List<DocumentSignature> docSignatures = null, TransportStatuseView transportStatuse = null)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                // When no card with that id exists, the view itself becomes the source of the new
                // entity.
                var documentCard = GetDocumentCard(documentCardView.Id, session) ??
                                   new DocumentCard(documentCardView);

                // A new DocumentFile is created only if the card has none; otherwise the existing
                // entity keeps its identity and only its five content fields are overwritten.
                if (documentFile != null)
                {
                    if (documentCard.DocumentFile == null)
                        documentCard.DocumentFile = new DocumentFile(documentFile) { DocumentCard = documentCard };
                    else
                    {
                        documentCard.DocumentFile.FileBody = documentFile.FileBody;
                        documentCard.DocumentFile.FilePath = documentFile.FilePath;
                        documentCard.DocumentFile.Hash = documentFile.Hash;
                        documentCard.DocumentFile.Length = documentFile.Length;
                        documentCard.DocumentFile.NameFile = documentFile.NameFile;
                    }
                }

                // Signatures are appended, never replaced; each one first gets its back-reference
                // to the card so the relation is set on both sides before saving.
                if (docSignatures != null && docSignatures.Count > 0)
                {
                    docSignatures.ForEach(ds => ds.DocumentCard = documentCard);
                    documentCard.DocumentSignatures.AddAll(docSignatures);
                }

                // A card with Id zero or below is treated as new. The file and signatures attached
                // above travel with it into AddDocumentCard, while the UpdateDocumentCard call and
                // the status comparison below are skipped.
                if (documentCard.Id <= 0)
                    return AddDocumentCard(session, documentCard, docStatuseView, transportStatuse);
                
                // Copies the view's fields onto the loaded entity before the status and transport
                // changes.
                documentCard.UpdateDocumentCard(documentCardView);

                // The latest status is the one with the highest Id; First throws if the card has
                // no statuses. A new status row is appended only when it differs: for example,
                // latest Signed and requested Created adds a Created row, while latest Created and
                // requested Created adds nothing.
                if (docStatuseView != null && documentCard.DocumentStatuses.OrderByDescending(ds => ds.Id).First().DocumentStatus != (int)docStatuseView.DocumentStatus)
                {
                    // Moving back to Created or AtRework clears the card's signatures with
                    // isForReport false, using the same session before the new status is added.
                    if (docStatuseView.DocumentStatus == DocumentStatuseEnum.Created ||
                        docStatuseView.DocumentStatus == DocumentStatuseEnum.AtRework)
                        ClearSigners(documentCard.Id, false, session);

                    documentCard.DocumentStatuses.Add(new DocumentStatuse(docStatuseView) { DocumentCard = documentCard });
                }

                // Transport changes apply only when the card already has a current transport
                // record and a new transport status was supplied; the current record is
                // overwritten, not replaced.
                if (documentCard.TransportStatuses != null && transportStatuse !=null)
                {
                    // The timestamp is set here, not taken from the view, so the history row below
                    // gets the same time as the current record.
                    documentCard.TransportStatuses.DateCreated = DateTime.Now;
                    documentCard.TransportStatuses.TransportStatus = (int) transportStatuse.TransportStatus;
                    documentCard.TransportStatuses.Comment = transportStatuse.Comment;

                    // Each transport change is also kept as a history row copied from the updated
                    // current record.
                    documentCard.TransportStatusesHistories.Add(new TransportStatusesHistory
                    {
                        Comment = documentCard.TransportStatuses.Comment,
                        DateCreated = documentCard.TransportStatuses.DateCreated,
                        DocumentCard = documentCard,
                        TransportStatus = documentCard.TransportStatuses.TransportStatus
                    });
                }
                // Returns the int result of ObjectDataAccess.InsertOrUpdate for the card, which
                // cascades nothing on its own; child objects were attached to the card above.
                return ObjectDataAccess.InsertOrUpdate(documentCard, session);
            }
        }

        /// <summary>
        /// Finishes a new card: gives it a current transport status, a first history row and its
        /// first document status, then saves it.
        /// </summary>
        private static int AddDocumentCard(ISession session, DocumentCard documentCard , DocumentStatuseView docStatuseView, TransportStatuseView transportStatuseView)
        {
            session = session ?? NHibernateHelper.OpenSession();

            // With no transport view supplied, the card starts as NewCard stamped with the current
            // time; otherwise the supplied view is copied.
            TransportStatuse transportStatuse = transportStatuseView == null
                                                    ? new TransportStatuse
                                                          {
                                                              DateCreated = DateTime.Now,
                                                              TransportStatus = (int) TransportStatus.NewCard,
                                                              DocumentCard = documentCard
                                                          }
                                                    : new TransportStatuse(transportStatuseView){ DocumentCard = documentCard};

            // The same TransportStatuse object becomes the current record and the source of the
            // first history row.
            documentCard.TransportStatuses = transportStatuse;

            documentCard.TransportStatusesHistories.Add(new TransportStatusesHistory(transportStatuse));

            // A DocumentStatuse is created from docStatuseView even when it is null; what the
            // constructor does with null is decided by that type.
            documentCard.DocumentStatuses.Add(new DocumentStatuse(docStatuseView) { DocumentCard = documentCard });
             return ObjectDataAccess.InsertOrUpdate(documentCard, session);
        }

        /// <summary>
        /// Saves a file entity on its own, passing no session so ObjectDataAccess picks one.
        /// </summary>
        public static int InsertOrUpdateDocumentFile(DocumentFile documentFile)
        {
            return ObjectDataAccess.InsertOrUpdate(documentFile, null);
        }

        /// <summary>
        /// Both number and card id are passed to the query, so the query can tell a different card
        /// with the same number from the card itself.
        /// </summary>
        public static bool ExistDocumentCardWithNumber(string numDocumentCard, int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("ExistDocumentCardWithNumber")
                        .SetInt32("IdDocumentCard", idDocumentCard)
                        .SetString("NumberDocument", numDocumentCard);
                    // The query count is turned into a yes/no answer; zero means no match.
                    long count = query.UniqueResult<long>();
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання інформації з БД про наявність документа за його номером", ex);
            }
        }

        /// <summary>
        /// True when at least one card of the given document type exists, judged by the query's
        /// count.
        /// </summary>
        public static bool ExistDocumentCardsByType(int idDocumentType)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("ExistDocumentCardsByType")
                        .SetInt32("IdDocumentType", idDocumentType);
                    long count = query.UniqueResult<long>();
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання інформації з БД про наявність документів за типом документа", ex);
            }
        }

        /// <summary>
        /// True when at least one card is linked to the given organization, judged by the query's
        /// count.
        /// </summary>
        public static bool ExistDocumentCardsByTarget(int idOrganization)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("ExistDocumentCardsByTarget")
                        .SetInt32("IdOrganization", idOrganization);
                    long count = query.UniqueResult<long>();
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про наявність документів для вказаної організації", ex);
            }
        }

        /// <summary>
        /// Runs the ClearSigners update directly in the database, without loading entities. With no
        /// session given it opens one of its own.
        /// </summary>
        public static void ClearSigners(int idDocumentCard, bool isForReport = false, ISession session = null)
        {
            session = session ?? NHibernateHelper.OpenSession();
            session.GetNamedQuery("ClearSigners")
                .SetInt32("IdDocumentCard", idDocumentCard)
                .SetBoolean("IsForReport", isForReport)
                .ExecuteUpdate();
        }

        /// <summary>
        /// Resets every card found for a document type to Created with a NewCard transport status
        /// and returns a map from card id to document number for those cards.
        /// </summary>
        public static Dictionary<int, string> ClearSignersAfterChangeDocumentType(int idDocumentType, string nameInitiator)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            // The Signed and Created statuses are passed as a list parameter, as are the Unloaded
            // and Driver transport statuses below.
            var docStatusesToClear = new List<int>
                                         {
                                             (int) DocumentStatuseEnum.Signed,
                                             (int) DocumentStatuseEnum.Created
                                         };
            var transportStatusesToClear = new List<int>
                                         {
                                             (int) TransportStatus.Unloaded,
                                             (int) TransportStatus.Driver
                                         };
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    // Besides the type and both lists, Driver and DriverError are bound as
                    // separate scalar parameters.
                    IQuery query = session.GetNamedQuery("ClearSignersAfterChangeDocumentType")
                        .SetInt32("IdDocumentType", idDocumentType)
                        .SetParameterList("docStatuses", docStatusesToClear)
                        .SetParameterList("transpStatuses", transportStatusesToClear)
                        .SetInt32("DeliverErrorStatus", (int) TransportStatus.DriverError)
                        .SetInt32("DeliverStatus", (int) TransportStatus.Driver);

                    var list = query.List<DocumentCardView>().ToList();

                    // One status view is shared by all cards, so every reset gets the same
                    // timestamp and the same initiator name.
                    DocumentStatuseView docStatuseView = new DocumentStatuseView
                    {
                        DateCreated = DateTime.Now,
                        DocumentStatus = DocumentStatuseEnum.Created,
                        NameEmployeeInitiator = nameInitiator,
                        DescriptionOfStatus =  "Оновлення типу документа"
                    };

                    // Transport reset view shared across cards; it replaces the current transport
                    // status of every card not already at NewCard.
                    TransportStatuseView transportStatusView = new TransportStatuseView
                    {
                        TransportStatus = TransportStatus.NewCard,
                        Comment = "Оновлення типу документа",
                        DateCreated = DateTime.Now
                    };

                    foreach (var currentDocCard in list)
                    {
                        // Each call opens its own session and commits on its own, so a failure
                        // partway leaves earlier cards updated. Because the status is Created,
                        // InsertOrUpdate clears the signers of any card whose latest status
                        // differs. Passing null transport for cards already at NewCard skips the
                        // transport update and history row.
                        InsertOrUpdate(currentDocCard, null, docStatuseView, null,
                                       currentDocCard.TransportStatus == TransportStatus.NewCard ? null : transportStatusView);
                        // Dictionary.Add throws if the query returns the same card id twice, which
                        // ends the loop with the wrapped exception.
                        result.Add(currentDocCard.Id, currentDocCard.NumberDocument);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Помилка під час видалення підписів документів при редагуванні типу документа", ex);
            }
        }

        /// <summary>
        /// Returns all signature views of a card; with includeStamp false, rows marked as stamps
        /// are removed in memory after the query.
        /// </summary>
        public static List<DocumentSignatureView> GetDocumentAllSignersByDocument(int idDocumentCard, bool includeStamp)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentAllSigners")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    var list = query.List<DocumentSignatureView>().ToList();

                    if (!includeStamp)
                        list = list.Where(ds => !ds.IsStamp).ToList();

                    return list;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про перелік підписів для документа", ex);
            }
        }

        /// <summary>
        /// Shares the all-signers query, then keeps only rows whose IsOwner equals isOwner; with
        /// the default true only owner-side signatures remain.
        /// </summary>
        public static List<DocumentSignatureView> GetDocumentSignersByDocument(int idDocumentCard, bool includeStamp, bool isOwner = true)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetDocumentAllSigners")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    // Filtering happens in memory after the query, so all signatures of the card
                    // are still loaded from the database.
                    var list = query.List<DocumentSignatureView>().Where(ds => ds.IsOwner == isOwner).ToList();

                    if (!includeStamp)
                        list = list.Where(ds => !ds.IsStamp).ToList();

                    return list;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про перелік підписів для документа", ex);
            }
        }

        /// <summary>
        /// Returns the card's transport status history rows in the query's order; an unknown card
        /// yields an empty list.
        /// </summary>
        public static List<TransportStatuseView> GetTransportStatusesHistory(int idDocumentCard)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    IQuery query = session.GetNamedQuery("GetTransportStatusesHistory")
                        .SetInt32("IdDocumentCard", idDocumentCard);
                    return query.List<TransportStatuseView>().ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про історію транспотртних статусів документа", ex);
            }
        }


    }
}
