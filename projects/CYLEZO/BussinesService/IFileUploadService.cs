namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;

    /// <summary>
    /// Интерфейс сервиса загрузки файлов.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IFileUploadService
    {
        /// <summary>
        /// Добавляет или обновляет присоединенный файл к карточке описи документа.
        /// </summary>
        /// <param name="message">Описание.</param>
        [OperationContract]
        void InsertOrUpdateFile(FileMessage message);

        /// <summary>
        /// Получить содержимое файла присоединенного к карточке описи документа.
        /// </summary>
        /// <param name="idDocumentCard">Id документа.</param>
        /// <returns>Содержимое файла.</returns>
        [OperationContract]
        Stream GetDocumentFileContent(int idDocumentCard);

        /// <summary>
        /// Получить Идентификаторы и пути к плагинам.
        /// </summary>
        /// <returns>Идентификаторы и пути к плагинам.</returns>
        [OperationContract]
        Dictionary<string, string> GetComponents();
    }
}
