/*
 * Upload service that stores a document card's file and serves it back. Small uploads go into the
 * database body. Uploads larger than ServerOptions.MaxFileSizeForDbSaving are written to
 * DirectoryBigDocuments, and only their path is kept. A hash is stored in both cases and the
 * change is logged. If storing fails and the card ends up with no file, the card is deleted.
 * Reading returns the database body if there is one, otherwise the file on disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.DataAccess.Views;
using UserIUtils.Types;

namespace CYLEZO.BussinesService
{
    [ClientService.ErrorHandlerAttribute]
    public class FileUploadBusinessService : BussinesService, IFileUploadService
    {

         /// <summary>
         /// Static, and set again from HighUsageServerVariable.AdressServices each time an instance
         /// is built.
         /// </summary>
         static Dictionary<string, string>  businessComponents;

        public FileUploadBusinessService()
        {
            businessComponents= HighUsageServerVariable.AdressServices;
        }

        void IFileUploadService.InsertOrUpdateFile(FileMessage message)
        {
            // A missing or empty upload is ignored: nothing is stored or logged.
            if (message.DataStream == null || message.Length == 0)
                return;
            try
            {
                var cardfile = DocumentCardDataAccess.GetDocumentFileView(message.IdDocumentCard);
                // A card with no file gets a new view; its Id then decides between the "added" and
                // "updated" message below.
                if (cardfile == null)
                    cardfile = new DocumentFileView();

                cardfile.NameFile = message.FileName;
                cardfile.Length = message.Length;

                var serverSettings = ServerOptions.LoadConfig();

                // The test is strictly greater, so a file whose length equals the limit still goes
                // into the database.
                if (message.Length > serverSettings.MaxFileSizeForDbSaving)
                {
                    // The name is built from the document number and the original extension; for
                    // example, number "A-17" with "scan.pdf" gives "A-17.pdf". FileMode.Create
                    // overwrites an existing file.
                    var filePath = Path.Combine(serverSettings.DirectoryBigDocuments, message.DocumentNumber + Path.GetExtension(message.FileName));
                    // A document number that would resolve outside the folder throws
                    // ArgumentException, which the catch below wraps.
                    EnsureInsideDirectory(serverSettings.DirectoryBigDocuments, filePath);
                    cardfile.FilePath = filePath;
                    // A body kept in the database from an earlier, smaller file would be served instead.
                    cardfile.FileBody = null;
                    using (var stream = new FileStream(cardfile.FilePath, FileMode.Create))
                    {
                        message.DataStream.CopyTo(stream);
                        // The hash is taken while the written file is still open.
                        cardfile.Hash = DocumentFile.GetHash(stream);
                    }
                }
                else
                    using (var writeStream = new MemoryStream(message.Length))
                    {
                        // The stream's capacity is preset to the upload length, and the bytes
                        // become the database body.
                        message.DataStream.CopyTo(writeStream);
                        cardfile.FileBody = writeStream.ToArray();
                        cardfile.Hash = DocumentFile.GetHash(writeStream);
                    }
                var text = string.Format(cardfile.Id > 0 ? "Оновлено файл для документа № '{0}'" : "Додано файл для документа № '{0}'", message.DocumentNumber);

                var entity = new DocumentFile(cardfile);
                // An entity with no card is linked to a stub DocumentCard that carries only the
                // id.
                if ((DocumentCard)entity.DocumentCard == null) entity.DocumentCard = new DocumentCard{Id = message.IdDocumentCard};
                DocumentCardDataAccess.InsertOrUpdateDocumentFile(entity);
                
                WriteLogMessage(text);
            }
            catch (Exception ex)
            {
                // A card left with no stored file is deleted, so a failed first upload does not
                // leave a card without a file.
                if (!DocumentCardDataAccess.ExistDocumentsFile(message.IdDocumentCard))
                    DocumentCardDataAccess.DeleteDocumentCard(message.IdDocumentCard);
                throw new Exception("Виникла помилка під час оновлення інформаціїї про файл документа в БД", ex);
            }
        }

        /// <summary>
        /// Same containment rule as in DocumentProcessor, but it throws ArgumentException.
        /// </summary>
        private static void EnsureInsideDirectory(string directory, string filePath)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, filePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Недопустиме ім'я файлу документа");
        }

        System.IO.Stream IFileUploadService.GetDocumentFileContent(int idDocumentCard)
        {
            Stream sd;
            DocumentFileView oDocument = DocumentCardDataAccess.GetDocumentFileView(idDocumentCard);
            
            // The database body is used first, which is why large uploads clear FileBody.
            if (oDocument.FileBody != null)
                sd = new MemoryStream(oDocument.FileBody);
            else
                sd = new FileStream(oDocument.FilePath, FileMode.Open, FileAccess.Read);

            return sd;
        }
        /// <summary>
        /// Доступ к адресам компонентов размещенных на сервере
        /// </summary>
        /// <returns>Набор пар - тип компонента/адрес</returns>
        Dictionary<string, string> IFileUploadService.GetComponents()
        {
            // Returns the shared static dictionary itself.
            return businessComponents;
        }
    }
}
