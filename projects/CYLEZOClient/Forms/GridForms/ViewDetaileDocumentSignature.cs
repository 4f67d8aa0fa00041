/*
 * Shows, read-only, every signature of one document: who signed and when, whether it is a stamp,
 * and three results of the server check. The constructor fetches the signatures and a map of check
 * results keyed by signature id. It then projects each signature into an anonymous row bound to
 * the grid. Any failure while loading shows the message and sets formNotMustVisible instead of
 * throwing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AppliedProtection;
using CmsFileFormat;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.ClientService;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Детальна перевірка підписів документа: для кожного підпису - хто і коли підписав, чи вірний
    /// підпис, чи є мітка часу, чи чинний сертифікат (біти 1, 2 і 4 результату перевірки на сервері).
    /// </summary>
    public class ViewDetaileDocumentSignature : BaseGridForm
    {
        private const string CaptionMessage = "Детальна перевірка підписів документа";

        private GridControl gridControl1;
        private GridView gridView1;
        private GridColumn gcDateCreated;

        public ViewDetaileDocumentSignature(int documentId)
            : base(null)
        {
            InitializeComponent();
            IsRecordSelectionMode = true;
            BookMarkColumn = gcDateCreated;
            GridControl = gridControl1;
            // Removing the add, edit and delete items leaves the context menu with viewing
            // commands only.
            gridContextMenu.RemoveItem(MenuItemEdit);
            gridContextMenu.RemoveItem(MenuItemAdd);
            gridContextMenu.RemoveItem(MenuItemDelete);
            try
            {
                var signatures = DocumentCardClient.GetDocumentAllSignersByDocument(documentId, true);
                var checks = DocumentCardClient.CheckSignatureListByDocumentId(documentId, true);
                gridControl1.DataSource = signatures.Select(sign =>
                    {
                        int check;
                        // A signature with no entry in checks keeps check at 0, so all three flags
                        // show false. For example, check = 5 (binary 101) gives IsValid true,
                        // HasTimeStamp false and IsNotRevoked true.
                        checks.TryGetValue(sign.Id, out check);
                        // The signer shown is the common name from the subject DN of the
                        // certificate stored with the signature.
                        var certificate = X509CertificateUtils.CreateCertificateByArray(sign.CertificateOwnersSignature);
                        return new
                            {
                                DateCreated = sign.DateCreated.ToLocalTime(),
                                Signer = new Subject(certificate.SubjectDN).SubjectCommonName,
                                sign.IsStamp,
                                IsValid = (check & 1) != 0,
                                HasTimeStamp = (check & 2) != 0,
                                IsNotRevoked = (check & 4) != 0
                            };
                    }).ToList();
            }
            catch (Exception ex)
            {
                formNotMustVisible = true;
                XtraMessageBox.Show(ex.Message, CaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void InitializeComponent()
        {
            gridControl1 = new GridControl();
            gridView1 = new GridView();
            gcDateCreated = new GridColumn { Caption = "Дата підпису", FieldName = "DateCreated", VisibleIndex = 0, Width = 130 };
            gcDateCreated.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            gcDateCreated.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            SuspendLayout();
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });
            gridView1.Columns.AddRange(new[]
                {
                    gcDateCreated,
                    new GridColumn { Caption = "Підписувач", FieldName = "Signer", VisibleIndex = 1, Width = 200 },
                    new GridColumn { Caption = "Печатка", FieldName = "IsStamp", VisibleIndex = 2, Width = 70 },
                    new GridColumn { Caption = "Підпис вірний", FieldName = "IsValid", VisibleIndex = 3, Width = 90 },
                    new GridColumn { Caption = "Мітка часу", FieldName = "HasTimeStamp", VisibleIndex = 4, Width = 90 },
                    new GridColumn { Caption = "Сертифікат чинний", FieldName = "IsNotRevoked", VisibleIndex = 5, Width = 110 }
                });
            gridView1.GridControl = gridControl1;
            ClientSize = new Size(720, 300);
            Controls.Add(gridControl1);
            Name = "ViewDetaileDocumentSignature";
            Text = CaptionMessage;
            ResumeLayout(false);
        }
    }
}
