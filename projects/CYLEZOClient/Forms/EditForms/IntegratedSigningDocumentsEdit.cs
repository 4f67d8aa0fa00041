/*
 * Shows a dialog listing who may sign a document card next, and lets the user sign as the focused
 * signer through a delegate supplied by the caller. The constructor stores the card and the
 * delegate, then fills the grid from RefreshRoleList. RefreshRoleList asks the server for the next
 * subscribers and trims that list by the document type's parallel setting. After the delegate
 * reports success, the list is rebuilt, and the dialog closes once no signers remain. Errors
 * appear in message boxes, and errors from a click are also logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.Client.GridUtils;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.DataAccess.Views;
using UserIUtils.Forms;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Діалоговий вікно підписання документів
    /// </summary>
    public partial class IntegratedSigningDocumentsEdit : AuthorBaseForm
    {
        /// <summary>
        /// Called with the card id, the focused signer and true; a true result means the signer
        /// list must be reloaded.
        /// </summary>
        private readonly Func<int, OwnerSignerView, bool, bool> signedDocumentDelegate;
        private readonly DocumentCardView documentCardView;

        /// <summary>
        /// Діалоговий вікно підписання документів
        /// </summary>
        /// <param name="documentCard">Орбраний документ</param>
        /// <param name="signedDocumentDelegate">Ділегат додавання підпису</param>
        public IntegratedSigningDocumentsEdit(DocumentCardView documentCard,
                                              Func<int, OwnerSignerView, bool, bool> signedDocumentDelegate)
        {
            documentCardView = documentCard;
            InitializeComponent();
            components = new Container();
            DefaultStyleGridView.SetDefaultStyleGridView(gridView1);
            formNotMustVisible = false;
            this.signedDocumentDelegate = signedDocumentDelegate;
            // The data source must stay a List<OwnerSignerView>, because SbSignedClick casts it
            // back to count the remaining signers.
            gridControl1.DataSource = RefreshRoleList(documentCardView);
        }

        private List<OwnerSignerView> RefreshRoleList(DocumentCardView docCardView)
        {
            try
            {
                //визначаємо до якого типу документу прив'язана картка
                OwnerDocumentTypeView ownerDocTypeView = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(docCardView.IdTypeDocument);

                //відфільтровуємо користувачів, які можуть накладати електронні підписи на документ
                List<OwnerSignerView> userList = DocumentCardClient.GetUserRoleNextSubscriber(docCardView.Id);
                // For non-parallel types only the first returned signer is offered; for example,
                // three candidates shrink to one.
                if (!ownerDocTypeView.IsParallel)
                    userList = userList.Take(1).ToList();
                else
                {
                    // If more than one entry is a stamp, SingleOrDefault throws
                    // InvalidOperationException, and the catch below turns that into an empty
                    // list.
                    OwnerSignerView stampOSignerView = userList.SingleOrDefault(r => r.IsStamp);
                    // The stamp signer is dropped while anyone else can still sign, and it is kept
                    // only when it is the sole entry.
                    if (userList.Count > 1 && stampOSignerView != null) userList.Remove(stampOSignerView);
                }
                // An empty list disables signing, so there is nothing left to click.
                sbSigned.Enabled = userList.Count > 0;
                return userList;
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(e.Message, "Додавання підписів", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // An empty list keeps the data source type that SbSignedClick expects.
                return new List<OwnerSignerView>();
            }
        }

        /// <summary>
        /// Додавання електронного підпису до документа(ів)
        /// </summary>
        private void SbSignedClick(object sender, EventArgs e)
        {
            if (signedDocumentDelegate == null) return;
            try
            {
                // If the focused row is not an OwnerSignerView or no row is focused, the delegate
                // gets null; a false result leaves the grid unchanged.
                if (signedDocumentDelegate(documentCardView.Id, gridView1.GetFocusedRow() as OwnerSignerView, true))
                    gridControl1.DataSource = RefreshRoleList(documentCardView);
                // This runs whether or not the click signed anything, so a list that is already
                // empty also closes the dialog.
                if (((List<OwnerSignerView>)gridControl1.DataSource).Count == 0) Close();
            }
            catch (InvalidOperationException ioe)
            {
                LogClient.AddLogMessage(HighUsageClientVariable.UserId, ioe.Message, null, TypeLogMessage.Error, null);
                XtraMessageBox.Show(ioe.Message, "Додавання підписів до документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                // Unlike the InvalidOperationException branch, this one also logs the full
                // exception text.
                LogClient.AddLogMessage(HighUsageClientVariable.UserId, exp.Message, exp.ToString(), TypeLogMessage.Error, null);
                XtraMessageBox.Show(exp.Message, "Додавання підписів до документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

}
