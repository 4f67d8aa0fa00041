/*
 * Shows the status history of one document as a master-detail grid, in which each status row
 * expands to list the signatures attributed to it, and a lower panel lists the roles of the next
 * signers. The constructor fetches statuses, signatures and next-signer roles through
 * DocumentCardClient. CreateDataSource turns them into a two-table DataSet, and the statuses table
 * is bound to the main view. The designer's level node shows the signatures table through the
 * "Signatures" relation. Each signer's name and role are looked up through UserClient, with the
 * certificate subject as fallback, and DocumentStatusDataFormatter shows the stored int status as
 * its enum description.
 */
using System;
using System.Windows.Forms;
using CYLEZO.ClientService;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.X509;
using CYLEZO.DataAccess.Views;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using AppliedProtection;
using CmsFileFormat;
using DevExpress.XtraEditors;
using CYLEZO.Client.GridUtils;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Данный class предназначен для вывода истории документа
    /// </summary>
    public class ViewHistoryDocumentStatus : BaseGridForm
    {
        #region Constants
        private const string CaptionMessage = "Поточний стан";

        /// <summary>
        /// Column in the signatures table that holds the Id of the status row a signature belongs
        /// to; the "Signatures" relation joins on it.
        /// </summary>
        private const string FieldReferenceKey = "IdDocumentStatus";
        private const string StatusesTableName = "StatusesTable";
        private const string SignsTableName = "SignaturesTable";
        #endregion

        #region Конструкторы, уничтожители
        public ViewHistoryDocumentStatus(int documentId)
            : base(null)
        {
            InitializeComponent();

            // The history is only viewed here, so the edit, add, delete and search items are taken
            // out of the grid context menu below.
            IsRecordSelectionMode = true;
            BookMarkColumn = gcDocumentStatus;
            GridControl = gridControl1;
            gridContextMenu.RemoveItem(MenuItemEdit);
            gridContextMenu.RemoveItem(MenuItemAdd);
            gridContextMenu.RemoveItem(MenuItemDelete);
            gridContextMenu.RemoveItem(MenuItemSearch);

            gridView1.OptionsFind.AllowFindPanel = false;
            gridView1.OptionsView.ShowDetailButtons = true;

            gridView2.SetDefaultStyleGridView();

            // The DocumentStatus column holds the enum as an int, so this formatter is what turns
            // it into readable text in the grid.
            gcDocumentStatus.DisplayFormat.Format = new DocumentStatusDataFormatter();

            try
            {
                // A failure in any of these calls, or in the name lookups inside CreateDataSource,
                // lands in the catch below and leaves the grid without data.
                List<DocumentStatuseView> documentStatuses = DocumentCardClient.GetDocumentStatuses(documentId);
                List<DocumentSignatureView> documentSignatures = DocumentCardClient.GetDocumentAllSignersByDocument(documentId, true);

                var data = CreateDataSource(documentStatuses, documentSignatures);

                gridControl1.DataSource = data.Tables[StatusesTableName];

                List<OwnerSignerView> nextSubscribersRole = DocumentCardClient.GetUserRoleNextSubscriber(documentId);

                // With no next signers, the lower panel is hidden and only the grid remains.
                if (nextSubscribersRole.Count > 0)
                    lbxRoleSubscribe.Items.AddRange(nextSubscribersRole.Select(r => r.UserRoleName).ToArray());
                else
                    splitContainerControl1.PanelVisibility = SplitPanelVisibility.Panel1;
            }
            catch (Exception ex)
            {
                // Marks the form as not to be shown, so callers that check this flag can close it
                // instead of showing an empty history.
                formNotMustVisible = true;
                XtraMessageBox.Show(ex.Message, CaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private DataSet CreateDataSource(List<DocumentStatuseView> documentStatuses,
            List<DocumentSignatureView> documentSignatures
            )
        {
            var dsRes = new DataSet();

            var statusesTable = new DataTable(StatusesTableName);
            var signsTable = new DataTable(SignsTableName);

            // Таблица статусов документа
            statusesTable.Columns.Add("Id", typeof(int));
            statusesTable.Columns.Add("DocumentStatus", typeof(int));
            statusesTable.Columns.Add("DateCreated", typeof(string));
            statusesTable.Columns.Add("NameEmployeeInitiator", typeof(string));
            // The relation below needs Id to be unique, so a duplicate status Id from the server
            // would throw while rows are added.
            statusesTable.PrimaryKey = new[] { statusesTable.Columns["Id"] };

            // Таблица с подписями
            signsTable.Columns.Add("DateCreated", typeof(string));
            signsTable.Columns.Add("NameOwnerSignature", typeof(string));
            signsTable.Columns.Add("RoleOwnerSignature", typeof(string));
            signsTable.Columns.Add(FieldReferenceKey, typeof(int)); // reference to Id on "Statuses"

            dsRes.Tables.AddRange(new[] { statusesTable, signsTable });

            // The relation name must match the RelationName of the level node in
            // InitializeComponent, or the detail rows will not appear.
            dsRes.Relations.Add("Signatures",
                                    statusesTable.Columns["Id"],
                                    signsTable.Columns[FieldReferenceKey]);

            // Status rows are added before any signature row, because each signature row's
            // IdDocumentStatus must already exist as a parent Id under the relation's foreign key
            // constraint.
            documentStatuses.ForEach(s => statusesTable.Rows.Add(s.Id,
                                                                s.DocumentStatus,
                                                                s.DateCreated,
                                                                s.NameEmployeeInitiator));

            foreach (DocumentStatuseView docStatus in documentStatuses)
            {
                IEnumerable<DocumentSignatureView> docSignatures;

                // Only the most recent VerificationDenied status, by DateCreated, gets signatures;
                // every earlier denial is left without detail rows.
                if (docStatus.DocumentStatus == DocumentStatuseEnum.VerificationDenied
                    && documentStatuses.Count(
                       st => st.DocumentStatus == DocumentStatuseEnum.VerificationDenied &&
                             st.DateCreated > docStatus.DateCreated) > 0) 
                {
                    continue;
                }
                else if (docStatus.DocumentStatus == DocumentStatuseEnum.VerificationDenied)
                {
                    // Keeps the oldest signatures by Id and drops as many as there are trailing
                    // statuses, ordered by Id descending, whose enum value is above
                    // VerificationDenied. For example, 5 signatures with the two newest statuses
                    // both above VerificationDenied gives 5 - 2 = 3, so signatures Id 1 to 3 are
                    // kept. A count of zero or less yields no rows.
                    docSignatures = documentSignatures
                        .OrderBy(sig => sig.Id)
                        .Take(documentSignatures.Count - 
                                 (
                                 documentStatuses.OrderByDescending(st => st.Id)
                                         .TakeWhile(st => st.DocumentStatus >
                                                          DocumentStatuseEnum.VerificationDenied)
                                         .Count()
                                 )
                             );
                }
                else
                {
                    // InWork takes as many signatures as there are non-owner signatures; every
                    // other status takes one signature.
                    int takeCountSig = docStatus.DocumentStatus == DocumentStatuseEnum.InWork
                                          ? documentSignatures.Count(s => !s.IsOwner)
                                          : 1;

                    // Picks the newest signatures, by Id, that are not later than the status.
                    // Signature times are converted to local time before being compared with the
                    // status time. For example, a status at 10:00 with signatures at 9:00 (Id 1),
                    // 9:30 (Id 2) and 11:00 (Id 3) and a count of 1 gets Id 2.
                    docSignatures = documentSignatures
                        .Where(sig => docStatus.DateCreated >= sig.DateCreated.ToLocalTime())
                        .OrderByDescending(sig => sig.Id)
                        .Take(takeCountSig);
                }

                foreach (DocumentSignatureView sign in docSignatures)
                {
                    string ownerName = string.Empty;
                    string ownerRoleName = string.Empty;

                    if (sign.IsStamp)
                    {
                        // A stamp is named after the organization found by its key identifier, and
                        // its role is shown as the organization stamp.
                        ownerName = UserClient.GetOrganizationBySubjectKeyIdentifier(sign.KeyIdentifier, -1).Name;
                        ownerRoleName = "Печатка організації";
                    }
                    else
                    {
                        EmployeeView emp = UserClient.GetEmployeeBySubjectKeyIdentifier(sign.KeyIdentifier); 
                        if (emp == null) {
    		                // No employee is registered for this key, so the name is taken from
    		                // the common name of the signer's certificate and the role stays
    		                // empty.
    		                X509Certificate cert =  X509CertificateUtils.CreateCertificateByArray(sign.CertificateOwnersSignature.ToArray());
                            ownerName = new Subject(cert.SubjectDN).SubjectCommonName;
                        } else {
                            ownerName = emp.Name;
                            ownerRoleName = UserClient.GetUserRoleView(emp.IdUserRole).Name;
                        }

                    }
                    // The signature time is stored in local time, the same basis used for the
                    // comparison above.
                    signsTable.Rows.Add(sign.DateCreated.ToLocalTime(),
                                            ownerName,
                                            ownerRoleName,
                                            docStatus.Id
                        );
                }
            }

            return dsRes;
        }

        /// <summary>
        /// Освобождает неуправляемые ресурсы, занимаемые объектом
        /// </summary>
        /// <param name="disposing">Признак того, что методвызван явно</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Конструкторы, уничтожители

        #region User codes
        #region DataFormatter для вывода статусов документа
        private class DocumentStatusDataFormatter : IFormatProvider, ICustomFormatter
        {
            /// <summary>
            /// Returns itself for any requested type, so the grid always uses Format below.
            /// </summary>
            public object GetFormat(Type type)
            {
                return this;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                string returnString = string.Empty;
                if (arg == null)
                    return returnString;

                // Only ints are turned into status text; null and any other type display as an
                // empty string.
                if (arg is int)
                {
                    DocumentStatuseEnum ds = (DocumentStatuseEnum) arg;

                    returnString = ds.GetEnumDescription();
                }

                return returnString;
            }
        }
        #endregion DataFormatter для вывода статусов документа
        #endregion User codes

        #region Designer codes
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateCreate;
        private DevExpress.XtraGrid.Columns.GridColumn gcNameOwnerSignature;
        private DevExpress.XtraGrid.Columns.GridColumn gcRoleOwnerSignature;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcDocumentStatus;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateCreated;
        private DevExpress.XtraGrid.Columns.GridColumn gcEmployeeName;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ListBoxControl lbxRoleSubscribe;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The level node binds gridView2 as the detail view of gridView1 through the relation
        /// named "Signatures".
        /// </summary>
        private void InitializeComponent()
        {
            DevExpress.XtraGrid.GridLevelNode gridLevelNode1 = new DevExpress.XtraGrid.GridLevelNode();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcDateCreate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcNameOwnerSignature = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRoleOwnerSignature = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcDocumentStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcEmployeeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.lbxRoleSubscribe = new DevExpress.XtraEditors.ListBoxControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lbxRoleSubscribe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridView2
            // 
            this.gridView2.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcDateCreate,
            this.gcNameOwnerSignature,
            this.gcRoleOwnerSignature});
            this.gridView2.GridControl = this.gridControl1;
            this.gridView2.Name = "gridView2";
            this.gridView2.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView2.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView2.OptionsView.EnableAppearanceOddRow = true;
            this.gridView2.OptionsView.ShowGroupPanel = false;
            // 
            // gcDateCreate
            // 
            this.gcDateCreate.Caption = "Дата підпису";
            this.gcDateCreate.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            this.gcDateCreate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gcDateCreate.FieldName = "DateCreated";
            this.gcDateCreate.Name = "gcDateCreate";
            this.gcDateCreate.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count, "DateCreated", "Всього: {0}")});
            this.gcDateCreate.Visible = true;
            this.gcDateCreate.VisibleIndex = 0;
            // 
            // gcNameOwnerSignature
            // 
            this.gcNameOwnerSignature.Caption = "Підписувач";
            this.gcNameOwnerSignature.FieldName = "NameOwnerSignature";
            this.gcNameOwnerSignature.Name = "gcNameOwnerSignature";
            this.gcNameOwnerSignature.Visible = true;
            this.gcNameOwnerSignature.VisibleIndex = 1;
            // 
            // gcRoleOwnerSignature
            // 
            this.gcRoleOwnerSignature.Caption = "Роль";
            this.gcRoleOwnerSignature.FieldName = "RoleOwnerSignature";
            this.gcRoleOwnerSignature.Name = "gcRoleOwnerSignature";
            this.gcRoleOwnerSignature.Visible = true;
            this.gcRoleOwnerSignature.VisibleIndex = 2;
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            gridLevelNode1.LevelTemplate = this.gridView2;
            gridLevelNode1.RelationName = "Signatures";
            this.gridControl1.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode1});
            this.gridControl1.Location = new System.Drawing.Point(0, 0);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(847, 419);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1,
            this.gridView2});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcDocumentStatus,
            this.gcDateCreated,
            this.gcEmployeeName});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // gcDocumentStatus
            // 
            this.gcDocumentStatus.Caption = "Статус";
            this.gcDocumentStatus.FieldName = "DocumentStatus";
            this.gcDocumentStatus.Name = "gcDocumentStatus";
            this.gcDocumentStatus.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count, "DocumentStatus", "Всьго: {0}")});
            this.gcDocumentStatus.Visible = true;
            this.gcDocumentStatus.VisibleIndex = 0;
            // 
            // gcDateCreated
            // 
            this.gcDateCreated.Caption = "Дата";
            this.gcDateCreated.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            this.gcDateCreated.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gcDateCreated.FieldName = "DateCreated";
            this.gcDateCreated.Name = "gcDateCreated";
            this.gcDateCreated.Visible = true;
            this.gcDateCreated.VisibleIndex = 1;
            // 
            // gcEmployeeName
            // 
            this.gcEmployeeName.Caption = "Користувач";
            this.gcEmployeeName.FieldName = "NameEmployeeInitiator";
            this.gcEmployeeName.Name = "gcEmployeeName";
            this.gcEmployeeName.Visible = true;
            this.gcEmployeeName.VisibleIndex = 2;
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.Horizontal = false;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl1.Name = "splitContainerControl1";
            this.splitContainerControl1.Panel1.Controls.Add(this.gridControl1);
            this.splitContainerControl1.Panel1.MinSize = 290;
            this.splitContainerControl1.Panel1.Text = "Panel1";
            this.splitContainerControl1.Panel2.Controls.Add(this.lbxRoleSubscribe);
            this.splitContainerControl1.Panel2.Controls.Add(this.panelControl1);
            this.splitContainerControl1.Panel2.MinSize = 50;
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new System.Drawing.Size(847, 449);
            this.splitContainerControl1.SplitterPosition = 419;
            this.splitContainerControl1.TabIndex = 0;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // lbxRoleSubscribe
            // 
            this.lbxRoleSubscribe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxRoleSubscribe.Location = new System.Drawing.Point(0, 22);
            this.lbxRoleSubscribe.Name = "lbxRoleSubscribe";
            this.lbxRoleSubscribe.Size = new System.Drawing.Size(847, 0);
            this.lbxRoleSubscribe.TabIndex = 5;
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(847, 22);
            this.panelControl1.TabIndex = 4;
            // 
            // labelControl1
            // 
            this.labelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelControl1.Location = new System.Drawing.Point(2, 2);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(143, 13);
            this.labelControl1.TabIndex = 3;
            this.labelControl1.Text = "Ролі наступних підписувачів";
            // 
            // ViewHistoryDocumentStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(847, 449);
            this.Controls.Add(this.splitContainerControl1);
            this.Name = "ViewHistoryDocumentStatus";
            this.Text = "Поточний стан";
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lbxRoleSubscribe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion Designer codes
    }
}
