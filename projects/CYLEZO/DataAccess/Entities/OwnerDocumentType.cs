/*
 * Owner document type entity holding signing, exchange-directory and upload settings plus its set
 * of signers. UpdateOwnerDocumentType copies the settings from a view and leaves Id and
 * OwnerSigners alone. Equals and GetHashCode behave differently depending on whether Id is
 * positive. Two unsaved instances therefore never collapse into one set entry.
 */
using System.Collections.Generic;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Тип документа власника з порядком підписання (підписувачі зберігаються і видаляються разом з ним).
    /// Збережені типи рівні за ідентифікатором, тож посилання на той самий тип у наборі ролі одне.
    /// </summary>
    public class OwnerDocumentType
    {
        public OwnerDocumentType()
        {
            OwnerSigners = new HashSet<OwnerSigner>();
        }

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string UserDocumentTypeOid { get; set; }
        public virtual bool IsParallel { get; set; }
        public virtual bool StrictSignCheck { get; set; }
        public virtual bool AutoSending { get; set; }
        public virtual bool AutoProcessing { get; set; }
        public virtual bool UseOuterProcessor { get; set; }
        public virtual string InDirectoryPath { get; set; }
        public virtual string OutDirectoryPath { get; set; }
        public virtual string StartFileName { get; set; }
        public virtual string FinishFileName { get; set; }
        public virtual string ResultFileName { get; set; }
        public virtual bool DocumentUploading { get; set; }
        public virtual string DocUploadingPath { get; set; }
        public virtual ISet<OwnerSigner> OwnerSigners { get; set; }

        public virtual void UpdateOwnerDocumentType(OwnerDocumentTypeView view)
        {
            Name = view.Name;
            UserDocumentTypeOid = view.UserDocumentTypeOid;
            IsParallel = view.IsParallel;
            StrictSignCheck = view.StrictSignCheck;
            AutoSending = view.AutoSending;
            AutoProcessing = view.AutoProcessing;
            UseOuterProcessor = view.UseOuterProcessor;
            InDirectoryPath = view.InDirectoryPath;
            OutDirectoryPath = view.OutDirectoryPath;
            StartFileName = view.StartFileName;
            FinishFileName = view.FinishFileName;
            ResultFileName = view.ResultFileName;
            DocumentUploading = view.DocumentUploading;
            DocUploadingPath = view.DocUploadingPath;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OwnerDocumentType;
            // An instance with Id 0 or less, or a comparison with null or another type, falls back
            // to reference identity. For example, two new types with Id 0 are different, while two
            // loaded copies with Id 7 are equal.
            if (other == null || Id <= 0)
                return ReferenceEquals(this, obj);
            return other.Id == Id;
        }

        public override int GetHashCode()
        {
            // The hash follows the same split as Equals. If Id changes from 0 to a positive value
            // while the object is in a hash set, its hash changes and the set may no longer find
            // it.
            return Id > 0 ? Id : base.GetHashCode();
        }
    }
}
