/*
 * Employee entity that is created from or refreshed by an EmployeeView. Both paths go through
 * UpdateEmployee, so construction and later edits copy the same fields. The Organization link, and
 * the view's IdOrganization, RoleName and Group, are never copied here.
 */
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    public class Employee
    {
        public Employee()
        {
        }

        /// <summary>
        /// Тимчасові від'ємні ідентифікатори нових співробітників не копіюються: такий запис додається.
        /// </summary>
        public Employee(EmployeeView view)
        {
            if (view.Id > 0)
                Id = view.Id;
            UpdateEmployee(view);
        }

        public virtual int Id { get; set; }
        public virtual Organization Organization { get; set; }
        public virtual int IdUserRole { get; set; }
        public virtual string Name { get; set; }
        public virtual string Post { get; set; }
        public virtual string Departament { get; set; }
        public virtual string Comment { get; set; }
        public virtual byte[] Certificate { get; set; }
        public virtual string IdKeyUsege { get; set; }
        public virtual bool IsBlocked { get; set; }

        /// <summary>
        /// Copies role, name, post, department, comment, certificate, key usage and the blocked
        /// flag. The certificate array is shared with the view, not copied. Id is not touched, so
        /// an update never changes an existing record's key.
        /// </summary>
        public virtual void UpdateEmployee(EmployeeView view)
        {
            IdUserRole = view.IdUserRole;
            Name = view.Name;
            Post = view.Post;
            Departament = view.Departament;
            Comment = view.Comment;
            Certificate = view.Certificate;
            IdKeyUsege = view.IdKeyUsege;
            IsBlocked = view.IsBlocked;
        }
    }
}
