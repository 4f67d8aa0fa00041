/*
 * Organization entity whose editable fields are refreshed from an OrganizationView by
 * UpdateOrganization. Unlike most entities here, it has no view constructor. A new organization is
 * therefore made with the default constructor and then updated.
 */
using System;
using System.Collections.Generic;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Організація; її співробітники зберігаються і видаляються разом з нею.
    /// </summary>
    public class Organization
    {
        public Organization()
        {
            // The empty set lets employees be added to a new organization straight away.
            Employees = new HashSet<Employee>();
        }

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string UID { get; set; }
        public virtual bool IsOwner { get; set; }
        public virtual byte[] Certificate { get; set; }
        public virtual byte[] CertForEncryption { get; set; }
        public virtual string IdKeyUsege { get; set; }
        public virtual string Country { get; set; }
        public virtual string Region { get; set; }
        public virtual string Town { get; set; }
        public virtual string Email { get; set; }
        public virtual string TransportChannel { get; set; }
        public virtual string Comment { get; set; }
        public virtual DateTime DateAndTimeCreation { get; set; }
        public virtual ISet<Employee> Employees { get; set; }

        /// <summary>
        /// Copies every editable field, including DateAndTimeCreation, and shares the certificate
        /// arrays with the view. Id and Employees are never touched, and the view's Id is ignored,
        /// so the caller chooses which entity is updated.
        /// </summary>
        public virtual void UpdateOrganization(OrganizationView view)
        {
            Name = view.Name;
            UID = view.UID;
            IsOwner = view.IsOwner;
            Certificate = view.Certificate;
            CertForEncryption = view.CertForEncryption;
            IdKeyUsege = view.IdKeyUsege;
            Country = view.Country;
            Region = view.Region;
            Town = view.Town;
            Email = view.Email;
            TransportChannel = view.TransportChannel;
            Comment = view.Comment;
            DateAndTimeCreation = view.DateAndTimeCreation;
        }
    }
}
