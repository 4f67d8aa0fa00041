namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Тип документа, дозволений ролі. SystemDocTypeName заповнює клієнт (назва з DocumentTypes.xml).
    /// </summary>
    public class RoleDocumentTypeView : IPrimaryKey
    {
        public int Id { get; set; }
        public int IdRole { get; set; }
        public int IdTypeDocument { get; set; }
        public string DocTypeName { get; set; }
        public string DocTypeOid { get; set; }
        public string SystemDocTypeName { get; set; }
    }
}
