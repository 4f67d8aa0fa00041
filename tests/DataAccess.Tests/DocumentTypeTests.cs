/*
 * Checks UserRoleDataAccess and OwnerDocumentTypeDataAccess on the shared database. A role keeps
 * its group and its set of allowed document types through insert, update and delete, and a
 * document type keeps its ordered signers, links itself to their roles when it is added, and takes
 * its signers and links along when it is deleted. Each test builds its own rows through Db and
 * walks one entity through its life, checking the reads after every write.
 */
using System.Collections.Generic;
using System.Linq;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Xunit;

namespace DataAccess.Tests
{
    public class DocumentTypeTests
    {
        [Fact]
        public void RoleKeepsItsAllowedDocumentTypesAndGroup()
        {
            // The groups must come back in exactly this order.
            Assert.Equal(new[] { UserGroup.Administrator, UserGroup.User, UserGroup.Auditor, UserGroup.Signer, UserGroup.KeyUser },
                UserRoleDataAccess.GetUserRoleGroups().ToArray());
            var first = Db.NewDocumentType("First");
            var second = Db.NewDocumentType("Second");
            // The same type twice (as the DAO rebuilds links) is stored once.
            var role = Db.NewRole("Auditor", UserGroup.Auditor, first, second, first);

            var view = UserRoleDataAccess.GetUserRoleView(role);
            Assert.Equal(UserGroup.Auditor, view.Group);
            Assert.True(UserRoleDataAccess.ExistsAnyUserRole());
            Assert.Contains(role, Db.Ids(UserRoleDataAccess.GetUserRoleList()));
            var allowed = UserRoleDataAccess.GetRoleDocumentTypesView(role);
            // Both lists are sorted first, so only the stored set of links is compared, not their
            // order.
            Assert.Equal(new[] { first, second }.OrderBy(i => i), allowed.Select(t => t.IdTypeDocument).OrderBy(i => i));
            Assert.All(allowed, t => Assert.Equal(role, t.IdRole));
            // Each link also carries the OID of its type as DocTypeOid.
            Assert.Equal(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(first).UserDocumentTypeOid,
                allowed.Single(t => t.IdTypeDocument == first).DocTypeOid);
            Assert.Equal(new[] { first, second }.OrderBy(i => i), Db.Ids(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(role)).OrderBy(i => i));
            // With 0 as the role, every type in the shared database is listed, so the test checks
            // only that this one is among them.
            Assert.Contains(first, Db.Ids(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(0)));

            view.Name = Db.Unique("Renamed");
            view.Group = UserGroup.User;
            ModeModification mode;
            // The update keeps the same id but passes only the second type, so the link to the
            // first is removed.
            Assert.Equal(role, UserRoleDataAccess.InsertOrUpdateUserRole(view, new List<RoleDocumentTypeView> { new RoleDocumentTypeView { IdTypeDocument = second } }, out mode));

            Assert.Equal(ModeModification.Modification, mode);
            Assert.Equal(UserGroup.User, UserRoleDataAccess.GetUserRoleView(role).Group);
            Assert.Equal(new[] { second }, UserRoleDataAccess.GetRoleDocumentTypesView(role).Select(t => t.IdTypeDocument));

            // Delete returns the role's current name, the renamed one; the role's links go with
            // it, but the type stays.
            Assert.Equal(view.Name, UserRoleDataAccess.DeleteUserRole(role));
            Assert.Null(UserRoleDataAccess.GetUserRoleView(role));
            Assert.Empty(UserRoleDataAccess.GetRoleDocumentTypesView(role));
            Assert.NotNull(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(second));
        }

