/*
 * Data object for an employee that also carries the organization id and the role's name and group.
 * The Employee entity copies its own fields from it and ignores IdOrganization, RoleName and
 * Group.
 */
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Співробітник організації; RoleName і Group беруться з його ролі.
    /// </summary>
    public class EmployeeView : IPrimaryKey
    {
        public int Id { get; set; }
        public int IdOrganization { get; set; }
        public int IdUserRole { get; set; }
        public string Name { get; set; }
        public string Post { get; set; }
        public string Departament { get; set; }
        public string Comment { get; set; }
        public byte[] Certificate { get; set; }
        public string IdKeyUsege { get; set; }
        public bool IsBlocked { get; set; }
        public string RoleName { get; set; }
        public UserGroup Group { get; set; }
    }
}
