/*
 * Shows owner document types in a grid, with their flags as checkbox columns, and loads the rows
 * through OwnerDocumentTypeClient for the user role given at construction. Add and Edit open an
 * OwnerDocumentTypeEdit dialog, which saves through the OnSaveBussinesObject callback. Delete goes
 * through the base DeleteRowsFromGrid with a check that refuses types that still have document
 * cards. In record selection mode the form registers in the shared refresh list, so server change
 * events reach UpdateList, and unregisters when it closes; Add and Edit are disabled in that mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Client.Forms.GridForms
{
	public sealed class OwnerDocumentTypeGridForm : BaseGridForm, IMdiComponent
	{
		private const string NameComponentUA = "Типи документів";
		/// <summary>
		/// Sent to GetOwnerDocumentTypeList to filter the rows; the barManager-only constructor
		/// passes 0.
		/// </summary>
		private readonly int idUserRole;

		private GridControl gridControl1;
		private RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private GridView gridView1;
		private GridColumn gcName;
		private GridColumn gcIsParallel;
		private GridColumn gcId;
		private GridColumn gcAutoProc;
		private GridColumn gcOuterProc;
		private GridColumn gcAutoSending;
		private GridColumn gcDocumentUploading;
		private GridColumn gcStrictSignCheck;

		private IContainer components = null;

		public string GetNameComponentUA()
		{
			return NameComponentUA;
		}

		/// <summary>
		/// Chains with idUserRole 0 and does not set IsRecordSelectionMode.
		/// </summary>
		public OwnerDocumentTypeGridForm(BarManager barManager)
			: this(barManager, 0)
		{
		}

		public OwnerDocumentTypeGridForm(BarManager barManager, bool isModeSelectedRows, int idUserRole)
			: this(barManager, idUserRole)
		{
			IsRecordSelectionMode = isModeSelectedRows;

			// Only selection-mode instances subscribe, and OnFormClosing checks the same flag.
			// This keeps the AddForm/RemoveForm and +=/-= pairs balanced for the entry keyed by
			// hashCode.
			if (isModeSelectedRows)
			{
				ClientAplicationConstant.ListFormsForRefresh.AddForm(NameService.OwnerSignerService, hashCode,
				                                                     typeof (OwnerDocumentTypeGridForm));
				ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate += UpdateList;
				FormClosing += OnFormClosing;
			}
		}

		public OwnerDocumentTypeGridForm(BarManager barManager, int idUserRole)
			: base(barManager)
		{
			InitializeComponent();

			this.idUserRole = idUserRole;

			gridView1.OptionsFind.FindFilterColumns = gcName.FieldName;
			BookMarkColumn = gcId;
			GridControl = gridControl1;
			Text = NameComponentUA;
			gridContextMenu.DefaultCommand = MenuItemEdit;
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (IsRecordSelectionMode)
			{
				ClientAplicationConstant.ListFormsForRefresh.RemoveForm(hashCode);
				ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate -= UpdateList;
			}
		}

		protected override void AddMenuItemClick()
		{
			var ownerDocumentTypeView = new OwnerDocumentTypeView();

			// A new, empty view with an empty signer list is the starting state for Add. The
			// dialog is shown only when FormNotMustVisible is false.
			using (var f = new OwnerDocumentTypeEdit(ModeEditForm.Add, ownerDocumentTypeView, new List<OwnerSignerView>()))
			{
				if (!f.FormNotMustVisible)
				{
					f.SaveObjectDelegate = OnSaveBussinesObject;
					f.ShowDialog();
				}
			}
		}

		protected override void EditMenuItemClick()
		{
			// Uses the focused row, not the selection; when no row is focused the cast yields null
			// and Edit does nothing.
			var ownerDocumentTypeView = gridView1.GetFocusedRow() as OwnerDocumentTypeView;

			if (ownerDocumentTypeView == null)
				return;

			List<OwnerSignerView> ownerSignerViewList;
			// Signers are fetched before the dialog opens; on failure the error is shown and no
			// dialog appears.
			try
			{
				ownerSignerViewList = OwnerDocumentTypeClient.GetOwnerSignerViewList(ownerDocumentTypeView.Id);
			}
			catch (Exception ex)
			{
				XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			using (var f = new OwnerDocumentTypeEdit(ModeEditForm.Edit, ownerDocumentTypeView, ownerSignerViewList))
			{
				if (!f.FormNotMustVisible)
				{
					f.SaveObjectDelegate = OnSaveBussinesObject;
					f.ShowDialog();
				}
			}
		}

		protected override void DeleteMenuItemClick()
		{
			// Vetoes deleting a type id that still has document cards by throwing, with the reason
			// as the exception message.
			Action<int> checkRulesDeleteRowDelegate = idTypeDocument =>
				{
					var existDocumentCards = DocumentCardClient.ExistDocumentCardsByType(idTypeDocument);

					if (existDocumentCards)
						throw new Exception("Неможливо видалити тип документа. Існують документи даного типу");
				};

			// The single-row prompt formats to "Ви дійсно бажаєте видалити тип '{0}' документа?",
			// which keeps a {0} slot for the row, while the multi-row prompt uses "типи".
			DeleteRowsFromGrid<OwnerDocumentTypeView>(string.Format("Ви дійсно бажаєте видалити {0} документа?", "тип '{0}'"),
			                                          string.Format("Ви дійсно бажаєте видалити {0} документа?", "типи"),
			                                          "Видалення типів документа",
			                                          OwnerDocumentTypeClient.DeleteOwnerDocumentType, checkRulesDeleteRowDelegate);
		}

		protected override void GridContextMenuPopup(object sender, EventArgs e)
		{
			base.GridContextMenuPopup(sender, e);

			gridContextMenu.EnabledContextMenuItem(MenuItemAdd, !IsRecordSelectionMode);
			// Edit needs exactly one selected row; with two rows selected, Length is 2 and the
			// item is disabled.
			gridContextMenu.EnabledContextMenuItem(MenuItemEdit,
			                                       !IsRecordSelectionMode && gridView1.GetSelectedRows().Length == 1);
		}

		/// <summary>
		/// Expects savedobject as [0] the view, [1] the signer list and [2] a bool. If [0] or [1]
		/// has the wrong type, it returns false without calling the server. It returns true only
		/// when the insert or update, and the optional signer clearing for cards of this type, both
		/// succeed; any exception is shown and yields false.
		/// </summary>
		protected override bool OnSaveBussinesObject(params object[] savedobject)
		{
			var ownerDocumentTypeView = savedobject[0] as OwnerDocumentTypeView;
			var ownerSignerViewList = savedobject[1] as List<OwnerSignerView>;

			if (ownerDocumentTypeView == null || ownerSignerViewList == null)
				return false;

			try
			{
				OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(ownerDocumentTypeView, ownerSignerViewList);


				if ((bool) savedobject[2])
					DocumentCardClient.ClearSignersAfterChangeDocumentType(ownerDocumentTypeView.Id);

				return true;
			}
			catch (Exception ex)
			{
				XtraMessageBox.Show(ex.Message, "Помилка під час оновлення інформації в БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return false;
		}

		public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
		{
			// Routes change events to the base generic refresh, typed to OwnerDocumentTypeView.
			UpdateList<OwnerDocumentTypeView>(changeDataParams);
		}

		protected override IPrimaryKey GetObjectForUpdate(int objectId)
		{
			return OwnerDocumentTypeClient.GetOwnerDocumentTypeView(objectId);
		}

		/// <summary>
		/// Rows are filtered by the idUserRole given at construction.
		/// </summary>
		protected override IEnumerable<IPrimaryKey> GetDataSource()
		{
			return OwnerDocumentTypeClient.GetOwnerDocumentTypeList(idUserRole);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Six boolean columns share one check-edit repository item. gcId is never made visible,
		/// yet it still serves as the bookmark column. Name shows a count summary such as "Всього:
		/// 12".
		/// </summary>
		private void InitializeComponent()
		{
			gridControl1 = new GridControl();
			gridView1 = new GridView();
			gcName = new GridColumn();
			gcIsParallel = new GridColumn();
			repositoryItemCheckEdit1 = new RepositoryItemCheckEdit();
			gcId = new GridColumn();
			gcAutoProc = new GridColumn();
			gcOuterProc = new GridColumn();
			gcAutoSending = new GridColumn();
			gcDocumentUploading = new GridColumn();
			gcStrictSignCheck = new GridColumn();
			((ISupportInitialize) gridControl1).BeginInit();
			((ISupportInitialize) gridView1).BeginInit();
			((ISupportInitialize) repositoryItemCheckEdit1).BeginInit();
			SuspendLayout();
			// 
			// gridControl1
			// 
			gridControl1.Dock = DockStyle.Fill;
			gridControl1.Location = new Point(0, 0);
			gridControl1.MainView = gridView1;
			gridControl1.Name = "gridControl1";
			gridControl1.RepositoryItems.AddRange(new RepositoryItem[] {repositoryItemCheckEdit1});
			gridControl1.Size = new Size(857, 273);
			gridControl1.TabIndex = 0;
			gridControl1.ViewCollection.AddRange(new BaseView[] {gridView1});
			// 
			// gridView1
			// 
			gridView1.Columns.AddRange(new[]
				{
					gcName, gcIsParallel, gcId, gcAutoProc, gcOuterProc, gcAutoSending, gcDocumentUploading,
					gcStrictSignCheck
				});
			gridView1.GridControl = gridControl1;
			gridView1.Name = "gridView1";
			gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
			gridView1.OptionsView.EnableAppearanceEvenRow = true;
			gridView1.OptionsView.EnableAppearanceOddRow = true;
			// 
			// gcName
			// 
			gcName.Caption = "Назва";
			gcName.FieldName = "Name";
			gcName.Name = "gcName";
			gcName.Summary.AddRange(new GridSummaryItem[]
				{
					new GridColumnSummaryItem(SummaryItemType.Count, "Name", "Всього: {0}")
				});
			gcName.Visible = true;
			gcName.VisibleIndex = 0;
			gcName.Width = 174;
			// 
			// gcIsParallel
			// 
			gcIsParallel.Caption = "Паралельне підписання";
			gcIsParallel.ColumnEdit = repositoryItemCheckEdit1;
			gcIsParallel.FieldName = "IsParallel";
			gcIsParallel.Name = "gcIsParallel";
			gcIsParallel.Visible = true;
			gcIsParallel.VisibleIndex = 1;
			gcIsParallel.Width = 122;
			// 
			// repositoryItemCheckEdit1
			// 
			repositoryItemCheckEdit1.AutoHeight = false;
			repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
			// 
			// gcId
			// 
			gcId.Caption = "gridColumn1";
			gcId.FieldName = "Id";
			gcId.Name = "gcId";
			// 
			// gcAutoProc
			// 
			gcAutoProc.Caption = "Автоматичне формування ЕЦП";
			gcAutoProc.ColumnEdit = repositoryItemCheckEdit1;
			gcAutoProc.FieldName = "AutoProcessing";
			gcAutoProc.Name = "gcAutoProc";
			gcAutoProc.Visible = true;
			gcAutoProc.VisibleIndex = 2;
			gcAutoProc.Width = 125;
			// 
			// gcOuterProc
			// 
			gcOuterProc.Caption = "Зовнішній обробник";
			gcOuterProc.ColumnEdit = repositoryItemCheckEdit1;
			gcOuterProc.FieldName = "UseOuterProcessor";
			gcOuterProc.Name = "gcOuterProc";
			gcOuterProc.Visible = true;
			gcOuterProc.VisibleIndex = 3;
			gcOuterProc.Width = 97;
			// 
			// gcAutoSending
			// 
			gcAutoSending.Caption = "Відправляти автоматично";
			gcAutoSending.ColumnEdit = repositoryItemCheckEdit1;
			gcAutoSending.FieldName = "AutoSending";
			gcAutoSending.Name = "gcAutoSending";
			gcAutoSending.Visible = true;
			gcAutoSending.VisibleIndex = 4;
			gcAutoSending.Width = 132;
			// 
			// gcDocumentUploading
			// 
			gcDocumentUploading.Caption = "Вивантаження";
			gcDocumentUploading.ColumnEdit = repositoryItemCheckEdit1;
			gcDocumentUploading.FieldName = "DocumentUploading";
			gcDocumentUploading.Name = "gcDocumentUploading";
			gcDocumentUploading.Visible = true;
			gcDocumentUploading.VisibleIndex = 5;
			gcDocumentUploading.Width = 83;
			// 
			// gcStrictSignCheck
			// 
			gcStrictSignCheck.Caption = "Сувора перевірка ЕЦП";
			gcStrictSignCheck.ColumnEdit = repositoryItemCheckEdit1;
			gcStrictSignCheck.FieldName = "StrictSignCheck";
			gcStrictSignCheck.Name = "gcStrictSignCheck";
			gcStrictSignCheck.Visible = true;
			gcStrictSignCheck.VisibleIndex = 6;
			gcStrictSignCheck.Width = 119;
			// 
			// OwnerDocumentTypeGridForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(857, 273);
			Controls.Add(gridControl1);
			Name = "OwnerDocumentTypeGridForm";
			Text = "";
			((ISupportInitialize) gridControl1).EndInit();
			((ISupportInitialize) gridView1).EndInit();
			((ISupportInitialize) repositoryItemCheckEdit1).EndInit();
			ResumeLayout(false);
		}
	}
}
