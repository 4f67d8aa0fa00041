/*
 * Reads the certificate owner's details from an X.509 distinguished name with BouncyCastle. The
 * constructor fills eight read-only strings in one pass. The static GetSubjectUID reads one more
 * attribute without building an object. Both go through GetValue, which asks the name for all
 * values of a single attribute type. The object keeps no reference to the name, so it does not see
 * later changes to it.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace CmsFileFormat
{
    /// <summary>
    /// Реквізити власника сертифіката з його імені X.509; відсутній атрибут дає порожній рядок
    /// </summary>
    public class Subject
    {
        /// <summary>
        /// name must not be null, because the first GetValue call dereferences it.
        /// </summary>
        public Subject(X509Name name)
        {
            SubjectCommonName = GetValue(name, X509Name.CN);
            SubjectOrganizationName = GetValue(name, X509Name.O);
            SubjectOrganizationUnitName = GetValue(name, X509Name.OU);
            SubjectTitle = GetValue(name, X509Name.T);
            SubjectCountryName = GetValue(name, X509Name.C);
            SubjectStateOrProvinceName = GetValue(name, X509Name.ST);
            SubjectLocalityName = GetValue(name, X509Name.L);
            SubjectEMail = GetValue(name, X509Name.EmailAddress);
        }

        public String SubjectCommonName { get; private set; }
        public String SubjectOrganizationName { get; private set; }
        public String SubjectOrganizationUnitName { get; private set; }
        public String SubjectTitle { get; private set; }
        public String SubjectCountryName { get; private set; }
        public String SubjectStateOrProvinceName { get; private set; }
        public String SubjectLocalityName { get; private set; }
        public String SubjectEMail { get; private set; }

        /// <summary>
        /// Ідентифікатор організації (OrganizationView.UID): атрибут UID імені
        /// </summary>
        public static String GetSubjectUID(X509Name name)
        {
            return GetValue(name, X509Name.UID);
        }

        // The first value counts when an attribute repeats.
        private static String GetValue(X509Name name, DerObjectIdentifier oid)
        {
            // GetValueList returns the values in the order the name holds them. For example, a
            // name with OU=A and then OU=B gives "A" for SubjectOrganizationUnitName.
            var values = name.GetValueList(oid);
            return values.Count > 0 ? values[0] : String.Empty;
        }
    }
}
