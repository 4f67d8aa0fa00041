/*
 * Static client for the user service, covering organizations, employees and user roles. A private
 * nested proxy, UserInstanceClient, implements IUserService by forwarding each call to its
 * channel. Each public static method creates one proxy, makes a single call and disposes it, so no
 * connection survives between calls. Every nested operation has a static counterpart, and all but
 * GetOwnerOrganization keep the same parameters. GetOwnerOrganization instead reads
 * HighUsageClientVariable.UserCertificate and returns early when it is absent.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    public static class UserClient
    {
        /// <summary>
        /// Nested and private so that only UserClient creates it; each instance lives for exactly
        /// one using block.
        /// </summary>
        private class UserInstanceClient : HeaderClientBase<IUserService, string>, IUserService
        {
            #region Constructors
            /// <summary>
            /// The address comes from the AdressServices entry for the user service and is read
            /// when each proxy is built.
            /// </summary>
            public UserInstanceClient() : base(new NetTcpBinding("NormalBinding"),
                new EndpointAddress(HighUsageServerVariable.AdressServices["UserBussinesService"])) { }
            #endregion

            #region Public methods
            //# IUserService.IsDefaultDatabase
            public bool IsDefaultDatabase()
            {
                return Channel.IsDefaultDatabase();
            }

            //# IUserService.GetOrganizationList
            public List<OrganizationView> GetOrganizationList(bool onlyOwners)
            {
                // onlyOwners is passed through unchanged; no filtering is done on the client.
                return Channel.GetOrganizationList(onlyOwners);
            }

            //# IUserService.GetOrganizationView
            public OrganizationView GetOrganizationView(int idOrganization)
            {
                return Channel.GetOrganizationView(idOrganization);
            }

            //# IUserService.GetOwnerOrganization
            public OrganizationView GetOwnerOrganization(byte[] employeeCert)
            {
                // Sends the certificate as a byte array; the static wrapper supplies it from
                // HighUsageClientVariable.UserCertificate.
                return Channel.GetOwnerOrganization(employeeCert);
            }

            //# IUserService.ExistOrganizationByName
            public bool ExistOrganizationByName(string organizationName, int idCurrentOrganization)
            {
                return Channel.ExistOrganizationByName(organizationName, idCurrentOrganization);
            }

            //# IUserService.GetOrganizationBySubjectKeyIdentifier
            public OrganizationView GetOrganizationBySubjectKeyIdentifier(string subjectKeyIdentifier, int idCurrentOrganization)
            {
                return Channel.GetOrganizationBySubjectKeyIdentifier(subjectKeyIdentifier, idCurrentOrganization);
            }

            //# IUserService.GetOrganizationByUID
            public OrganizationView GetOrganizationByUID(string organizationUID, int idCurrentOrganization)
            {
                return Channel.GetOrganizationByUID(organizationUID, idCurrentOrganization);
            }

            //# IUserService.InsertOrUpdateOrganization
            public int InsertOrUpdateOrganization(OrganizationView organization, List<EmployeeView> employee)
            {
                // The organization and its employee list go in one call, and the server's int
                // result is returned unchanged.
                return Channel.InsertOrUpdateOrganization(organization, employee);
            }

            //# IUserService.DeleteOrganization
            public void DeleteOrganization(int id)
            {
                Channel.DeleteOrganization(id);
            }

            //# IUserService.GetEmployeeViewList
            public List<EmployeeView> GetEmployeeViewList(int idOrganization)
            {
                return Channel.GetEmployeeViewList(idOrganization);
            }

            //# IUserService.GetEmployeeView
            public EmployeeView GetEmployeeView(int idEmployee)
            {
                return Channel.GetEmployeeView(idEmployee);
            }

            //# IUserService.GetEmployeesByUserRoleId
            public List<EmployeeView> GetEmployeesByUserRoleId(int idUserRole)
            {
                return Channel.GetEmployeesByUserRoleId(idUserRole);
            }

            //# IUserService.GetEmployeeBySubjectKeyIdentifier
            public EmployeeView GetEmployeeBySubjectKeyIdentifier(string subjectKeyIdentifier)
            {
                return Channel.GetEmployeeBySubjectKeyIdentifier(subjectKeyIdentifier);
            }

            //# IUserService.DeleteUserRole
            public void DeleteUserRole(int idUserRole)
            {
                Channel.DeleteUserRole(idUserRole);
            }

            //# IUserService.InsertOrUpdateUserRole
            public void InsertOrUpdateUserRole(UserRoleView userRole, List<RoleDocumentTypeView> roleDocTypes)
            {
                // The role and its document types are sent together in a single call.
                Channel.InsertOrUpdateUserRole(userRole, roleDocTypes);
            }

            //# IUserService.GetUserRoleList
            public List<UserRoleView> GetUserRoleList()
            {
                return Channel.GetUserRoleList();
            }

            //# IUserService.GetUserRoleView
            public UserRoleView GetUserRoleView(int idUserRole)
            {
                return Channel.GetUserRoleView(idUserRole);
            }

            //# IUserService.ExistsAnyUserRole
            public bool ExistsAnyUserRole()
            {
                return Channel.ExistsAnyUserRole();
            }

            //# IUserService.GetUserRoleGroups
            public List<UserGroup> GetUserRoleGroups()
            {
                return Channel.GetUserRoleGroups();
            }

            //# IUserService.GetRoleDocumentTypesView
            public List<RoleDocumentTypeView> GetRoleDocumentTypesView(int idUserRole)
            {
                return Channel.GetRoleDocumentTypesView(idUserRole);
            }
            #endregion
        }

        #region IUserService.IsDefaultDatabase
        /// <summary>
        /// Like every wrapper below, this builds a fresh proxy for one call. The result is computed
        /// before the using block disposes the proxy.
        /// </summary>
        public static bool IsDefaultDatabase()
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.IsDefaultDatabase();
        }
        #endregion

        #region IUserService.GetEmployeeViewList
        /// <summary>
        /// Passes the organization id straight through; the employee list comes back as a complete
        /// List.
        /// </summary>
        public static List<EmployeeView> GetEmployeeViewList(int idOrganization)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetEmployeeViewList(idOrganization);
        }
        #endregion

        #region IUserService.GetEmployeeView
        /// <summary>
        /// Fetches one employee by id. Nothing is cached, so two calls make two round trips.
        /// </summary>
        public static EmployeeView GetEmployeeView(int idEmployee)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetEmployeeView(idEmployee);
        }
        #endregion

        #region IUserService.GetEmployeesByUserRoleId
        public static List<EmployeeView> GetEmployeesByUserRoleId(int idUserRole)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetEmployeesByUserRoleId(idUserRole);
        }
        #endregion

        #region IUserService.GetEmployeeBySubjectKeyIdentifier
        /// <summary>
        /// The subject key identifier string is forwarded as given; its format is not checked on
        /// the client.
        /// </summary>
        public static EmployeeView GetEmployeeBySubjectKeyIdentifier(string subjectKeyIdentifier)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetEmployeeBySubjectKeyIdentifier(subjectKeyIdentifier);
        }
        #endregion

        #region IUserService.GetOwnerOrganization
        /// <summary>
        /// Takes no argument: the certificate is read from HighUsageClientVariable.UserCertificate
        /// at call time, so the result follows whatever certificate is stored there then.
        /// </summary>
        public static OrganizationView GetOwnerOrganization()
        {
            using (UserInstanceClient i = new UserInstanceClient())
            {
                // A null or zero-length certificate returns null without a remote call. The proxy
                // has already been constructed by this point, so its endpoint lookup still runs on
                // this path.
                if (HighUsageClientVariable.UserCertificate == null || HighUsageClientVariable.UserCertificate.Length == 0)
                    return null;
                
                // Reached only with at least one byte of certificate data.
                return i.GetOwnerOrganization(HighUsageClientVariable.UserCertificate);
            }
        }
        #endregion

        #region IUserService.GetOrganizationList
        /// <summary>
        /// onlyOwners defaults to false. The nested proxy returns a List, so the sequence is
        /// complete before the proxy is disposed.
        /// </summary>
        public static IEnumerable<OrganizationView> GetOrganizationList(bool onlyOwners = false)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetOrganizationList(onlyOwners);
        }
        #endregion

        #region IUserService.GetOrganizationView
        public static OrganizationView GetOrganizationView(int idOrganization)
        {
            using (UserInstanceClient usc = new UserInstanceClient())
                 return usc.GetOrganizationView(idOrganization);
        }
        #endregion

        #region IUserService.GetOrganizationBySubjectKeyIdentifier
        public static OrganizationView GetOrganizationBySubjectKeyIdentifier(string subjectKeyIdentifier, int idCurrentOrganization)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetOrganizationBySubjectKeyIdentifier(subjectKeyIdentifier, idCurrentOrganization);
        } 
        #endregion

        #region IUserService.GetOrganizationByUID
        /// <summary>
        /// When idCurrentOrganization is omitted, -1 is forwarded as is.
        /// GetOrganizationBySubjectKeyIdentifier has no such default and needs the value
        /// explicitly.
        /// </summary>
        public static OrganizationView GetOrganizationByUID(string organizationUID, int idCurrentOrganization = -1)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetOrganizationByUID(organizationUID, idCurrentOrganization);
        } 
        #endregion

        #region IUserService.ExistOrganizationByName
        /// <summary>
        /// idCurrentOrganization is forwarded with the name; the client adds no comparison of its
        /// own.
        /// </summary>
        public static bool ExistOrganizationByName(string organizationName, int idCurrentOrganization)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.ExistOrganizationByName(organizationName, idCurrentOrganization);
        }
        #endregion

        #region IUserService.InsertOrUpdateOrganization
        /// <summary>
        /// The employee list is passed as given, including null; its contents are not checked here.
        /// </summary>
        public static int InsertOrUpdateOrganization(OrganizationView organization, List<EmployeeView> employee)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.InsertOrUpdateOrganization(organization, employee);
        }
        #endregion

        #region IUserService.DeleteOrganization
        /// <summary>
        /// Deletes by id in one call; nothing is looked up or confirmed on the client first.
        /// </summary>
        public static void DeleteOrganization(int id)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                i.DeleteOrganization(id);
        }
        #endregion

        #region IUserService.GetUserRoleList
        /// <summary>
        /// Exposed as IEnumerable but backed by the List the proxy returns, already fully received.
        /// </summary>
        public static IEnumerable<UserRoleView> GetUserRoleList()
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetUserRoleList();
        }
        #endregion

        #region IUserService.GetUserRoleView
        /// <summary>
        /// Looks up one role by id in a single round trip.
        /// </summary>
        public static UserRoleView GetUserRoleView(int idUserRole)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetUserRoleView(idUserRole);
        }
        #endregion

        #region IUserService.ExistsAnyUserRole
        /// <summary>
        /// Reports the server's answer without fetching the role list itself.
        /// </summary>
        public static bool ExistsAnyUserRole()
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.ExistsAnyUserRole();
        }
        #endregion

        #region IUserService.GetUserRoleGroups
        /// <summary>
        /// Unlike the role list, this returns the List type directly.
        /// </summary>
        public static List<UserGroup> GetUserRoleGroups()
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetUserRoleGroups();
        }
        #endregion

        #region IUserService.GetRoleDocumentTypesView
        /// <summary>
        /// Returns the List for the given role id, received in full before the proxy is disposed.
        /// </summary>
        public static List<RoleDocumentTypeView> GetRoleDocumentTypesView(int idUserRole)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                return i.GetRoleDocumentTypesView(idUserRole);
        }
        #endregion

        #region IUserService.DeleteUserRole
        /// <summary>
        /// Deletes the role by id in one call; the client sends nothing else with it.
        /// </summary>
        public static void DeleteUserRole(int idUserRole)
        {
            using (UserInstanceClient i = new UserInstanceClient())
                i.DeleteUserRole(idUserRole);
        }
        #endregion
        
        #region IUserService.InsertOrUpdateUserRole
        /// <summary>
        /// The role and its document types travel in one call, so they are sent as a single unit.
        /// </summary>
        public static void InsertOrUpdateUserRole(UserRoleView userRole, List<RoleDocumentTypeView> roleDocTypes)
        {
            using (UserInstanceClient i = new UserInstanceClient())
               i.InsertOrUpdateUserRole(userRole, roleDocTypes);
        }
        #endregion
    }
}
