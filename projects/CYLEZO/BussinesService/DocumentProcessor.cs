/*
 * Hands a stored document to an outside processor that works through files: the document's file,
 * or the contents of its zip archive, goes into the input directory with a service file holding
 * the target organization's UID, and an empty start file tells the processor to begin. A finish
 * file created in the output directory signals completion, after which the report file there is
 * read and returned as bytes. A static flag guarded by a lock lets only one call at a time, across
 * every instance, use the directories. When the document type does not use the outer processor, no
 * watcher is built and ProcessDocument returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CYLEZO.DataAccess.Views;
using System.Linq;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.DataAccess.DataAccess;

namespace CYLEZO.BussinesService
{
    public class DocumentProcessor
    {
        readonly string startFileName;
        readonly string finishFileName;
        readonly string serviceFileName = "Service.txt";
        readonly string reportFileName;
        readonly string outDirectoryPath;
        readonly string inDirectoryPath;
        readonly List<string> supportedExtensions = new List<string> { ".dbf", ".dbt", ".xml" };
        readonly FileSystemWatcher fileWatcher;
        readonly ManualResetEvent manualEvent;
        /// <summary>
        /// Static, so it is shared by every instance: calls for different document types with
        /// different directories still wait on this one flag.
        /// </summary>
        static bool isHandlerFree = true;
        static readonly object HandlerLock = new object();
        readonly bool useOuterProcessor;

        public DocumentProcessor(OwnerDocumentTypeView documentType)
        {
            outDirectoryPath = documentType.OutDirectoryPath;
            inDirectoryPath = documentType.InDirectoryPath;
            finishFileName = documentType.FinishFileName;
            startFileName = documentType.StartFileName;
            reportFileName = documentType.ResultFileName;
            useOuterProcessor = documentType.UseOuterProcessor;
            // In the other mode fileWatcher and manualEvent stay null, and ProcessDocument's early
            // return is what keeps them from being used.
            if (!useOuterProcessor) return;
            fileWatcher = new FileSystemWatcher(outDirectoryPath, finishFileName) { InternalBufferSize = 8192 };
            fileWatcher.Created += FileWatcherCreated;
            manualEvent = new ManualResetEvent(false);
        }

        void FileWatcherCreated(object sender, FileSystemEventArgs e)
        {
            // Disabling events first stops later Created notifications from signalling again, and
            // the event is set only one second after the finish file appears.
            fileWatcher.EnableRaisingEvents = false;
            Thread.Sleep(1000);
            manualEvent.Set();
        }

        private static void EnsureInsideDirectory(string directory, string filePath)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator keeps a sibling such as "C:\inbox\a.dbf" from passing the
            // prefix check for "C:\in".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // Example: with directory "C:\in" and file path "C:\in\..\x.dbf", the full path is
            // "C:\x.dbf", which does not start with "C:\in\", so the call throws.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, filePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Недопустиме ім'я файлу документа");
        }

        static IEnumerable<string> GetFiles(string path, IEnumerable<string> extensions)
        {
            // The extension match ignores case, so ".DBF" counts. Files with any other extension
            // are neither returned nor deleted.
            return Directory.GetFiles(path, "*").Where(s => extensions.Contains(Path.GetExtension(s), StringComparer.OrdinalIgnoreCase));
        }

        #region API

        public byte[] ProcessDocument(DocumentCardView documentCard)
        {
            if (!useOuterProcessor) return null;
            var inFileName = string.Empty;
            var handlerTaken = false;
            try
            {
                if (!Directory.Exists(inDirectoryPath))
                    throw new Exception(string.Format("На сервері не існує каталогу '{0}'!", inDirectoryPath));

                if (!Directory.Exists(outDirectoryPath))
                    throw new Exception(string.Format("На сервері не існує каталогу '{0}'!", outDirectoryPath));

                var oDocument = DocumentCardDataAccess.GetDocumentFileView(documentCard.Id);
                var documentFileName = Path.Combine(inDirectoryPath, oDocument.NameFile);
                EnsureInsideDirectory(inDirectoryPath, documentFileName);
                inFileName = documentFileName;


                lock (HandlerLock)
                {
                    while (!isHandlerFree) Monitor.Wait(HandlerLock, 2000);
                    isHandlerFree = false;
                    handlerTaken = true;
                }
                // Leftover input from an earlier run is removed, so the processor sees only this
                // document's files.
                GetFiles(inDirectoryPath, supportedExtensions).ToList().ForEach(File.Delete);
                var fileInfo = new FileInfo(oDocument.NameFile);
                // Any extension containing "zip" is extracted. Other files are written only if
                // their extension is supported, and anything else writes nothing and fails the
                // check below.
                if (fileInfo.Extension.ToLower().Contains("zip"))
                {
                    Stream zipStream;
                    // A null FileBody means the content is read from disk at FilePath.
                    if (oDocument.FileBody == null)
                        zipStream = new FileStream(oDocument.FilePath, FileMode.Open);
                    else zipStream = new MemoryStream(oDocument.FileBody.ToArray());
                    ZipUtilities.ExtractFilesFromZip(zipStream, inDirectoryPath);
                }
                else if (supportedExtensions.Contains(fileInfo.Extension.ToLower()))
                {
                    if (oDocument.FileBody != null)
                        File.WriteAllBytes(inFileName, oDocument.FileBody.ToArray());
                    else File.Copy(oDocument.FilePath, inFileName, true);
                }
                // This ArgumentException passes through the catch below unchanged, while other
                // failures are wrapped.
                if (!GetFiles(inDirectoryPath, supportedExtensions).Any())
                    throw new ArgumentException(string.Format("Тільки файли з розширенням {0} можуть бути оброблені зовнішнім обробником!", string.Join(",", supportedExtensions)));

                File.WriteAllText(Path.Combine(inDirectoryPath, serviceFileName), OrganizationDataAccess.GetOrganizationView(documentCard.IdTargetDocument).UID);
                // Watched before the start file tells the processor to begin, so that a quick finish is not missed.
                manualEvent.Reset();
                fileWatcher.EnableRaisingEvents = true;
                File.Create(Path.Combine(inDirectoryPath, startFileName)).Close();
                // WaitOne has no timeout, so the call, still holding the handler flag, blocks
                // until a finish file is created.
                manualEvent.WaitOne();
                File.Delete(Path.Combine(outDirectoryPath, finishFileName));

                var reportFileName = Path.Combine(outDirectoryPath, this.reportFileName);
                if (File.Exists(reportFileName))
                {
                    var bResult = UserIUtils.Types.FileUtil.FileNamePlusFileBodyToBinary(reportFileName);
                    // The report is removed after reading so that the next run cannot return it
                    // again.
                    File.Delete(reportFileName);
                    if (bResult == null || bResult.Length == 0)
                        throw new Exception(string.Format("Документ № '{0}' було оброблено, але результат обробки відсутній!", documentCard.NumberDocument));
                    return bResult;
                }
                throw new Exception(string.Format("Під час обробки документа № '{0}' не було сформовано файл з результатами обробки!", documentCard.NumberDocument));
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and the message adds the
                // document number.
                throw new Exception(string.Format("Виникла помилка під час обробки документа № '{0}' зовнішнім обробником", documentCard.NumberDocument), ex);
            }
            finally
            {
                // Only the call that took the handler frees it and clears its files.
                if (handlerTaken)
                {
                    lock (HandlerLock)
                        isHandlerFree = true;
                    // In the zip case inFileName names the archive, which was never written there,
                    // and File.Delete does not throw for a missing file.
                    if (!string.IsNullOrEmpty(inFileName)) File.Delete(inFileName);
                    File.Delete(Path.Combine(inDirectoryPath, startFileName));
                }
            }
        }
        #endregion
    }
}
