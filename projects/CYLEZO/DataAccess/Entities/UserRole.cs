/*
 * User role entity with a name, a user group and a set of allowed owner document types. The view
 * constructor copies only Id, Name and Group, so allowed types are added separately. Duplicate
 * detection in the set relies on OwnerDocumentType equality.
 */
using System.Collections.Generic;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Роль користувача з дозволеними їй типами документів (зберігаються лише зв'язки з ними).
    /// </summary>
    public class UserRole
    {
        public UserRole()
        {
            OwnerDocumentTypes = new HashSet<OwnerDocumentType>();
        }

        public UserRole(UserRoleView view) : this()
        {
            // A view Id of zero or less is not copied, so Id stays 0.
            if (view.Id > 0)
                Id = view.Id;
            Name = view.Name;
            Group = view.Group;
        }

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual UserGroup Group { get; set; }
        public virtual ISet<OwnerDocumentType> OwnerDocumentTypes { get; set; }
    }
}