        [Fact]
        public void DocumentTypeKeepsItsSigningOrderAndLinksItsRoles()
        {
            var clerk = Db.NewRole("Clerk");
            var chief = Db.NewRole("Chief");
            var typeView = new OwnerDocumentTypeView { Name = Db.Unique("Type"), UserDocumentTypeOid = Db.Unique("1.2.804"), IsParallel = true, AutoSending = true };
            // New signers come with id 0; the clerk signs twice.
            var signers = new List<OwnerSignerView> { Db.Signer(clerk, 1), Db.Signer(chief, 2, stamp: true), Db.Signer(clerk, 3) };
            ModeModification mode;

            var id = OwnerDocumentTypeDataAccess.InsertOrUpdateOwnerDocumentType(typeView, signers, out mode);

            Assert.Equal(ModeModification.Add, mode);
            // The insert writes -1, -2 and -3 into the passed views in list order, while the
            // stored rows get positive ids, so real ids have to be read back.
            Assert.Equal(new[] { -1, -2, -3 }, signers.Select(s => s.Id));
            var stored = OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(id);
            // Signers come back in RoleNumber order, with the clerk in two places.
            Assert.Equal(new[] { clerk, chief, clerk }, stored.Select(s => s.IdUserRole));
            Assert.Equal(new[] { 1, 2, 3 }, stored.Select(s => s.RoleNumber));
            Assert.All(stored, s => Assert.True(s.Id > 0));
            Assert.Equal(new[] { false, true, false }, stored.Select(s => s.IsStamp));
            Assert.StartsWith("Chief-", stored[1].UserRoleName);
            // Filtering by the chief's role with stampOnly returns just the stamp signer.
            Assert.Equal(new[] { chief }, OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(id, chief, stampOnly: true).Select(s => s.IdUserRole));
            Assert.Contains(id, OwnerDocumentTypeDataAccess.GetOwnerSignerViewByRoleList(clerk).Select(s => s.IdOwnerTypeDocument));
            // A new type is allowed to every role of its signers.
            Assert.Equal(new[] { id }, Db.Ids(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(clerk)));
            Assert.Equal(new[] { id }, Db.Ids(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(chief)));
            var type = OwnerDocumentTypeDataAccess.GetOwnerDocumentType(typeView.UserDocumentTypeOid);
            Assert.Equal(id, type.Id);
            Assert.True(type.IsParallel && type.AutoSending);
            // An unknown OID gives null rather than an exception.
            Assert.Null(OwnerDocumentTypeDataAccess.GetOwnerDocumentType(Db.Unique("1.2.804")));
            // As with card numbers, the id argument excludes that type from the check, and 0
            // excludes none.
            Assert.False(OwnerDocumentTypeDataAccess.ExistsDocumentTypeByOid(typeView.UserDocumentTypeOid, id));
            Assert.True(OwnerDocumentTypeDataAccess.ExistsDocumentTypeByOid(typeView.UserDocumentTypeOid, 0));

            // The first signer is dropped, the chief moves to the front, a new one follows.
            var auditor = Db.NewRole("Auditor");
            // The stored chief and clerk keep their positive ids and are renumbered 1 and 2, the
            // auditor is new at 3, and the first clerk is left out of the list.
            typeView = OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(id);
            typeView.IsParallel = false;
            stored[1].RoleNumber = 1;
            stored[2].RoleNumber = 2;
            signers = new List<OwnerSignerView> { stored[1], stored[2], Db.Signer(auditor, 3) };

            Assert.Equal(id, OwnerDocumentTypeDataAccess.InsertOrUpdateOwnerDocumentType(typeView, signers, out mode));

            // For a type the update mode is Update, while a role update reports Modification.
            Assert.Equal(ModeModification.Update, mode);
            Assert.False(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(id).IsParallel);
            var updated = OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(id);
            // Signers that were passed again keep their ids instead of being recreated.
            Assert.Equal(new[] { stored[1].Id, stored[2].Id }, updated.Take(2).Select(s => s.Id));
            Assert.Equal(new[] { chief, clerk, auditor }, updated.Select(s => s.IdUserRole));
            Assert.Equal(new[] { 1, 2, 3 }, updated.Select(s => s.RoleNumber));
            // Links to roles are made only when a type is added.
            Assert.Empty(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(auditor));

            Assert.Equal(typeView.Name, OwnerDocumentTypeDataAccess.DeleteOwnerDocumentType(id));
            Assert.Null(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(id));
            Assert.Empty(OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(id));
            // Deleting the type also removes its links to roles, so the clerk's list is empty
            // again.
            Assert.Empty(OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(clerk));
        }
    }
}
