/*
 * Moves transport packages between an FTP server and this server in both directions. Inbound
 * documents are uploaded into a directory derived from their document number and then renamed to
 * drop ".transp". The polling pass collects finished files from organization subdirectories,
 * downloads each one to the big-documents directory and deletes it remotely. It then unpacks the
 * transport message and hands its bytes to the sorter service, moving packages the sorter rejects
 * to the damaged-input directory. Both methods build their own FTP client from the shared static
 * options.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using CYLEZO.FtpAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.ClientService;
using CYLEZO.TransportAccess.Ftp;
using CYLEZO.BussinesService;

namespace ServiceTransportFtp
{
    /// <summary>
    /// Українською: транспортний сервіс. Доставляє вхідні документи до серверу і класифікує їх. <br/>
    /// Російською: транспортный сервис. Доставляет входящие документы до серверу и классифицирует их. <br/>
    /// Англійською: transport service. Transports incoming documents to server and to classify it.
    /// </summary>
    [ErrorHandler(LogMessageType = TypeLogMessage.Error, WriteErrorToWindowsLog = true)]
    public class FtpBusinessService : ITransportService
    {
        // Загрузка параметров работы сервиса из конфигурационного файла.
        private static readonly FtpOptions FtpOptions = FtpOptions.LoadConfig();
        /// <summary>
        /// Supplies the local big-documents and damaged-input directories; being static readonly,
        /// both option sets are read once per process, so configuration edits take effect only
        /// after a restart.
        /// </summary>
        private static readonly ServerOptions ServerOptions = ServerOptions.LoadConfig();

        #region ITransportService Members

        void ITransportService.SendDocument(FileMessage message)
        {
            IFtpClient client = null;
            // Captured before the try so the wrapping error message can name the file even when
            // client creation fails.
            string originalFileName = message.FileName;

            try
            {
                // Copies the session id carried by the current call context into the shared
                // session variable before any FTP work.
                HighUsageClientVariable.CurrentSessionId = GenericContext<string>.Current.Value;

                client = FtpClientFactory.CreateFtpClient(FtpOptions.FtpServerType, 
                                                          FtpOptions.FtpHost, 
                                                          FtpOptions.FtpPort,
                                                          FtpOptions.UserFtp,
                                                          FtpOptions.PasswordFtp,
                                                          FtpOptions.ProxyProtocol,
                                                          FtpOptions.ProxyHost,
                                                          FtpOptions.ProxyPort,
                                                          FtpOptions.UserProxy,
                                                          FtpOptions.PasswordProxy);
                // The upload target directory is derived from the document number.
                client.ChangeDirectoryMultiPath(message.DocumentNumber);                
                // The file goes up under its incoming name, which may still carry the temporary
                // ".transp" extension.
                client.UploadFile(message.DataStream, originalFileName);

                // Після завантаження прибираємо тимчасове розширення .transp, щоб файл став доступним для обробки.
                var normalFileName = originalFileName.Replace(".transp", string.Empty);
                // Example: "pkg.zip.transp" becomes "pkg.zip" and is renamed; "pkg.zip" is
                // unchanged and needs no rename. Because GetFiles ignores ".transp" names, a file
                // becomes visible to the scan only once the rename completes.
                if (!normalFileName.Equals(originalFileName, StringComparison.OrdinalIgnoreCase))
                    client.Rename(originalFileName, normalFileName);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception; the message adds the file
                // name.
                throw new Exception(string.Format("Помилка при завантаженні документа '{0}' на ftp-сервер: {1}", originalFileName, ex.Message), ex);
            }
            finally
            {
                // The client is still null if the factory threw.
                if (client != null)
                    client.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Performs one polling pass; ScanFtp calls it repeatedly, and any failure is rewrapped as
        /// a single general error, so one bad file stops the rest of the pass.
        /// </summary>
        public static void GetFiles()
        {
            IFtpClient client = null;

            try
            {
                // Инициализация клиента
                client = FtpClientFactory.CreateFtpClient(FtpOptions.FtpServerType, 
                                                          FtpOptions.FtpHost, 
                                                          FtpOptions.FtpPort,
                                                          FtpOptions.UserFtp,
                                                          FtpOptions.PasswordFtp,
                                                          FtpOptions.ProxyProtocol,
                                                          FtpOptions.ProxyHost,
                                                          FtpOptions.ProxyPort,
                                                          FtpOptions.UserProxy,
                                                          FtpOptions.PasswordProxy);

                // Получение списка организаций
                var orgsList = UserClient.GetOrganizationList(true).ToList();
                // With no organizations there is nothing to scan; the finally block still disposes
                // the client.
                if (orgsList.Count == 0) return;

                // Собираем список файлов из каталогов организаций
                var uids = new List<RemoteFile>();
                foreach (var org in orgsList)
                {
                    // Each organization's own directory is entered in turn.
                    client.ChangeDirectory(org.UID, true);

                    var list = client.GetDirectoryList();
                    // Only subdirectories named after a registered organization UID are read.
                    foreach (var dir in list)
                    {
                        // Пропускаем папки, имя которых не является UID зарегистрированной организации.
                        if (UserClient.GetOrganizationByUID(dir.Name, -1) == null) continue;

                        client.ChangeDirectory(dir.Name, false);
                        // Files still ending in ".transp" are skipped because their upload has not
                        // finished.
                        uids.AddRange(client.GetFilesList().Where(item => !item.Name.EndsWith(".transp")));
                        // Returns to the organization directory so the next subdirectory name
                        // resolves from the same place.
                        client.ChangeDirectoryUp();
                    }
                }

                // Загрузка информации об общем количестве памяти и о свободной,
                // необходимая для предотвращения случая, когда размер принимаемого файла превышает размер свободной памяти
                DriveInfo driveInfo = new DriveInfo(Directory.GetDirectoryRoot(ServerOptions.DirectoryBigDocuments));

                // Забираем файлы
                foreach (var uid in uids)
                {
                    // Free space on the drive holding the big-documents directory is checked per
                    // file; a file larger than the free space aborts the whole pass.
                    if (driveInfo.AvailableFreeSpace < client.GetFileSize(uid.FullName))
                        throw new Exception(String.Format("Неможливо завантажити файл '{0}' з файлового сервера. Розмір файлу перевищує кількість вільного місця в каталозі для великих документів.", uid.FullName));

                    // Этот коммент не удалять! Путь отличается от того, что в ф-ции Move!!!
                    string testNewPath = Path.Combine(ServerOptions.DirectoryBigDocuments, uid.Name);
                    // A local file of the same name blocks the download; the remote file stays and
                    // is seen again on the next pass.
                    if (File.Exists(testNewPath)) continue;

                    // The package is written straight to disk rather than held in memory.
                    FileStream stream = new FileStream(testNewPath, FileMode.Create);
                    try
                    {
                        client.DownloadFile(uid.FullName, stream);
                        // The remote copy is deleted only after a complete download; on failure
                        // the partial local file is removed and the remote file is kept.
                        client.DeleteFile(uid.FullName);
                    }
                    catch
                    {
                        stream.Dispose();
                        File.Delete(testNewPath);
                        throw;
                    }

                    stream.Seek(0, SeekOrigin.Begin);   // В DownloadFile поток осел на свой Length. Корректируем позицию курсора промотки на начало потока.
                    List<string> extractedFiles = null; // FileName of extracted Files.

                    byte[] dataBody;

                    try
                    {
                        // extract to ServerOptions.DirectoryBigDocuments where could be rewriten same file, if already was ones
                        extractedFiles = ZipUtilities.ExtractFilesFromZip(stream, ServerOptions.DirectoryBigDocuments);

                        // Takes the first extracted file whose name starts with "transportMessage"
                        // (case-insensitive); any other extracted files remain in the directory.
                        var necessaryFile = extractedFiles.FirstOrDefault(n => Path.GetFileName(n).StartsWith("transportMessage", StringComparison.OrdinalIgnoreCase));
                        if (string.IsNullOrEmpty(necessaryFile))
                            throw new ArgumentException("В пакеті, який було отримано через FTP, відсутнє транспортне повідомлення!");

                        dataBody = File.ReadAllBytes(necessaryFile);
                        File.Delete(necessaryFile);
                    }
                    catch (ArgumentException) { throw; }
                    catch (Exception) // В случае неудачного распаковывания передаем в SorterTransportMessager весь файл.
                    {
                        // Any other extraction failure, for example a non-zip package, falls back
                        // to sending the whole downloaded file as the message body.
                        stream.Dispose();
                        stream = new FileStream(testNewPath, FileMode.Open);

                        dataBody = new byte[stream.Length];
                        stream.Read(dataBody, 0, dataBody.Length);
                    }
                    finally
                    {
                        // Disposes whichever stream is current, including the one reopened for the
                        // fallback.
                        stream.Dispose();
                    }

                    try
                    {
                        // The sorter classifies the message; only its ArgumentException fault is
                        // handled here, and other errors end the pass.
                        SorterTransportMessagerClient.ParseDocument(dataBody);
                    }
                    catch (System.ServiceModel.FaultException<ArgumentException>)
                    {
                        try
                        {
                            // A rejected package is kept for inspection in the damaged-input
                            // directory, and its extracted files are deleted.
                            File.Move(testNewPath, Path.Combine(ServerOptions.DirectoryDamagedInputDocument, uid.Name));
                        }
                        finally
                        {
                            if (extractedFiles != null)
                                extractedFiles.ForEach(File.Delete);
                        }
                    }
                    finally
                    {
                        // Removes the package after a successful parse; after a move the path is
                        // already gone, and File.Delete does not throw for a missing file.
                        File.Delete(testNewPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure of the pass, keeping the cause as the inner exception.
                throw new Exception("Помилка при завантаженні даних з файлового сервера", ex);
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }
    }
}
