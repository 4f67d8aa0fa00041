namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Роль у порядку підписання типу документа.
    /// </summary>
    public class OwnerSignerView : IPrimaryKey
    {
        public int Id { get; set; }
        public int IdOwnerTypeDocument { get; set; }
        public int IdUserRole { get; set; }
        public string UserRoleName { get; set; }
        public int RoleNumber { get; set; }
        public bool IsHavedStamp { get; set; }

        /// <summary>
        /// Інша назва IsHavedStamp (роль накладає печатку).
        /// </summary>
        public bool IsStamp
        {
            get { return IsHavedStamp; }
            set { IsHavedStamp = value; }
        }
    }
}
