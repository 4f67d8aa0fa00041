/*
 * Data object for a role's id, name and group, which are the fields UserRole copies.
 */
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    public class UserRoleView : IPrimaryKey
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public UserGroup Group { get; set; }
    }
}
