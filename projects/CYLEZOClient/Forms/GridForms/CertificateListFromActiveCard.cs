/*
 * Lists the certificates held on the active key storage device and lets the user pick one. The
 * constructor builds a KeyStorageDataTable from the NKIProvider connection parameters, fills it
 * and binds it to the grid. If that read fails, the error is logged and shown, and the form is
 * flagged not to be shown. Picking a row reads that certificate's body from the device and closes
 * the dialog with OK. It also builds a file name from the certificate's subject UID, and callers
 * read both through CertificateBody and CertificateFileName. UpdateList refills the same table
 * when a BlockAdd change is reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AppliedProtection;
using CmsFileFormat;
using DevExpress.XtraBars;
using Org.BouncyCastle.X509;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.ClientService;
using DevExpress.XtraEditors;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Отображает список сертификатов ключей с активного носителя
    /// </summary>
    public sealed class CertificateListFromActiveCard : BaseGridForm
    {
        #region Constants

        /// <summary>
        /// Default caption applied in the constructor; assigning CaptionMessage afterwards replaces
        /// it.
        /// </summary>
        private const string CCaptionMessage = "Вибір сертифіката для зареєстрованої організації";

        #endregion

        #region Elements

        /// <summary>
        /// Stays null until a row has been read from the device.
        /// </summary>
        private byte[] certificateBody;

        /// <summary>Тело выбранного сертификата</summary>
        public byte[] CertificateBody
        {
            get { return certificateBody; }
        }

        /// <summary>
        /// Set only by a successful ReactionOnRowSelection, after the certificate has been parsed;
        /// until then it stays null.
        /// </summary>
        string certificateFileName;
        /// <summary>Имя файла выбранного сертификата</summary>
        public string CertificateFileName
        {
            get { return certificateFileName; }
        }

        /// <summary>
        /// Sets the window caption in place of CCaptionMessage set in the constructor.
        /// </summary>
        public string CaptionMessage
        {
            set { Text = value; }
        }

        /// <summary>
        /// Readonly, so it is assigned only in the constructor. The grid binds to this one
        /// instance, and UpdateList refills it in place instead of replacing it.
        /// </summary>
        private readonly KeyStorageDataTable dataTable;

        #endregion

        #region Constructor

        /// <summary>Отображает список сертификатов ключей с активного носителя</summary>
        public CertificateListFromActiveCard(BarManager manager)
            : base(manager)
        {
            InitializeComponent();
            IsRecordSelectionMode = true;
            Text = CCaptionMessage;
            gridView1.OptionsFind.AllowFindPanel = false;
            // gcId is bound to the Id field but never made visible in the designer. Rows are
            // therefore tracked by a column the user does not see.
            BookMarkColumn = gcId;
            // Choosing a row is handled by ReactionOnRowSelection, which takes the certificate and
            // closes the form.
            RowsIsSelectedEvent += ReactionOnRowSelection;
            GridControl = gridControl1;

            // удаление не нужных кнопок бокового меню
            gridContextMenu.RemoveItem(MenuItemEdit);
            // The form only picks an existing certificate from the device, so edit, add, delete
            // and search are taken out of its context menu.
            gridContextMenu.RemoveItem(MenuItemAdd);
            gridContextMenu.RemoveItem(MenuItemDelete);
            gridContextMenu.RemoveItem(MenuItemSearch);

            // On a device read failure the error is logged and shown, and the form is flagged not
            // to show.
            try
            {
                dataTable = new KeyStorageDataTable(NKIProvider.GetNKIConnectParam(), false);
                dataTable.Fill();
            }
            catch (Exception ex)
            {
                LogClient.AddLogMessage(HighUsageClientVariable.UserId, ex.Message, ex.ToString(), TypeLogMessage.Error);
                XtraMessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                formNotMustVisible = true;
                // On this path dataTable stays null and the grid gets no data source.
                return;
            }
            gridControl1.DataSource = dataTable;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Обработчик события отвечающий за реакцию на выбор строки(объекта/записи) в таблице
        /// </summary>
        /// <param name="selectedRow">Выделенная строка</param>
        private bool ReactionOnRowSelection(object selectedRow)
        {
            // Rows come in as object. Anything other than a DataRowView returns false and leaves
            // the previous selection untouched.
            var rv = selectedRow as DataRowView;
            if (rv == null)
                return false;

            try
            {
                // The body is read from the device for this particular row rather than taken from
                // the grid cells. A failure shows the device error and returns false without
                // setting DialogResult, so the list stays open for another choice.
                certificateBody = dataTable.GetCertificateFromSelectedRow(rv.Row);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Помилка при отриманні обраного сертифіката з пристрою:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The dialog result is set and the form closed before the file name is derived below.
            // The certificate must therefore parse, or certificateFileName keeps its old value.
            DialogResult = DialogResult.OK;
            Close();

            // Имя файла сертификата
            var openCertificate = X509CertificateUtils.CreateCertificateByArray(certificateBody);
            // The file name is the subject UID cut to 25 characters, or "userCertificate" when it
            // is empty, plus ".crt". A 30-character UID gives 25 + 4 = 29 characters.
            certificateFileName = Subject.GetSubjectUID(openCertificate.SubjectDN);
            if (certificateFileName.Length > 25)
                certificateFileName = certificateFileName.Substring(0, 25);
            else if (certificateFileName.Length == 0)
                certificateFileName = "userCertificate";
            // With an empty UID the result is "userCertificate.crt".
            certificateFileName += ".crt";
            return true;
        }

        /// <summary>Обновление списка</summary>
        /// <param name="changeDataParams"></param>
        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Only a BlockAdd notification reloads the list from the device; other modifications
            // are ignored.
            if (changeDataParams.ModeModification != ModeModification.BlockAdd)
                return;
            try
            {
                // Fill runs between BeginDataUpdate and EndDataUpdate so the grid refreshes once
                // after the reload.
                gridView1.BeginDataUpdate();
                try
                {
                    dataTable.Fill();
                }
                finally
                {
                    // EndDataUpdate sits in finally so the grid is released even when Fill throws.
                    // The outer catch then reports the error without rethrowing, and the grid
                    // keeps whatever the table holds.
                    gridView1.EndDataUpdate();
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        #endregion

        #region Designer

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid with five visible columns bound by FieldName to the table's
        /// NameOrganization, UIDCard, UIDOrganization, DateBegin and DateEnd columns. Both date
        /// columns are formatted as dd.MM.yyyy, and the Id column is left hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcNameOrganization = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUIDCard = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUIDOrganization = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateBegin = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateEnd = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcId = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 0);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(635, 328);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNameOrganization,
            this.gcUIDCard,
            this.gcUIDOrganization,
            this.gcDateBegin,
            this.gcDateEnd,
            this.gcId});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // gcNameOrganization
            // 
            this.gcNameOrganization.Caption = "Назва";
            this.gcNameOrganization.FieldName = "NameOrganization";
            this.gcNameOrganization.Name = "gcNameOrganization";
            this.gcNameOrganization.SummaryItem.DisplayFormat = "Всього: {0}";
            this.gcNameOrganization.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Count;
            this.gcNameOrganization.Visible = true;
            this.gcNameOrganization.VisibleIndex = 0;
            // 
            // gcUIDCard
            // 
            this.gcUIDCard.Caption = "UID НКІ";
            this.gcUIDCard.FieldName = "UIDCard";
            this.gcUIDCard.Name = "gcUIDCard";
            this.gcUIDCard.Visible = true;
            this.gcUIDCard.VisibleIndex = 1;
            // 
            // gcUIDOrganization
            // 
            this.gcUIDOrganization.AppearanceCell.Options.UseTextOptions = true;
            this.gcUIDOrganization.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gcUIDOrganization.Caption = "UID Організації";
            this.gcUIDOrganization.FieldName = "UIDOrganization";
            this.gcUIDOrganization.Name = "gcUIDOrganization";
            this.gcUIDOrganization.Visible = true;
            this.gcUIDOrganization.VisibleIndex = 2;
            // 
            // gcDateBegin
            // 
            this.gcDateBegin.Caption = "Дата початку дії сертифіката";
            this.gcDateBegin.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.gcDateBegin.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gcDateBegin.FieldName = "DateBegin";
            this.gcDateBegin.Name = "gcDateBegin";
            this.gcDateBegin.Visible = true;
            this.gcDateBegin.VisibleIndex = 3;
            // 
            // gcDateEnd
            // 
            this.gcDateEnd.Caption = "Дата кінця дії сертифіката";
            this.gcDateEnd.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.gcDateEnd.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gcDateEnd.FieldName = "DateEnd";
            this.gcDateEnd.Name = "gcDateEnd";
            this.gcDateEnd.Visible = true;
            this.gcDateEnd.VisibleIndex = 4;
            // 
            // gcId
            // 
            this.gcId.Caption = "gridColumn1";
            this.gcId.FieldName = "Id";
            this.gcId.Name = "gcId";
            // 
            // CertificateListFromActiveCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(635, 328);
            this.Controls.Add(this.gridControl1);
            this.Name = "CertificateListFromActiveCard";
            this.Text = "Підписи";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }

        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateBegin;
        private DevExpress.XtraGrid.Columns.GridColumn gcUIDOrganization;
        private DevExpress.XtraGrid.Columns.GridColumn gcNameOrganization;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateEnd;
        private DevExpress.XtraGrid.Columns.GridColumn gcId;
        private DevExpress.XtraGrid.Columns.GridColumn gcUIDCard;

        #endregion
    }
}
