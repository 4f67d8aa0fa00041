/*
 * Data object for an organization with the same editable fields as the Organization entity.
 * UpdateOrganization copies all of them except Id. The certificate arrays are passed by reference,
 * so the view and the entity then share them.
 */
using System;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Організація. Certificate і CertForEncryption зберігаються як ім'я файлу + вміст (FileUtil).
    /// </summary>
    public class OrganizationView : IPrimaryKey
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string UID { get; set; }
        public bool IsOwner { get; set; }
        public byte[] Certificate { get; set; }
        public byte[] CertForEncryption { get; set; }
        public string IdKeyUsege { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string Town { get; set; }
        public string Email { get; set; }
        public string TransportChannel { get; set; }
        public string Comment { get; set; }
        public DateTime DateAndTimeCreation { get; set; }
    }
}
