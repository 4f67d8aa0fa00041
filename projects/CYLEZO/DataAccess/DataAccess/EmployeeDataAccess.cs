/*
 * Reads employee views from the database through named NHibernate queries. Each method opens its
 * own session and disposes it before returning, so the query runs fully inside the using block.
 * Lookups go by organization, employee id, user role and certificate key identifier.
 * GetEmployeeWithSameSubjectDn builds on GetEmployeeViewList: it walks the organizations one by
 * one and compares the stored certificates. Every failure is rethrown as a new Exception with a
 * Ukrainian message and the original as the inner exception, so callers always see that one type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppliedProtection;
using NHibernate.Linq;
using Org.BouncyCastle.X509;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using UserIUtils.Types;

namespace CYLEZO.DataAccess.DataAccess
{
    public static class EmployeeDataAccess
    {
        public static List<EmployeeView> GetEmployeeViewList(int idOrganization)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetEmployeeViewList")
                                       .SetInt32("IdOrganization", idOrganization);

                    return query.List<EmployeeView>().ToList();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про співробітників", e);
            }
        }

        public static EmployeeView GetEmployeeView(int idEmployee)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetEmployeeView")
                                       .SetInt32("IdEmployee", idEmployee);

                    // SingleOrDefault yields null when no row matches and throws when the query
                    // returns more than one row; the catch below then wraps that exception.
                    return query.List<EmployeeView>().SingleOrDefault();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання інформації про співробітника з БД", e);
            }
        }

        public static List<EmployeeView> GetEmployeesByUserRoleId(int idUserRole)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetEmployeesByUserRoleId")
                                       .SetInt32("IdUserRole", idUserRole);

                    return query.List<EmployeeView>().ToList();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання інформації з БД про співробітників по ідентифікатору ролі", e);
            }
        }

        public static EmployeeView GetEmployeeBySubjectKeyIdentifier(string subjectKeyIdentifier)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetEmployeeBySubjectKeyId")
                                       .SetString("IdKeyUsage", subjectKeyIdentifier);

                    // Application admins are filtered out in memory after the query runs. So if
                    // one admin and one other employee share a key, the other employee is
                    // returned; two non-admin matches make SingleOrDefault throw.
                    var user = query.List<EmployeeView>().SingleOrDefault(empl => empl.Group != UserGroup.ApplicationAdmin);
                    return user;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання інформації з БД про співробітника по ідентифікатору ключа сертифіката", e);
            }
        }

        public static EmployeeView GetEmployeeWithSameSubjectDn(X509Certificate certificate)
        {
            try
            {
                EmployeeView usr = null;
                // Each organization costs a separate GetEmployeeViewList call and session, so the
                // search opens one session per organization until a match is found.
                var organizations = OrganizationDataAccess.GetOrganizationList(true).ToList();
                foreach (var org in organizations)
                {
                    var employees = GetEmployeeViewList(org.Id);
                    // Each stored certificate body is parsed again on every call, and its subject
                    // DN is compared with Equivalent rather than string equality. Two employees in
                    // one organization with equivalent DNs make SingleOrDefault throw.
                    usr = employees.SingleOrDefault(e => X509CertificateUtils.CreateCertificateByArray(FileUtil.GetFileBodyFromContent(e.Certificate.ToArray())).SubjectDN.Equivalent(certificate.SubjectDN));
                    if (usr != null)
                    {
                        // The first organization with a match wins, and later organizations are
                        // not searched.
                        break;
                    }
                }

                return usr;
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про сертифікати користувачів", e);
            }
        }
    }
}
