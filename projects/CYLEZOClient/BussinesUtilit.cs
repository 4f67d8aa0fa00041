using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using UserIUtils.Types;

namespace CYLEZO.Client
{
    /// <summary>
    /// Дії з файлами документів у клієнті: перегляд (файл документа пишеться в тимчасову теку і
    /// відкривається програмою, пов'язаною з його типом), збереження файла документа і звіту, повторна
    /// обробка документа зовнішнім обробником на сервері.
    /// </summary>
    public static class BussinesUtilit
    {
        public static void ShowDocument(DocumentCardView documentCard)
        {
            string fileName = Path.GetFileName(DocumentCardClient.GetDocumentFile(documentCard.Id).NameFile);
            string tempFile = Path.Combine(Path.GetTempPath(), fileName);
            using (Stream content = FileUploadClient.GetDocumentFileContent(documentCard.Id))
            using (var file = new FileStream(tempFile, FileMode.Create))
                content.CopyTo(file);
            ShowDocument(tempFile);
        }

        public static void ShowDocument(string filePath)
        {
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        public static void SaveDocumentFile(DocumentCardView documentCard)
        {
            try
            {
                string fileName = Path.GetFileName(DocumentCardClient.GetDocumentFile(documentCard.Id).NameFile);
                using (Stream content = FileUploadClient.GetDocumentFileContent(documentCard.Id))
                using (var buffer = new MemoryStream())
                {
                    // The service's stream reads forward only, so it is copied before the dialog.
                    content.CopyTo(buffer);
                    buffer.Position = 0;
                    ShowDialog.ShowDialogSaveFile(buffer, fileName);
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Збереження документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The report comes packed as the file's name and body (FileUtil).
        /// </summary>
        public static void SaveDocumentReport(DocumentCardView documentCard)
        {
            try
            {
                byte[] report = DocumentCardClient.GetReportMessage(documentCard.Id);
                if (report == null || report.Length == 0)
                    throw new Exception("Звіт для документа відсутній");
                ShowDialog.ShowDialogSaveFile(new MemoryStream(report.GetFileBodyFromContent()),
                                              Path.GetFileName(report.GetFileNameFromContent()));
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Збереження звіту до документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the document type's outer processor on the document again. Quiet before signing,
        /// where only a failure is reported; otherwise the user is told it is done.
        /// </summary>
        /// <returns>False when the reprocessing failed.</returns>
        public static bool DocumentAutomaticReprocessing(DocumentCardView documentCard, bool quiet)
        {
            try
            {
                SorterTransportMessagerClient.DocumentAutomaticReprocessing(documentCard.Id);
                if (!quiet)
                    XtraMessageBox.Show(string.Format("Документ № '{0}' оброблено повторно", documentCard.NumberDocument),
                                        "Повторна обробка документа", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Повторна обробка документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
