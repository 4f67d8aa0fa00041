/*
 * Exercises DocumentCardDataAccess end to end on the database: saving a card with its file,
 * document statuses, transport statuses and signatures, reading them through the detail and list
 * queries, and deleting them. xUnit makes a new instance for every test, so the constructor gives
 * each test its own signer role, a document type that this role signs first, an owner organization
 * with one employee of that role, and a target organization. The employee is read back so that
 * signer carries its stored id and key identifier. Save wraps InsertOrUpdate so each call can
 * append a status, a transport status and signatures, and the tests call it in sequence, checking
 * what each step changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppliedProtection;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.Crypto.Digests;
using Xunit;

namespace DataAccess.Tests
{
    public class DocumentCardTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this role and both organization
        /// views already exist when the type and employee are built on them.
        /// </summary>
        private readonly int signerRole = Db.NewRole("Signer");
        private readonly int type;
        private readonly OrganizationView owner = Db.NewOrganizationView("Owner", isOwner: true);
        private readonly OrganizationView target = Db.NewOrganizationView("Target");
        private readonly EmployeeView signer;

        public DocumentCardTests()
        {
            type = Db.NewDocumentType("Type", Db.Signer(signerRole, 1));
            var employee = Db.NewEmployeeView("Signer", signerRole);
            owner.Id = Db.NewOrganization(owner, employee);
            target.Id = Db.NewOrganization(target);
            // Single fails unless the owner has exactly one employee; the read-back view holds the
            // database id and the key identifier that Signature copies.
            signer = EmployeeDataAccess.GetEmployeeViewList(owner.Id).Single();
        }

        /// <summary>
        /// Every card goes from owner to target with the constructor's document type and a unique
        /// number; Creator is set so the view can report it back.
        /// </summary>
        private DocumentCardView NewCard()
        {
            return new DocumentCardView
            {
                NumberDocument = Db.Unique("N"), DateCreated = DateTime.Now, IdOwnerDocument = owner.Id,
                IdTargetDocument = target.Id, IdTypeDocument = type, Creator = true, Comment = "comment"
            };
        }

        private static DocumentStatuseView Status(DocumentStatuseEnum status)
        {
            return new DocumentStatuseView { DocumentStatus = status, DateCreated = DateTime.Now, DescriptionOfStatus = status.ToString() };
        }

        /// <summary>
        /// The key identifier and role come from the employee and the signature bytes are fixed;
        /// isForReport marks a signature of the report and isStamp marks a stamp.
        /// </summary>
        private static DocumentSignature Signature(EmployeeView employee, bool isForReport = false, bool isStamp = false)
        {
            return new DocumentSignature(new DocumentSignatureView
            {
                KeyIdentifier = employee.IdKeyUsege, IdUserRole = employee.IdUserRole, IsOwner = true, IsForReport = isForReport, IsStamp = isStamp,
                Signature = new byte[] { 48, 1 }, CertificateOwnersSignature = employee.Certificate, DateCreated = DateTime.UtcNow
            });
        }

        private static int Save(DocumentCardView card, DocumentStatuseEnum? status = null, TransportStatus? transport = null, params DocumentSignature[] signatures)
        {
            // No file is ever passed; a status or transport status is passed only when given,
            // otherwise null, and the signatures always go as a list, even when it is empty; the
            // card id is returned.
            return DocumentCardDataAccess.InsertOrUpdate(card, null, status == null ? null : Status(status.Value), signatures.ToList(),
                transport == null ? null : new TransportStatuseView { TransportStatus = transport.Value, Comment = "on the way", DateCreated = DateTime.Now });
        }

        [Fact]
        public void CardIsSavedWithItsFileStatusesTransportHistoryAndSignaturesAndDeletedWithThem()
        {
            var card = NewCard();
            // A 70000-byte body filled from a fixed seed, so the content is the same on every run.
            var body = new byte[70000];
            new Random(1).NextBytes(body);
            var file = new DocumentFileView { NameFile = "doc.bin", Length = body.Length, FileBody = body, Hash = DocumentFile.GetHash(new MemoryStream(body)) };

            card.Id = DocumentCardDataAccess.InsertOrUpdate(card, file, Status(DocumentStatuseEnum.Created));

            var view = DocumentCardDataAccess.GetDocumentCardView(card.Id);
            Assert.Equal(DocumentStatuseEnum.Created, view.StatusDocument);
            // No transport status was passed, yet the view shows NewCard, so inserting a card
            // starts its transport history by itself.
            Assert.Equal(TransportStatus.NewCard, view.TransportStatus);
            Assert.Equal(target.Name, view.TargetName);
            Assert.Equal(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(type).Name, view.TypeDocumentName);
            Assert.True(view.Creator);
            Assert.Equal(card.Id, DocumentCardDataAccess.GetDocumentCardByNumber(card.NumberDocument).Id);
            // The second argument is a card id to skip: 0 skips none, so the number is found,
            // while the card's own id excludes the only match.
            Assert.True(DocumentCardDataAccess.ExistDocumentCardWithNumber(card.NumberDocument, 0));
            Assert.False(DocumentCardDataAccess.ExistDocumentCardWithNumber(card.NumberDocument, card.Id));
            Assert.True(DocumentCardDataAccess.ExistDocumentCardsByType(type));
            Assert.True(DocumentCardDataAccess.ExistDocumentCardsByTarget(target.Id));
            Assert.False(DocumentCardDataAccess.ExistDocumentCardsByTarget(owner.Id));
            // GetFieldSizeInDb reports the column size of the property, here 100 for the number.
            Assert.Equal(100, NHibernateHelper.GetFieldSizeInDb(view, "NumberDocument"));

            // The hash is GOST 34.311 with the signing side's S-box, read from the stream's start.
            var stored = DocumentCardDataAccess.GetDocumentFileView(card.Id);
            Assert.Equal(body, stored.FileBody);
            var digest = new GOST34311Digest(TimeStampFactory.sBoxDKE1);
            digest.BlockUpdate(body, 0, body.Length);
            var expected = new byte[32];
            digest.DoFinal(expected, 0);
            // The stored hash is text; EvdeLia.HexEncoding.GetBytes turns it into bytes so it can
            // be compared with the 32-byte digest.
            Assert.Equal(expected, EvdeLia.HexEncoding.GetBytes(stored.Hash));
            Assert.True(DocumentCardDataAccess.ExistDocumentsFile(card.Id));

            // The upload replaces the body of the card's file in place.
            using (var upload = new MemoryStream())
            {
                // Only the first 1000 bytes are written, leaving the position at 1000; the hash
                // check below still expects the hash of those 1000 bytes.
                upload.Write(body, 0, 1000);
                stored.FileBody = upload.ToArray();
                stored.Length = 1000;
                stored.Hash = DocumentFile.GetHash(upload);
            }
            // The entity keeps the stored file's Id and gets a card that holds only the card id,
            // so the save updates the existing row; the same Id read back proves no second file
            // was added.
            DocumentCardDataAccess.InsertOrUpdateDocumentFile(new DocumentFile(stored) { DocumentCard = new DocumentCard { Id = card.Id } });
            var uploaded = DocumentCardDataAccess.GetDocumentFileView(card.Id);
            Assert.Equal(stored.Id, uploaded.Id);
            Assert.Equal(1000, uploaded.FileBody.Length);
            Assert.Equal(DocumentFile.GetHash(new MemoryStream(body, 0, 1000)), uploaded.Hash);

            // One save adds the Signing status, the Sent transport status and two signatures, one
            // for the document and one for its report.
            Save(view, DocumentStatuseEnum.Signing, TransportStatus.Sent, Signature(signer), Signature(signer, isForReport: true));
            Save(view, DocumentStatuseEnum.Signing);

            // The statuses come newest first, and the second save with Signing added no second
            // Signing entry.
            Assert.Equal(new[] { DocumentStatuseEnum.Signing, DocumentStatuseEnum.Created },
                DocumentCardDataAccess.GetDocumentStatuses(card.Id).Select(s => s.DocumentStatus).ToArray());
            Assert.Equal(DocumentStatuseEnum.Signing, DocumentCardDataAccess.GetDocumentStatus(card.Id).DocumentStatus);
            var transport = DocumentCardDataAccess.GetDocumentTransportStatus(card.Id);
            Assert.Equal(TransportStatus.Sent, transport.TransportStatus);
            Assert.Equal("on the way", transport.Comment);
            Assert.Equal(2000, NHibernateHelper.GetFieldSizeInDb(transport, "Comment"));
            // Unlike the statuses, the transport history comes oldest first, starting with the
            // NewCard entry made at insert.
            Assert.Equal(new[] { TransportStatus.NewCard, TransportStatus.Sent },
                DocumentCardDataAccess.GetTransportStatusesHistory(card.Id).Select(s => s.TransportStatus).ToArray());
            // With true both signatures are counted, the document's and the report's.
            Assert.Equal(2, DocumentCardDataAccess.GetDocumentAllSignersByDocument(card.Id, true).Count);
            Assert.Equal(signer.IdKeyUsege, DocumentCardDataAccess.GetDocumentSignersByDocument(card.Id, false).First().KeyIdentifier);

            // Rework clears the signatures of the document, not those of its report.
            Save(view, DocumentStatuseEnum.AtRework);
            Assert.True(DocumentCardDataAccess.GetDocumentAllSignersByDocument(card.Id, true).Single().IsForReport);
            // ClearSigners with true also removes the report signature that survived the rework.
            DocumentCardDataAccess.ClearSigners(card.Id, true);
            Assert.Empty(DocumentCardDataAccess.GetDocumentAllSignersByDocument(card.Id, true));

            // Deleting returns the card's number; the checks after it show that the file, statuses
            // and transport history go with the card.
            Assert.Equal(card.NumberDocument, DocumentCardDataAccess.DeleteDocumentCard(card.Id));

            Assert.Null(DocumentCardDataAccess.GetDocumentCardView(card.Id));
            Assert.False(DocumentCardDataAccess.ExistDocumentsFile(card.Id));
            Assert.Empty(DocumentCardDataAccess.GetDocumentStatuses(card.Id));
            Assert.Empty(DocumentCardDataAccess.GetTransportStatusesHistory(card.Id));
            Assert.Null(DocumentCardDataAccess.GetDocumentTransportStatus(card.Id));
        }

        [Fact]
        public void ListsFollowTheCardsStatusesSignaturesAndFilters()
        {
            var card = NewCard();
            card.Id = Save(card, DocumentStatuseEnum.Created);
            var other = Save(NewCard(), DocumentStatuseEnum.Created);
            // With 0 for both filters every card in the shared database is listed, so the test
            // checks only that this card is among them.
            Assert.Contains(card.Id, Db.Ids(DocumentCardDataAccess.GetDocumentCardViewList(0, 0)));
            // The later card comes first; filtering by signerRole still finds both because adding
            // the type allowed it to that role, while a role with no allowed types and the target,
            // which owns no cards, get nothing.
            Assert.Equal(new[] { other, card.Id }, Db.Ids(DocumentCardDataAccess.GetDocumentCardViewList(owner.Id, 0)));
            Assert.Equal(new[] { other, card.Id }, Db.Ids(DocumentCardDataAccess.GetDocumentCardViewList(owner.Id, signerRole)));
            Assert.Empty(DocumentCardDataAccess.GetDocumentCardViewList(owner.Id, Db.NewRole("NoTypes")));
            Assert.Empty(DocumentCardDataAccess.GetDocumentCardViewList(target.Id, 0));
            // The third argument narrows the list to one card id.
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetDocumentCardViewList(0, 0, card.Id)));

            // Waiting for the signer: of a type the signer's role signs, not signed with its key yet.
            Assert.Equal(new[] { other, card.Id }, Db.Ids(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(signer, 0)));
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(signer, card.Id)));
            // The clerk is an unsaved employee whose role is not among the type's signers, so no
            // card waits for it.
            var clerk = new EmployeeView { IdKeyUsege = Db.Unique("KEY"), IdOrganization = owner.Id, IdUserRole = Db.NewRole("Clerk") };
            Assert.Empty(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(clerk, 0));
            Assert.Equal(new[] { signerRole }, OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(card.Id).Select(s => s.IdUserRole));
            // After the signer's key has signed, the card leaves the signer's queue, and since the
            // type has a single signer no role is next.
            Save(card, DocumentStatuseEnum.LackSignature, null, Signature(signer));
            Assert.Equal(new[] { other }, Db.Ids(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(signer, 0)));
            Assert.Empty(OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(card.Id));

            Save(card, DocumentStatuseEnum.Signed);
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetSignedDocumentCardViewList(signer, 0)));
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetSignedDocumentCardViewList(signer, card.Id)));
            Assert.Empty(DocumentCardDataAccess.GetSignedDocumentCardViewList(signer, other));
            // A signed card stays in the to-send list until a Deliver transport status moves it to
            // the delivered list.
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetDocumentCardViewToSendList(signer, 0)));
            Assert.Empty(DocumentCardDataAccess.GetDeliveredDocumentCardViewList(signer, 0));

            // With null status only the transport status is added; the document status stays
            // Signed.
            Save(card, null, TransportStatus.Deliver);
            Assert.Empty(DocumentCardDataAccess.GetDocumentCardViewToSendList(signer, 0));
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetDeliveredDocumentCardViewList(signer, 0)));
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetDeliveredDocumentCardViewList(signer, card.Id)));
            Assert.Empty(DocumentCardDataAccess.GetDeliveredDocumentCardViewList(signer, other));
        }

        [Fact]
        public void ACardWaitsForTheRolesInTheTypesOrderAndThenForTheStampOfItsStampRole()
        {
            var accountantRole = Db.NewRole("Accountant");
            ModeModification mode;
            // The owner is saved again with the stored signer and a new accountant, so both
            // employees exist for the two-step type.
            OrganizationDataAccess.InsertOrUpdateOrganization(owner, new List<EmployeeView> { signer, Db.NewEmployeeView("Accountant", accountantRole) }, out mode);
            var accountant = EmployeeDataAccess.GetEmployeeViewList(owner.Id).Single(e => e.IdUserRole == accountantRole);
            var card = NewCard();
            // The signer's role signs first, then the accountant's role, which also owes a stamp.
            card.IdTypeDocument = Db.NewDocumentType("Ordered", Db.Signer(signerRole, 1), Db.Signer(accountantRole, 2, stamp: true));
            card.Id = Save(card, DocumentStatuseEnum.NotSigned);

            // Only the first role in the order sees the card before anything is signed.
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(signer, card.Id)));
            Assert.Empty(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(accountant, card.Id));

            Save(card, DocumentStatuseEnum.LackSignature, null, Signature(signer));
            Assert.Equal(new[] { card.Id }, Db.Ids(DocumentCardDataAccess.GetCurrentUserDocumentCardViewList(accountant, card.Id)));
            Assert.Equal(new[] { accountantRole }, OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(card.Id).Select(s => s.IdUserRole));

            // The stamp role's own signature leaves it waiting for the stamp.
            Save(card, DocumentStatuseEnum.Signing, null, Signature(accountant));
            Assert.Equal(new[] { accountantRole }, OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(card.Id).Select(s => s.IdUserRole));
            // Only a signature marked as a stamp from the stamp role ends the waiting, so no role
            // is next afterwards.
            Save(card, DocumentStatuseEnum.Signed, null, Signature(accountant, isStamp: true));
            Assert.Empty(OwnerDocumentTypeDataAccess.GetUserRoleNextSubscriber(card.Id));
        }

        [Fact]
        public void ChangedSigningOrderResetsCardsThatAreNotOnTheirWay()
        {
            var notSent = NewCard();
            notSent.Id = Save(notSent, DocumentStatuseEnum.Signed, null, Signature(signer));
            var sent = NewCard();
            sent.Id = Save(sent, DocumentStatuseEnum.Signed, TransportStatus.Sent, Signature(signer));
            var delivered = NewCard();
            delivered.Id = Save(delivered, DocumentStatuseEnum.Signed, TransportStatus.Deliver, Signature(signer));

            // Returns the reset cards as id to number; signer.Name is recorded as the initiator of
            // the new status.
            var reset = DocumentCardDataAccess.ClearSignersAfterChangeDocumentType(type, signer.Name);

            // Sent counts as on the way and is skipped, but Deliver does not, so the delivered
            // card is reset along with the unsent one.
            Assert.Equal(new[] { notSent.Id, delivered.Id }, reset.Keys);
            Assert.Equal(notSent.NumberDocument, reset[notSent.Id]);
            var status = DocumentCardDataAccess.GetDocumentStatus(notSent.Id);
            Assert.Equal(DocumentStatuseEnum.Created, status.DocumentStatus);
            Assert.Equal(signer.Name, status.NameEmployeeInitiator);
            Assert.Empty(DocumentCardDataAccess.GetDocumentAllSignersByDocument(notSent.Id, true));
            // The reset adds no transport entry to the unsent card, so its history keeps only
            // NewCard.
            Assert.Single(DocumentCardDataAccess.GetTransportStatusesHistory(notSent.Id));
            // The delivered card's transport status goes back to NewCard.
            Assert.Equal(TransportStatus.NewCard, DocumentCardDataAccess.GetDocumentTransportStatus(delivered.Id).TransportStatus);
            Assert.Equal(DocumentStatuseEnum.Signed, DocumentCardDataAccess.GetDocumentStatus(sent.Id).DocumentStatus);
            Assert.Single(DocumentCardDataAccess.GetDocumentAllSignersByDocument(sent.Id, true));
        }
    }
}
