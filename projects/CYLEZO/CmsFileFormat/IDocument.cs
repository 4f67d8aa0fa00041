namespace CmsFileFormat
{
    /// <summary>
    /// Документ транспортного повідомлення
    /// </summary>
    public interface IDocument
    {
        /// <summary>
        /// Ідентифікатор документа
        /// </summary>
        DocumentId DocumentId { get; }
    }
}
