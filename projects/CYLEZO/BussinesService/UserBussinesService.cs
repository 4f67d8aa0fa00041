/*
 * Exposes the contract's organization, employee and user role operations, each one delegating to
 * OrganizationDataAccess, EmployeeDataAccess or UserRoleDataAccess. Most members first call
 * VerificationSessionIdForCrippledMode from the base BussinesService before touching data. Write
 * operations follow the data call with OperationIsExecuted. It receives the affected service name,
 * the modification mode reported by the data layer, a Ukrainian text built from the entity's name
 * and the entity's id. IsDefaultDatabase stands apart, because it inspects only the connection
 * string in the application configuration.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using System.Configuration;

namespace CYLEZO.BussinesService
{
    [ServiceBehavior(MaxItemsInObjectGraph = int.MaxValue)]
    [ErrorHandler(WriteErrorToWindowsLog = true)]
    public class UserBussinesService : BussinesService, IUserService
    {
        #region IUserService Members

        /// <summary>
        /// Визначає тип баз даних
        /// </summary>
        bool IUserService.IsDefaultDatabase()
        {
            // databasePath stays empty unless the named connection string is found. The result is
            // true when the path contains 'Data Source', 'cylezoCompact.sdf' or 'Database=', and
            // string.Contains matches these case-sensitively. For example, 'Server=h;Database=cyl'
            // gives true, while a missing entry leaves the empty string and gives false.
            string databasePath = string.Empty;
            // Checking Count first skips the lookup when the configuration defines no connection
            // strings at all.
            if (ConfigurationManager.ConnectionStrings != null && ConfigurationManager.ConnectionStrings.Count > 0)
            {
                // The lookup key is fixed, so the entry must exist under exactly this name for any
                // marker to match.
                var connectionSettings = ConfigurationManager.ConnectionStrings["CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString"];
                // An entry whose ConnectionString is null is treated like a missing entry.
                if (connectionSettings != null && connectionSettings.ConnectionString != null)
                    databasePath = connectionSettings.ConnectionString;
            }
            // "Database=" is the form of the PostgreSQL working database.
            return databasePath.Contains("Data Source") || databasePath.Contains("cylezoCompact.sdf") || databasePath.Contains("Database=");

        }

        /// <summary>
        /// Повертає дані про теперішню організацію
        /// </summary>
        OrganizationView IUserService.GetOrganizationView(int idOrganization)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = OrganizationDataAccess.GetOrganizationView(idOrganization);
            return res;
        }




        /// <summary>
        /// Повертає список даних про організації
        /// </summary>
        List<OrganizationView> IUserService.GetOrganizationList(bool onlyOwners)
        {
            // Runs without the restricted-mode check, and onlyOwners is passed straight to the
            // data layer.
            return OrganizationDataAccess.GetOrganizationList(onlyOwners);
        }


        /// <summary>
        /// Повертає дані про організацію по ідентифікатору ключа
        /// </summary>
        OrganizationView IUserService.GetOrganizationBySubjectKeyIdentifier(string subjectKeyIdentifier,
                                                                            int idCurrentOrganization)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // Both the key identifier and idCurrentOrganization go to the data layer unchanged;
            // how the current organization affects the match is decided there.
            var res = OrganizationDataAccess.GetOrganizationBySubjectKeyIdentifier(subjectKeyIdentifier,
                                                                                   idCurrentOrganization);
            return res;
        }

        /// <summary>
        /// Повертає дані про організацію по її UID
        /// </summary>
        OrganizationView IUserService.GetOrganizationByUID(string organizationUID, int idCurrentOrganization)
        {
            // Like GetOrganizationList, this lookup skips VerificationSessionIdForCrippledMode.
            return OrganizationDataAccess.GetOrganizationByUID(organizationUID, idCurrentOrganization);
        }

        /// <summary>
        /// Вертає true якщо організація з такою назвою вже існує
        /// </summary>
        bool IUserService.ExistOrganizationByName(string organizationName, int idCurrentOrganization)
        {
            VerificationSessionIdForCrippledMode();// Перевірка підстав для роботи сервера в обмеженому режимі
            // The result comes straight from the data layer, with idCurrentOrganization passed
            // through for it to use in the name check.
            return OrganizationDataAccess.ExistOrganizationByName(organizationName, idCurrentOrganization);
        }


        /// <summary>
        /// Повертає організацію-власника за сертифікатом співробітника
        /// </summary>
        OrganizationView IUserService.GetOwnerOrganization(byte[] employeeCert)
        {
            // Looks up the organization by the employee's certificate bytes, and also runs without
            // the restricted-mode check.
            return OrganizationDataAccess.GetOwnerOrganization(employeeCert);
        }
        #endregion

        #region IUserService Members



        /// <summary>
        /// Видалення Організації
        /// </summary>
        void IUserService.DeleteOrganization(int idOrganization)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // The data layer returns the deleted organization's name, which goes into the journal
            // text. The notification carries the requested idOrganization.
            var nameOrg = OrganizationDataAccess.DeleteOrganization(idOrganization);
            OperationIsExecuted(NameService.Users, ModeModification.Delete, string.Format("Організація '{0}' видалена",nameOrg), idOrganization);
        }

        /// <summary>
        /// Додавання даних про організацію
        /// </summary>
        int IUserService.InsertOrUpdateOrganization(OrganizationView organization,
                                                    List<EmployeeView> employees)
        {
            ModeModification mode;
            // The data layer reports through mode whether it inserted or updated the organization,
            // and that one value picks both the message text and the modification mode sent on. No
            // restricted-mode check runs here.
            var idReturnedValue = OrganizationDataAccess.InsertOrUpdateOrganization(organization, employees,
                                                                                    out mode);
            // For example, Insert with organization.Name 'Alfa' yields the 'додана' text
            // containing 'Alfa'. Any other mode yields the 'Оновлені дані' text.
            string messageSuccessfulExecuteMethod = string.Format(mode == ModeModification.Insert
                                                                      ? "Організація '{0}' додана"
                                                                      : "Оновлені дані організації '{0}'",
                                                                  organization.Name);
            // The id returned by the data layer is both reported with the notification and
            // returned to the caller.
            OperationIsExecuted(NameService.Users, mode, messageSuccessfulExecuteMethod, idReturnedValue);
            return idReturnedValue;
        }

        /// <summary>
        /// Повертає списк співробітників по id організації
        /// </summary>
        List<EmployeeView> IUserService.GetEmployeeViewList(int idOrganization)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // Returns the data layer's list for the organization as it is, without filtering here.
            var res = EmployeeDataAccess.GetEmployeeViewList(idOrganization);
            return res;
        }


        /// <summary>
        /// Повертає співробітника по його ID
        /// </summary>
        EmployeeView IUserService.GetEmployeeView(int idEmployee)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = EmployeeDataAccess.GetEmployeeView(idEmployee);
            return res;
        }

        /// <summary>
        /// Повертає список співробітників по ролі користувача
        /// </summary>
        List<EmployeeView> IUserService.GetEmployeesByUserRoleId(int idUserRole)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // The same data call is reused by DeleteUserRole to decide whether a role is still in
            // use.
            var res = EmployeeDataAccess.GetEmployeesByUserRoleId(idUserRole);
            return res;
        }

        /// <summary>
        /// Повертає співробітника по ключу
        /// </summary>
        EmployeeView IUserService.GetEmployeeBySubjectKeyIdentifier(string subjectKeyIdentifier)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(subjectKeyIdentifier);
            return res;
        }

        /// <summary>
        /// Видалення ролі користувача у системі
        /// </summary>
        void IUserService.DeleteUserRole(int idUserRole)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі

            // Deletion is refused with an exception while any employee still holds the role, and
            // nothing is deleted or reported in that case. The check and the deletion are separate
            // data calls.
            if (EmployeeDataAccess.GetEmployeesByUserRoleId(idUserRole).Count > 0)
                throw new Exception("Неможливо видалити роль, оскільки в системі існують користувачі, які мають дану роль");
            // The value returned by the data layer is formatted into the journal text as the
            // role's name, while the notification uses the requested idUserRole.
            var value = UserRoleDataAccess.DeleteUserRole(idUserRole);
            OperationIsExecuted(NameService.UserRoles, ModeModification.Delete, string.Format("Роль '{0}' видалена",value), idUserRole);

        }

        /// <summary>
        /// Додавання або оновлення ролі користувача у системі
        /// </summary>
        void IUserService.InsertOrUpdateUserRole(UserRoleView userRole, List<RoleDocumentTypeView> roleDocTypes)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            ModeModification mode;
            // The data layer sets mode through the out parameter, so the message and the
            // notification reflect what actually happened to the role.
            var id = UserRoleDataAccess.InsertOrUpdateUserRole(userRole, roleDocTypes, out mode);
            // mode selects the message template: Insert gives the 'додана' text and any other mode
            // gives the 'Оновлена інформація' text. userRole.Name then fills the placeholder.
            string messageSuccessfulExecuteMethod = mode == ModeModification.Insert
                                                        ? "Роль користувача '{0}' додана"
                                                        : "Оновлена інформація про роль користувача '{0}'";
            messageSuccessfulExecuteMethod = string.Format(messageSuccessfulExecuteMethod, userRole.Name);
            OperationIsExecuted(NameService.UserRoles, mode, messageSuccessfulExecuteMethod, id);
            // A second notification, with a null message and Update mode, tells RoleDocTypes
            // subscribers about the role's document type list under the same id. It is sent even
            // when the role itself was inserted.
            OperationIsExecuted(NameService.RoleDocTypes, ModeModification.Update, null, id);
        }

        /// <summary>
        /// Повертає список ролей
        /// </summary>
        List<UserRoleView> IUserService.GetUserRoleList()
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = UserRoleDataAccess.GetUserRoleList();
            return res;
        }


        /// <summary>
        /// Повертає роль користувача
        /// </summary>
        UserRoleView IUserService.GetUserRoleView(int idUserRole)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = UserRoleDataAccess.GetUserRoleView(idUserRole);
            return res;
        }


        /// <summary>
        /// Перевіряє чи є якась роль користувача у системі
        /// </summary>
        bool IUserService.ExistsAnyUserRole()
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // Passes the data layer's answer through without caching, so each call queries again.
            return UserRoleDataAccess.ExistsAnyUserRole();
        }

        /// <summary>
        /// Повертає список груп ролей
        /// </summary>
        List<UserGroup> IUserService.GetUserRoleGroups()
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            var res = UserRoleDataAccess.GetUserRoleGroups();
            return res;
        }

        /// <summary>
        /// Повертає список типів документів ролі користувача
        /// </summary>
        List<RoleDocumentTypeView> IUserService.GetRoleDocumentTypesView(int idUserRole)
        {
            VerificationSessionIdForCrippledMode(); // Перевірка підстав для роботи сервера в обмеженому режимі
            // The list is returned as the data layer builds it for the given role id.
            var res = UserRoleDataAccess.GetRoleDocumentTypesView(idUserRole);
            return res;
        }

        #endregion


    }
}
