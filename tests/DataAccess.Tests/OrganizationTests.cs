/*
 * Tests OrganizationDataAccess and EmployeeDataAccess together. An organization is saved with its
 * list of employees, then updated by passing the complete new list, and finally deleted along with
 * its employees. The lookups by UID, subject key identifier, name and owner flag are also checked,
 * including the optional id argument that lets a record being edited skip itself. The records come
 * from the Db helpers, which give them unique names, and the tests clean them up by deleting the
 * organizations.
 */
using System.Collections.Generic;
using System.Linq;
using AppliedProtection;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Xunit;

namespace DataAccess.Tests
{
    public class OrganizationTests
    {
        [Fact]
        public void OrganizationIsSavedWithItsEmployeesUpdatedAndDeletedWithThem()
        {
            var role = Db.NewRole("Signer", UserGroup.Signer);
            var organization = Db.NewOrganizationView("Org");
            var first = Db.NewEmployeeView("First", role);
            var second = Db.NewEmployeeView("Second", role);
            ModeModification mode;

            // The out parameter reports whether the call inserted or updated. Here the view has no
            // stored id yet, so it reports Insert.
            var id = OrganizationDataAccess.InsertOrUpdateOrganization(organization, new List<EmployeeView> { first, second }, out mode);

            Assert.Equal(ModeModification.Insert, mode);
            var employees = EmployeeDataAccess.GetEmployeeViewList(id);
            // Both sides are sorted by name, because the order of the stored employees is not part
            // of the contract.
            Assert.Equal(new[] { first.Name, second.Name }.OrderBy(n => n), employees.Select(e => e.Name).OrderBy(n => n));
            // Every employee gets a database id on insert.
            Assert.All(employees, e => Assert.True(e.Id > 0));
            var stored = employees.Single(e => e.Name == first.Name);
            Assert.Equal(id, stored.IdOrganization);
            Assert.Equal(UserGroup.Signer, stored.Group);
            Assert.StartsWith("Signer-", stored.RoleName);
            Assert.Equal(first.Certificate, stored.Certificate);

            // The client sends the full list: the kept employee changed, the second one dropped, a new one.
            organization.Id = id;
            // Once its id is set, the same view is updated rather than inserted, and the call
            // returns the same id.
            organization.Name = Db.Unique("Renamed");
            stored.Post = "director";
            var third = Db.NewEmployeeView("Third", role);
            // The dropped employee's id is read now, so the test can check afterwards that the
            // record itself is gone.
            var removed = employees.Single(e => e.Name == second.Name).Id;

            // The list is treated as the whole set. The employee with an id is updated, the one
            // without an id is inserted, and the stored employee left out of the list is deleted.
            Assert.Equal(id, OrganizationDataAccess.InsertOrUpdateOrganization(organization, new List<EmployeeView> { stored, third }, out mode));

            Assert.Equal(ModeModification.Update, mode);
            Assert.Equal(organization.Name, OrganizationDataAccess.GetOrganizationView(id).Name);
            employees = EmployeeDataAccess.GetEmployeeViewList(id);
            Assert.Equal(2, employees.Count);
            Assert.Equal("director", employees.Single(e => e.Id == stored.Id).Post);
            Assert.Contains(employees, e => e.Name == third.Name);
            Assert.Null(EmployeeDataAccess.GetEmployeeView(removed));
            // The inserted employee is linked to the role it was given, so it is found through
            // that role.
            Assert.Contains(EmployeeDataAccess.GetEmployeesByUserRoleId(role), e => e.Name == third.Name);

            // DeleteOrganization returns the name of the organization it deleted.
            Assert.Equal(organization.Name, OrganizationDataAccess.DeleteOrganization(id));

            Assert.Null(OrganizationDataAccess.GetOrganizationView(id));
            Assert.Null(OrganizationDataAccess.GetOrganization(id));
            Assert.Empty(EmployeeDataAccess.GetEmployeeViewList(id));
            // The employees are deleted together with their organization.
            Assert.Null(EmployeeDataAccess.GetEmployeeView(stored.Id));
        }

        [Fact]
        public void OrganizationsAndEmployeesAreFoundByUidKeyIdentifierAndName()
        {
            var role = Db.NewRole("Signer");
            var employeeCertificate = Db.NewCertificate("Employee");
            // The employee and the admin both get this key identifier, so the lookups below have
            // to pick between two employees.
            var keyId = X509CertificateUtils.GetSubjectKeyIdentifier(employeeCertificate).ToString();
            // Only an organization flagged as owner is returned by GetOrganizationList(true) and
            // GetOwnerOrganization.
            var owner = Db.NewOrganizationView("Owner", isOwner: true);
            var employee = Db.NewEmployeeView("Employee", role, keyId);
            var admin = Db.NewEmployeeView("Admin", Db.NewRole("Admin", UserGroup.ApplicationAdmin), keyId);
            var id = Db.NewOrganization(owner, employee, admin);
            var other = Db.NewOrganizationView("Other");
            var otherId = Db.NewOrganization(other);

            Assert.Equal(id, OrganizationDataAccess.GetOrganizationByUID(owner.UID).Id);
            // The second argument excludes an organization id. Searching with the organization's
            // own id finds nothing, which is how a UID is checked as free while that organization
            // is being edited.
            Assert.Null(OrganizationDataAccess.GetOrganizationByUID(owner.UID, id));
            Assert.Equal(id, OrganizationDataAccess.GetOrganizationBySubjectKeyIdentifier(owner.IdKeyUsege).Id);
            Assert.Null(OrganizationDataAccess.GetOrganizationBySubjectKeyIdentifier(owner.IdKeyUsege, id));
            // The name is passed upper-cased and the organization is still found, so the name is
            // compared without regard to case.
            Assert.Equal(otherId, OrganizationDataAccess.GetOrganizationView(other.UID, other.Name.ToUpper(), "ua", null, "київ", true).Id);
            Assert.Equal(owner.UID, OrganizationDataAccess.GetSubjectUID(owner.UID));

            // An exclusion id of 0 excludes nothing, and the lower-cased name still matches.
            // Excluding the owner's own id leaves no match.
            Assert.True(OrganizationDataAccess.ExistOrganizationByName(owner.Name.ToLower(), 0));
            Assert.False(OrganizationDataAccess.ExistOrganizationByName(owner.Name, id));

            // The employee's key finds its owner organization; the admin sharing the key is skipped.
            Assert.Equal(id, OrganizationDataAccess.GetOwnerOrganization(employeeCertificate).Id);
            Assert.Equal(employee.Name, EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(keyId).Name);
            // Passing true limits the list to owner organizations, while the call without an
            // argument lists all of them.
            Assert.Contains(id, Db.Ids(OrganizationDataAccess.GetOrganizationList(true)));
            Assert.DoesNotContain(otherId, Db.Ids(OrganizationDataAccess.GetOrganizationList(true)));
            Assert.Contains(otherId, Db.Ids(OrganizationDataAccess.GetOrganizationList()));
            // Only organizations that have at least one employee are listed here.
            Assert.Contains(id, Db.Ids(OrganizationDataAccess.GetOrganizationsWithEmployees()));
            Assert.DoesNotContain(otherId, Db.Ids(OrganizationDataAccess.GetOrganizationsWithEmployees()));

            // The data is committed to the shared database, so both organizations are removed at
            // the end.
            OrganizationDataAccess.DeleteOrganization(id);
            OrganizationDataAccess.DeleteOrganization(otherId);
        }
    }
}
