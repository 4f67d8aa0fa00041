/*
 * Shows, read-only, the transport status changes of one document in time order. Each change's
 * comment appears both as a column and as the row preview. A load failure is shown in a message
 * box and sets formNotMustVisible instead of throwing from the constructor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Історія транспортних статусів документа (перегляд).
    /// </summary>
    public class ViewHistoryTransportStatus : BaseGridForm
    {
        private const string CaptionMessage = "Історія транспортних статусів";

        private GridControl gridControl1;
        private GridView gridView1;
        private GridColumn gcDateCreated;
        private GridColumn gcTransportStatus;
        private GridColumn gcComment;

        public ViewHistoryTransportStatus(int documentId)
            : base(null)
        {
            InitializeComponent();
            IsRecordSelectionMode = true;
            BookMarkColumn = gcDateCreated;
            GridControl = gridControl1;
            // The window is view-only.
            gridContextMenu.RemoveItem(MenuItemEdit);
            gridContextMenu.RemoveItem(MenuItemAdd);
            gridContextMenu.RemoveItem(MenuItemDelete);
            try
            {
                // The rows are sorted on the client by DateCreated, oldest first, whatever order
                // the server returns them in.
                gridControl1.DataSource = DocumentCardClient.GetTransportStatusesHistory(documentId).OrderBy(status => status.DateCreated).ToList();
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
            gcDateCreated = new GridColumn();
            gcTransportStatus = new GridColumn();
            gcComment = new GridColumn();
            SuspendLayout();
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });
            gridView1.Columns.AddRange(new[] { gcDateCreated, gcTransportStatus, gcComment });
            gridView1.GridControl = gridControl1;
            gridView1.PreviewFieldName = "Comment";
            gcDateCreated.Caption = "Дата";
            gcDateCreated.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            gcDateCreated.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            gcDateCreated.FieldName = "DateCreated";
            gcDateCreated.VisibleIndex = 0;
            gcDateCreated.Width = 140;
            gcTransportStatus.Caption = "Транспортний статус";
            gcTransportStatus.DisplayFormat.Format = new EnumDataFormatter();
            gcTransportStatus.FieldName = "TransportStatus";
            gcTransportStatus.VisibleIndex = 1;
            gcTransportStatus.Width = 160;
            gcComment.Caption = "Коментар";
            gcComment.FieldName = "Comment";
            gcComment.VisibleIndex = 2;
            gcComment.Width = 300;
            ClientSize = new Size(640, 320);
            Controls.Add(gridControl1);
            Name = "ViewHistoryTransportStatus";
            Text = CaptionMessage;
            ResumeLayout(false);
        }
    }
}
