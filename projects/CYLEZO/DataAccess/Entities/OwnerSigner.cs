/*
 * Signer slot of an owner document type, holding a role id, a role number and a stamp flag. These
 * are copied from a view through UpdateOwnerSigner, which both construction and later edits use.
 * The link to the parent type is not set here.
 */
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    public class OwnerSigner
    {
        public OwnerSigner()
        {
        }

        /// <summary>
        /// Тимчасові від'ємні ідентифікатори нових підписувачів не копіюються: такий запис додається.
        /// </summary>
        public OwnerSigner(OwnerSignerView view)
        {
            if (view.Id > 0)
                Id = view.Id;
            UpdateOwnerSigner(view);
        }

        public virtual int Id { get; set; }
        public virtual OwnerDocumentType OwnerDocumentType { get; set; }
        public virtual int IdUserRole { get; set; }
        public virtual int RoleNumber { get; set; }
        public virtual bool IsHavedStamp { get; set; }

        /// <summary>
        /// Id and OwnerDocumentType are left unchanged.
        /// </summary>
        public virtual void UpdateOwnerSigner(OwnerSignerView view)
        {
            IdUserRole = view.IdUserRole;
            RoleNumber = view.RoleNumber;
            IsHavedStamp = view.IsHavedStamp;
        }
    }
}
