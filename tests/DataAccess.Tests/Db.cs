/*
 * Builds test rows through the production DataAccess classes, so each test works on the shared
 * database with data it created itself. Unique adds a random suffix to every name, UID and key
 * identifier, so rows from repeated runs and from other tests do not share them. The New* methods
 * insert roles, organizations with their employees, and document types with their signing order,
 * and return the new ids. The *View and Signer methods only build unsaved views that a later
 * insert takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using UserIUtils.Types;
using Xunit;

// The tests share one database and the journal counts all its rows, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccess.Tests
{
    /// <summary>Data the tests create through the DataAccess classes, with unique names.</summary>
    internal static class Db
    {
        /// <summary>
        /// Appends a dash and the first 10 of the 32 hex digits of a new GUID (the "N" format has
        /// no dashes), so "Chief" becomes "Chief-" plus 10 lowercase hex digits; DocumentTypeTests
        /// relies on that prefix.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>A self-signed certificate (DER) with a subject key identifier.</summary>
        public static byte[] NewCertificate(string commonName)
        {
            // No named curve is given, so the generator picks one from the strength of 256 bits
            // alone.
            var generator = new ECKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 256));
            AsymmetricCipherKeyPair key = generator.GenerateKeyPair();
            var certificate = new X509V3CertificateGenerator();
            // Subject and issuer are the same name and the key signs its own certificate, which
            // makes it self-signed; the serial is always 1.
            certificate.SetSerialNumber(BigInteger.One);
            certificate.SetSubjectDN(new X509Name("CN=" + commonName));
            certificate.SetIssuerDN(new X509Name("CN=" + commonName));
            // Starts one day before now, so the certificate is already valid when it is checked
            // right away, and ends 30 days ahead.
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(30));
            certificate.SetPublicKey(key.Public);
            certificate.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(key.Public));
            // Signed with SHA-256/ECDSA by the pair's own private key and returned DER-encoded.
            return certificate.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private)).GetEncoded();
        }

        /// <summary>The stored form of a certificate: file name + body.</summary>
        public static byte[] Packed(byte[] body)
        {
            // Every stored certificate gets the same file name "key.cer", whatever bytes the body
            // holds.
            return FileUtil.FileNamePlusFileBodyToBinary("key.cer", body);
        }

        /// <summary>
        /// Inserts a role with a unique name in the given group and links it to each listed
        /// document type id; the out mode is discarded and the new role id is returned.
        /// </summary>
        public static int NewRole(string name, UserGroup group = UserGroup.Signer, params int[] documentTypes)
        {
            ModeModification mode;
            return UserRoleDataAccess.InsertOrUpdateUserRole(new UserRoleView { Name = Unique(name), Group = group },
                documentTypes.Select(t => new RoleDocumentTypeView { IdTypeDocument = t }).ToList(), out mode);
        }

        /// <summary>
        /// Name, UID and key identifier are unique and the other fields are fixed; the certificate
        /// is the bytes 1, 2, 3 packed under "key.cer".
        /// </summary>
        public static OrganizationView NewOrganizationView(string name, bool isOwner = false)
        {
            return new OrganizationView
            {
                Name = Unique(name), UID = Unique("UID"), IdKeyUsege = Unique("KEY"), IsOwner = isOwner,
                Certificate = Packed(new byte[] { 1, 2, 3 }), Country = "UA", Region = "Київська", Town = "Київ",
                TransportChannel = "Mail", DateAndTimeCreation = DateTime.Now
            };
        }

        /// <summary>
        /// keyId lets a caller choose the key identifier, otherwise a unique one is made; Id stays
        /// at its default until the employee is saved through NewOrganization.
        /// </summary>
        public static EmployeeView NewEmployeeView(string name, int idUserRole, string keyId = null)
        {
            return new EmployeeView
            {
                Name = Unique(name), IdUserRole = idUserRole, IdKeyUsege = keyId ?? Unique("KEY"), Post = "post",
                Certificate = Packed(new byte[] { 4, 5, 6 })
            };
        }

        /// <summary>
        /// Saves the organization with exactly these employees and returns only the organization
        /// id, so callers read the employees back, as DocumentCardTests does.
        /// </summary>
        public static int NewOrganization(OrganizationView organization, params EmployeeView[] employees)
        {
            ModeModification mode;
            return OrganizationDataAccess.InsertOrUpdateOrganization(organization, employees.ToList(), out mode);
        }

        /// <summary>
        /// RoleNumber is the role's place in the signing order; with stamp set, that role also owes
        /// a stamp after its signature.
        /// </summary>
        public static OwnerSignerView Signer(int idUserRole, int roleNumber, bool stamp = false)
        {
            return new OwnerSignerView { IdUserRole = idUserRole, RoleNumber = roleNumber, IsHavedStamp = stamp };
        }

        public static int NewDocumentType(string name, params OwnerSignerView[] signers)
        {
            ModeModification mode;
            // The OID suffix is the GUID hash cast to uint, so it has no minus sign: a hash of -1
            // gives 1.2.804.4294967295.
            return OwnerDocumentTypeDataAccess.InsertOrUpdateOwnerDocumentType(
                new OwnerDocumentTypeView { Name = Unique(name), UserDocumentTypeOid = "1.2.804." + (uint)Guid.NewGuid().GetHashCode() },
                signers.ToList(), out mode);
        }

        /// <summary>
        /// Keeps the views' order, so tests can compare the result with an ordered array.
        /// </summary>
        public static List<int> Ids<T>(IEnumerable<T> views) where T : IPrimaryKey
        {
            return views.Select(v => v.Id).ToList();
        }
    }
}
