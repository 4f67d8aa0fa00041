/*
 * Reads and writes organization records through NHibernate. Most methods open their own session
 * and rethrow any failure as an Exception with a Ukrainian message, keeping the original as the
 * inner exception. Lookups return OrganizationView rows from named queries. Stored certificate
 * blobs go through FileUtil.GetFileBodyFromContent before being parsed as X.509 certificates. The
 * search overload of GetOrganizationView and the certificate-to-UID lookup load the whole
 * organization list and filter it in memory. InsertOrUpdateOrganization merges a view and its
 * employee list into the entity graph within one session, saves it, and registers the
 * certificate's CRL only when the organization is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Transform;
using Org.BouncyCastle.X509;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using System.Security.Cryptography;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CmsFileFormat;
using System.Collections;
using UserIUtils.Types;
using AppliedProtection;

namespace CYLEZO.DataAccess.DataAccess
{
	/// <summary>
	/// Операции с сущностью Организация
	/// </summary>
	public static class OrganizationDataAccess
	{
		/// <summary>
		/// Возвращает список сертификатов всех Организаций
		/// </summary>
		public static List<X509Certificate> GetOrganizationCerts()
		{
			try
			{
				using(ISession session = NHibernateHelper.OpenSession())
				{
					// HQL projection of only the Certificate property, so each row comes back as a
					// raw byte array, one per organization.
					var query = session.CreateQuery("select Certificate from Organization o");
					var certList = query.List<byte[]>().ToList();
					// Each blob is unwrapped by FileUtil.GetFileBodyFromContent before parsing,
					// and the result keeps the order of the query rows.
					var certificateList = certList.Select(cert => X509CertificateUtils.CreateCertificateByArray(FileUtil.GetFileBodyFromContent(cert))).ToList();
					return certificateList;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про сертифікати організацій", ex);
			}
		}

		public static List<OrganizationView> GetOrganizationsWithEmployees()
		{
			try
			{
				using (ISession session = NHibernateHelper.OpenSession())
				{
					var query = session.GetNamedQuery("GetOrganizationsWithEmployees");

					// The list is materialized with ToList while the session is still open, so
					// callers never touch a closed session.
					var organizationViewList = query.List<OrganizationView>().ToList();

					return organizationViewList;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організації", ex);
			}
		}

		/// <summary>
		/// Возвращает список представлений Организаций
		/// </summary>
		/// <param name="onlyOwners"> в качестве результата возвращать только организации-владельцы</param>
		public static List<OrganizationView> GetOrganizationList(bool onlyOwners = false)
		{
			try
			{
				using(ISession session = NHibernateHelper.OpenSession())
				{
					var query = session.GetNamedQuery("GetOrganizationList");

					var organizationViewList = query.List<OrganizationView>().ToList();
					
					// Owner filtering happens in memory after all rows are loaded, so the named
					// query itself always returns every organization.
					if(onlyOwners)
						organizationViewList.RemoveAll(org => !org.IsOwner);

					return organizationViewList;
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організації", ex);
			}
		}

		/// <summary>
		/// Возвращает представление Организации
		/// </summary>
		public static OrganizationView GetOrganizationView(int idOrganization)
		{
			try
			{
				using(ISession session = NHibernateHelper.OpenSession())
				{
					var query = session.GetNamedQuery("GetOrganizationView");

					// SingleOrDefault yields null when no row matches and throws if more than one
					// does; that error is rewrapped by the catch below.
					var organizationView = query.SetInt32("IdOrganization", idOrganization).List<OrganizationView>().SingleOrDefault();
					
					return organizationView;
				}
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("Виникла помилка під час отримання з БД інформації про організацію з ідентифікатором {0}", idOrganization), ex);
			}
		}
		
		/// <summary>
		/// Возвращает сущность Организации
		/// </summary>
		public static Organization GetOrganization(int idOrganization, ISession session = null)
		{
			try
			{
				// The optional session is passed through unchanged, so a caller can load the
				// entity inside its own unit of work.
				return ObjectDataAccess.GetItemById<Organization>(idOrganization, session);
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("Виникла помилка під час отримання з БД інформації про організацію з ідентифікатором {0}", idOrganization), ex);
			}
		}

		/// <summary>
		/// Возвращает представление Организации
		/// </summary>
		public static OrganizationView GetOrganizationView(string uid, string name, string countryName, string provinceName, string localityName, bool existIsCritical)
		{
			try
			{
				// Every non-empty argument adds a filter, and empty ones are ignored. If all five
				// are empty, the first organization of the whole list is returned.
				IEnumerable<OrganizationView> orgList = GetOrganizationList();

				if(!string.IsNullOrEmpty(uid))
					orgList = orgList.Where(o => o.UID == uid);
				if(!string.IsNullOrEmpty(name))
					orgList = orgList.Where(o => o.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
				if(!string.IsNullOrEmpty(countryName))
					orgList = orgList.Where(o => o.Country.Equals(countryName, StringComparison.CurrentCultureIgnoreCase));
				if (!string.IsNullOrEmpty(provinceName))
					orgList = orgList.Where(o => o.Region.Equals(provinceName, StringComparison.CurrentCultureIgnoreCase));
				if (!string.IsNullOrEmpty(localityName))
					orgList = orgList.Where(o => o.Town.Equals(localityName, StringComparison.CurrentCultureIgnoreCase));

				// When several organizations match, the ordering of the GetOrganizationList query
				// decides which one is returned.
				var retOrg = orgList.FirstOrDefault();

				// This not-found error is raised inside the try block, so callers receive it as
				// the inner exception of the generic wrapper below.
				if (retOrg == null && existIsCritical)
					throw new Exception(string.Format("Організацію з вказаними критеріями не знайдено в БД.\n Критерії:\n Назва - '{0}'\n Держава - '{1}'\nОбласть - '{2}'\nМісто - '{3}'\nUID - '{4}'",
										name, countryName, provinceName, localityName, uid));
				
				return retOrg;
			}
			catch (Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організацію", ex);
			}
		}

		/// <summary>
		/// Возвращает сущность организации-владельца ключа сотрудника
		/// </summary>
		public static OrganizationView GetOwnerOrganization(byte[] employeeCert)
		{
			try
			{
				using (ISession session = NHibernateHelper.OpenSession())
				{
					// The subject key identifier taken from the employee certificate is bound to
					// keyIdentifier in its string form.
					var subjectKeyIdentifier = X509CertificateUtils.GetSubjectKeyIdentifier(employeeCert).ToString();

					var query = session.GetNamedQuery("GetOwnerOrganization");

					var org = query.SetString("keyIdentifier", subjectKeyIdentifier).List<OrganizationView>().SingleOrDefault();

					return org;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організацію-ініціатора", ex);
			}
		}

		/// <summary>
		/// Проверка наличия организации с существующим именем
		/// </summary>
		public static bool ExistOrganizationByName(string organizationName, int idCurrentOrganization)
		{
			// This check runs outside the try block, so the ArgumentNullException reaches the
			// caller unwrapped and no session is opened.
			if(string.IsNullOrEmpty(organizationName))
				throw new ArgumentNullException("organizationName", "Необхідно вказати назву організації");

			try
			{
				using (ISession session = NHibernateHelper.OpenSession())
				{
					// Case is ignored by uppercasing both sides. Excluding :CurrentOrgId lets an
					// organization keep its own name while it is edited: editing org 5 named
					// "Acme" counts only other organizations named "ACME".
					var query = session.CreateQuery("select count(o) from Organization o where upper(o.Name) = :Name and o.Id <> :CurrentOrgId");

					var existedOrg = query.SetString("Name", organizationName.ToUpper()).SetInt32("CurrentOrgId", idCurrentOrganization);

					// HQL count returns a long, hence UniqueResult<long>.
					return existedOrg.UniqueResult<long>() > 0;
				}
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("Виникла помилка під час визначення наявності в БД організації з назвою '{0}'", organizationName), e);
			}
		}

		public static OrganizationView GetOrganizationBySubjectKeyIdentifier(string subjectKeyId, int idCurrentOrganization = -1)
		{
			try
			{
				using(var session = NHibernateHelper.OpenSession())
				{
					var query = session.GetNamedQuery("GetOrganizationBySubjectKeyIdentifier").SetString("IdKeyUsage", subjectKeyId);

					var orgList = query.List<OrganizationView>().ToList();

					OrganizationView org;

					// A non-positive id means there is nothing to exclude. Otherwise the current
					// organization is skipped, so only a different organization holding the same
					// key is reported. More than one match throws.
					if (idCurrentOrganization <= 0)
						org = orgList.SingleOrDefault();
					else
						org = orgList.SingleOrDefault(o => o.Id != idCurrentOrganization);
					
					return org;
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організацію по ідентифікатору ключа", ex);
			}
		}

		public static OrganizationView GetOrganizationByUID(string organizationUID, int idCurrentOrganization = 0)
		{
			try
			{
				using (var session = NHibernateHelper.OpenSession())
				{
					var query = session.GetNamedQuery("GetOrganizationByUID").SetString("OrganizationUID", organizationUID);

					var orgList = query.List<OrganizationView>().ToList();

					OrganizationView org;

					// Same rule as the key-identifier lookup, with a default of 0 instead of -1;
					// both defaults take the non-positive branch.
					if (idCurrentOrganization <= 0)
						org = orgList.SingleOrDefault();
					else
						org = orgList.SingleOrDefault(o => o.Id != idCurrentOrganization);

					return org;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Виникла помилка під час отримання з БД інформації про організацію по її ідентифікатору", ex);
			}
		}

		private static string GetOrganizationUIDByCertificate(X509Certificate certificate)
		{
			var orgList = GetOrganizationList().ToList();

			// Every stored certificate is parsed and compared with the given one. A duplicate
			// match makes SingleOrDefault throw.
			var orgView = orgList.SingleOrDefault(o => X509CertificateUtils.CreateCertificateByArray(FileUtil.GetFileBodyFromContent(o.Certificate)).Equals(certificate));

			if (orgView == null)
				throw new Exception(string.Format("В БД не було знайдено сертифікат організації '{0}'", new Subject(certificate.SubjectDN).SubjectCommonName));

			return orgView.UID;
		}

		public static string GetSubjectUID(object subject)
		{
			var uid = string.Empty;

			// A string is taken as the UID itself, an X509Name is resolved by
			// Subject.GetSubjectUID, and a certificate is looked up in the database. Any other
			// type, or null, yields an empty string.
			if (subject is string)
				uid = subject as string;
			else if (subject is Org.BouncyCastle.Asn1.X509.X509Name)
				uid = Subject.GetSubjectUID(subject as Org.BouncyCastle.Asn1.X509.X509Name);
			else if (subject is X509Certificate)
				uid = GetOrganizationUIDByCertificate(subject as X509Certificate);

			return uid;
		}

		public static string DeleteOrganization(int idOrganization)
		{
			try
			{
				using(ISession session = NHibernateHelper.OpenSession())
				{
					// The entity is loaded and deleted in the same session. Its name is read
					// before deletion so it can be returned afterwards.
					var currentOrg = ObjectDataAccess.GetItemById<Organization>(idOrganization, session);

					var currentOrgName = currentOrg.Name;

					ObjectDataAccess.Delete(currentOrg, session);
					
					return currentOrgName;
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Виникла помилка під час видаленя організації з БД", ex);
			}
		}

		public static int InsertOrUpdateOrganization(OrganizationView organization, List<EmployeeView> employeeList, out ModeModification modificationMode)
		{
			try
			{
				using (var session = NHibernateHelper.OpenSession())
				{
					var currentOrg = GetOrganization(organization.Id, session);

					// A missing or zero id yields no entity, so a fresh Organization is filled
					// from the view instead.
					if (currentOrg == null)
						currentOrg = new Organization();
					currentOrg.UpdateOrganization(organization);
					
					var counter = -1;
					// Unsaved employees get distinct temporary negative ids: three new employees
					// with Id 0 become -1, -2 and -3. This keeps them from matching each other or
					// a persisted employee in the lookup below. It changes the caller's
					// EmployeeView objects.
					employeeList.Where(empl => empl.Id <= 0).ToList().ForEach(empl => empl.Id = counter--);
					// Persisted employees (Id > 0) that are absent from the incoming list are
					// removed from the organization's collection.
					currentOrg.Employees.RemoveAll(currentOrg.Employees.Where(empl => empl.Id > 0 && employeeList.All(e => e.Id != empl.Id)).ToList());

					foreach (var employeeView in employeeList)
					{
						var employee = currentOrg.Employees.SingleOrDefault(empl => empl.Id == employeeView.Id);

						// Temporary negative ids never match a persisted employee, so every new
						// view becomes a new Employee linked back to this organization.
						if (employee == default(Employee))
							currentOrg.Employees.Add(new Employee(employeeView) { Organization = currentOrg });
						else
						{
							employee.UpdateEmployee(employeeView);
							employee.Organization = currentOrg;
						}
					}

					// The mode is decided before saving, because after InsertOrUpdate a new
					// organization has a positive id as well.
					modificationMode = currentOrg.Id > 0 ? ModeModification.Update : ModeModification.Insert;
					
					var id = ObjectDataAccess.InsertOrUpdate(currentOrg, session);

					// The certificate body goes to CrlManager.AddCrlToList only after a successful
					// first save, never on updates.
					if (modificationMode == ModeModification.Insert)
						CrlManager.AddCrlToList(FileUtil.GetFileBodyFromContent(currentOrg.Certificate));

					return id;
				}
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("Виникла помилка під час оновлення інформації про організацію '{0}' або її співробітників в БД", organization.Name), ex);
			}
		}
	}
}
