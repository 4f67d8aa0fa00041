/*
 * Shows a dialog that lists key storage devices (НКІ) from a KeyStorageDataTable in a grid, lets
 * the user pick one row and enter a PIN, and on an OK close opens a session, checks the PIN and
 * reads a certificate through ModNki.DO. On load it fills the table, asks for the device list and
 * starts one background thread per device running WaitChange. WaitChange blocks until that
 * device's card status changes and then raises CardStatusChanged. The handler starts the next
 * waiting thread for the device and rebuilds only that device's grid rows on the UI thread.
 * Setting the event to null on close ends this chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using EvdeLia;
using CYLEZO.GeneralUseLibrary;
using UserIUtils;
using UserIUtils.Forms;
using UserIUtils.Verified;

namespace CYLEZO.Client.Forms
{
    /// <summary>
    /// Вікно вибору НКІ.
    /// </summary>
    public sealed class ChoiceOfActiveCards : AuthorBaseForm
    {
        private const string CCaptionMessage = "Вибір НКІ";

        /// <summary>
        /// Filled by GetCert only after the PIN has been accepted during an OK close.
        /// </summary>
        private byte[] certificate;

        /// <summary>
        /// Created in the constructor before the table that uses it. OpenSession, CheckPin and
        /// CloseSession take it by ref, so it can be replaced while the dialog works. It is read by
        /// the background threads and exposed through NkiConnectParams.
        /// </summary>
        private object nkiConnectParam;

        private string appString;

        private string deviceName;

        /// <summary>
        /// Stays null unless given by the constructor or the setter. It is applied to the table on
        /// load and to each per-device table built on a status change.
        /// </summary>
        private List<string> filtredByKeyUsege;

        /// <summary>
        /// Becomes the grid's DataSource only if loading succeeds. Refresh refills this same
        /// instance.
        /// </summary>
        private readonly KeyStorageDataTable keyStorageDataTable;

        /// <summary>
        /// Defaults to 1 and is passed unchanged to GetCert.
        /// </summary>
        private int indexCertificate = 1;

        /// <summary>
        /// Serializes the null check and the raise of CardStatusChanged across the per-device
        /// waiting threads.
        /// </summary>
        private readonly object lockObject = new object();

        private IContainer components = null;

        private PanelControl panelControl1;
        private PanelControl panelControl2;
        private SimpleButton sbOK;
        private SimpleButton sbRefresh;
        private SimpleButton sbCancel;
        private GridControl gridControl1;
        private TextEdit tePin;
        private LabelControl labelControl1;
        private GridView gridView1;
        private GridColumn gcDeviceName;
        private GridColumn gcUIDCard;
        private GridColumn gcNameOrganization;

        /// <summary>
        /// Конструктор вікна вибору НКІ.
        /// </summary>
        public ChoiceOfActiveCards()
        {
            // Must run before the KeyStorageDataTable below is built with these parameters.
            nkiConnectParam = NKIProvider.GetNKIConnectParam();
            InitializeComponent();
            Text = CCaptionMessage;
            GridLocalizer.Active = new UkraineGridLocalizer();

            keyStorageDataTable = new KeyStorageDataTable(nkiConnectParam, true);

            // The handler runs on whichever waiting thread raised the event, not on the UI thread.
            CardStatusChanged += ChoiceOfActiveCardsCardStatusChanged;
        }

        /// <summary>
        /// Конструктор вікна вибору НКІ з фільтрацією.
        /// </summary>
        /// <param name="keyUsageFilter">Фільтр за використанням ключа.</param>
        public ChoiceOfActiveCards(List<string> keyUsageFilter)
            : this()
        {
            // Runs after the parameterless constructor, so the table already exists. The filter
            // only takes effect when the form loads.
            filtredByKeyUsege = keyUsageFilter;
        }

        /// <summary>
        /// Встановлення фільтрації.
        /// </summary>
        public List<string> FiltredByKeyUsege
        {
            set
            {
                // Null is ignored, so this setter cannot clear a filter that was already set.
                if (value != null)
                {
                    filtredByKeyUsege = value;
                }
            }
        }

        /// <summary>
        /// Повертає назву пристрою, котрй було обрано у вікні вибору НКІ.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }

        /// <summary>
        /// Номер сертифіката  с ключовий пари на НКІ (Користувача), який необхідно отримати з
        /// ініціалізованого НКІ.
        /// </summary>
        public int IndexCertificate
        {
            set
            {
                indexCertificate = value;
            }
        }

        /// <summary>
        /// Повертає власницький сертифікат, цей сертифікат було обрано у вікні вибору НКІ.
        /// </summary>
        public byte[] Certificate
        {
            get
            {
                return certificate;
            }
        }

        /// <summary>
        /// Встановлює назву вікна вибору НКІ.
        /// </summary>
        public string CaptionMessage
        {
            set
            {
                Text = value;
            }
        }

        /// <summary>
        /// Повертає объект з параметрми для роботи з НКІ (змінюється при операціях).
        /// </summary>
        public object NkiConnectParams
        {
            get
            {
                return nkiConnectParam;
            }
        }

        /// <summary>
        /// Подія зміни стану НКІ.
        /// </summary>
        private event Action<string> CardStatusChanged;

        /// <summary>
        /// Подія подвійного кліку мишкою у вікні відображення НКІ.
        /// </summary>
        private void GridView1DoubleClick(object sender, EventArgs e)
        {
            var mouseEvent = e as DXMouseEventArgs;
            if (mouseEvent == null)
            {
                return;
            }

            GridHitInfo hi = gridView1.CalcHitInfo(mouseEvent.Location);
            // Double clicks on headers or empty space, or on an empty grid, are ignored. A row
            // double click acts like OK, so the PIN checks in FormClosing still run.
            if (!hi.InRow || hi.InColumn || gridView1.RowCount == 0)
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Чекаємо зміни статуса НКІ.
        /// </summary>
        /// <param name="deviceName">
        /// Назва пристрою, на якому, очікується зміна статуса НКІ.
        /// </param>
        private void WaitChange(object deviceName)
        {
            var eventNumber = 0;
            // Blocks until the device's status changes. Like the other ModNki.DO calls, it returns
            // an empty string on success. On a non-empty result it waits 1 s before raising the
            // event, so a failing device is re-polled about once a second rather than in a tight
            // loop.
            if (ModNki.DO.WaitChangeCardStatus(nkiConnectParam, (string)deviceName, ref eventNumber) != string.Empty)
            {
                Thread.Sleep(1000);
            }

            lock (lockObject)
            {
                if (CardStatusChanged != null)
                {
                    CardStatusChanged((string)deviceName);
                }
            }
        }

        /// <summary>
        /// Подія яка виконується після зміни статусу НКІ — «Is Appeared» or «Is Gone».
        /// </summary>
        /// <param name="deviceName">Назва пристрою.</param>
        private void ChoiceOfActiveCardsCardStatusChanged(string deviceName)
        {
            // The next waiter starts first, so a further change on this device is watched while
            // its rows are rebuilt.
            Thread thread = new Thread(WaitChange) { Name = deviceName, IsBackground = true };
            thread.Start(deviceName);

            // A temporary table that holds only this device's current rows, filtered the same way
            // as the main table.
            var changedCardsTable = new KeyStorageDataTable(nkiConnectParam, true) { KeyUsageFilter = filtredByKeyUsege };
            var source = gridControl1.DataSource as KeyStorageDataTable;
            // Before a successful load there is nothing to merge into. The new waiter thread keeps
            // running anyway.
            if (source == null)
            {
                return;
            }

            try
            {
                // Exceptions are swallowed. Whatever rows were added before a failure replace the
                // device's old rows.
                changedCardsTable.FillDataRowByDeviceName(deviceName);
            }
            catch (Exception)
            {
            }

            // The selection is saved as a row handle, not a key. After rows are removed and
            // merged, the same handle can point at a different device.
            int selectedRowHandle = -1;
            if (gridView1.SelectedRowsCount > 0)
            {
                selectedRowHandle = gridView1.GetSelectedRows()[0];
            }

            ThreadSafeActionInvoker(
                delegate
                {
                    changedCardsTable.AcceptChanges();

                    // Single quotes are doubled to escape them in the DataTable.Select expression.
                    // For example, O'K becomes DeviceName='O''K'.
                    var rows = source.Select("DeviceName='" + (deviceName ?? string.Empty).Replace("'", "''") + "'");
                    foreach (var rw in rows)
                    {
                        rw.Delete();
                    }

                    // The new rows were accepted above, so they arrive unchanged. The
                    // AcceptChanges that follows physically removes the rows marked deleted.
                    source.Merge(changedCardsTable);
                    source.AcceptChanges();
                    gridView1.RefreshData();
                    if (selectedRowHandle > -1)
                    {
                        gridView1.ClearSelection();
                        gridView1.SelectRow(selectedRowHandle);
                    }
                });
        }

        /// <summary>
        /// Подія оновлення.
        /// </summary>
        private void SbRefreshClick(object sender, EventArgs e)
        {
            try
            {
                // Refills the table from the devices. It does not start waiting threads for
                // devices that appeared after load.
                keyStorageDataTable.Fill();
                gridView1.RefreshData();
                if (keyStorageDataTable.Rows.Count > 0)
                {
                    // Whether the organization column is shown depends only on the first row.
                    gcNameOrganization.Visible = !string.IsNullOrEmpty((string)keyStorageDataTable.Rows[0]["NameOrganization"]);
                }
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteClientErrorMessage(ex.ToString());
                XtraMessageBox.Show(
                    ex.Message,
                    "Помилка під час оновлення списку",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Подія яка виконується при закритті вікна.
        /// </summary>
        private void ChoiceOfActiveCardsFormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close other than OK detaches the event so the waiting threads stop re-arming.
            // The close is not blocked.
            if (DialogResult != DialogResult.OK)
            {
                CardStatusChanged = null;
                return;
            }

            // The grid allows multi-select, but exactly one selected row is required. Zero or
            // several rows show a warning and cancel the close.
            if (gridView1.SelectedRowsCount == 1)
            {
                int rowHadle = gridView1.GetSelectedRows()[0];
                DataRow dr = gridView1.GetDataRow(rowHadle);
                var deviceName1 = dr["DeviceName"].ToString();
                try
                {
                    // An empty PIN is reported through InputControlDataException so it reaches the
                    // warning branch, which focuses the PIN box.
                    if (tePin.Text.Length == 0)
                    {
                        throw new InputControlDataException("Необхідно ввести ПІН-код", tePin);
                    }

                    Cursor = Cursors.WaitCursor;
                    // Order matters: open a session, check the PIN, then read the certificate.
                    // Each non-empty result becomes an exception that cancels the close.
                    string result = ModNki.DO.OpenSession(ref nkiConnectParam, deviceName1);
                    if (!string.IsNullOrEmpty(result))
                    {
                        throw new Exception(result);
                    }

                    result = ModNki.DO.CheckPin(ref nkiConnectParam, deviceName1, tePin.Text, appString);
                    if (!string.IsNullOrEmpty(result))
                    {
                        throw new Exception(string.Format("Виникла помилка під час перевірки ПІН-кода: {0}", result));
                    }

                    // The event is detached and DeviceName is published only once the PIN has been
                    // accepted.
                    CardStatusChanged = null;
                    deviceName = deviceName1;
                    result = ModNki.DO.GetCert(nkiConnectParam, indexCertificate, ref certificate);
                    if (!string.IsNullOrEmpty(result))
                    {
                        throw new Exception(string.Format("Виникла помилка під час отримання сертифіката з НКІ: {0}", result));
                    }
                }
                catch (InputControlDataException ex)
                {
                    XtraMessageBox.Show(ex.Message, "Перевірка ПІН-коду", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    ex.InputControl.Focus();

                    // Cancelling keeps the dialog open so the user can correct the PIN.
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    CYLEZOEventLog.WriteClientErrorMessage(ex.ToString());
                    XtraMessageBox.Show(ex.Message, "Перевірка ПІН-коду", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Closes the session opened above, so the next attempt starts again from
                    // OpenSession.
                    ModNki.DO.CloseSession(ref nkiConnectParam);

                    e.Cancel = true;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
            else
            {
                XtraMessageBox.Show("Необхідно обрати НКІ", CCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Подія натиснення Enter — OK.
        /// </summary>
        private void ChoiceOfActiveCardsKeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Enter is ignored. Enter goes through the same OK closing path.
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Подія яка виконується при завантаженні вікна.
        /// </summary>
        private void ChoiceOfActiveCardsLoad(object sender, EventArgs e)
        {
            try
            {
                // The filter has to be set before Fill for the first listing to honour it.
                keyStorageDataTable.KeyUsageFilter = filtredByKeyUsege;
                keyStorageDataTable.Fill();
                if (keyStorageDataTable.Rows.Count > 0)
                {
                    gcNameOrganization.Visible = !string.IsNullOrEmpty((string)keyStorageDataTable.Rows[0]["NameOrganization"]);
                }

                string[] sArray = new string[0];
                // The device list is fetched separately from the table. Each returned name gets
                // its own waiting thread. Sorting only changes the order the threads start in.
                string resultk = ModNki.DO.GetDeviceList(nkiConnectParam, ref sArray, false);

                if (!string.IsNullOrEmpty(resultk))
                {
                    throw new Exception(resultk);
                }

                foreach (var name in sArray.OrderBy(name => name))
                {
                    Thread thread = new Thread(WaitChange) { Name = name, IsBackground = true };
                    thread.Start(name);
                }
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteClientErrorMessage(ex.ToString());
                XtraMessageBox.Show(
                    ex.Message, CCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure DataSource stays unset, so the grid is empty and later status-change
                // handlers return early.
                return;
            }

            gridControl1.DataSource = keyStorageDataTable;
            if (gridView1.RowCount > 0)
            {
                // Preselects the first row so OK works without an explicit click.
                gridView1.SelectRow(0);
            }
        }

        /// <summary>
        /// Звільнення ресурсів.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. sbOK and sbCancel close the form through their DialogResult values,
        /// so both paths pass through FormClosing. The column visible indexes order the columns as
        /// certificate, UID, then device name.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ChoiceOfActiveCards));
            panelControl1 = new PanelControl();
            tePin = new TextEdit();
            labelControl1 = new LabelControl();
            panelControl2 = new PanelControl();
            sbOK = new SimpleButton();
            sbRefresh = new SimpleButton();
            sbCancel = new SimpleButton();
            gridControl1 = new GridControl();
            gridView1 = new GridView();
            gcDeviceName = new GridColumn();
            gcUIDCard = new GridColumn();
            gcNameOrganization = new GridColumn();
            ((ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((ISupportInitialize)tePin.Properties).BeginInit();
            ((ISupportInitialize)panelControl2).BeginInit();
            panelControl2.SuspendLayout();
            ((ISupportInitialize)gridControl1).BeginInit();
            ((ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            // panelControl1
            panelControl1.Controls.Add(tePin);
            panelControl1.Controls.Add(labelControl1);
            panelControl1.Dock = DockStyle.Top;
            panelControl1.Location = new Point(0, 0);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new Size(432, 29);
            panelControl1.TabIndex = 0;

            // tePin
            tePin.Location = new Point(49, 3);
            tePin.Name = "tePin";
            tePin.Properties.EditFormat.FormatType = FormatType.Numeric;
            tePin.Properties.MaxLength = 25;
            tePin.Properties.PasswordChar = '*';
            tePin.Size = new Size(125, 20);
            tePin.TabIndex = 1;

            // labelControl1
            labelControl1.Location = new Point(6, 7);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new Size(41, 13);
            labelControl1.TabIndex = 1;
            labelControl1.Text = "ПІН-код";

            // panelControl2
            panelControl2.Controls.Add(sbOK);
            panelControl2.Controls.Add(sbRefresh);
            panelControl2.Controls.Add(sbCancel);
            panelControl2.Dock = DockStyle.Bottom;
            panelControl2.Location = new Point(0, 192);
            panelControl2.Name = "panelControl2";
            panelControl2.Size = new Size(432, 43);
            panelControl2.TabIndex = 4;

            // sbOK
            sbOK.DialogResult = DialogResult.OK;
            sbOK.Location = new Point(262, 8);
            sbOK.Name = "sbOK";
            sbOK.Size = new Size(75, 23);
            sbOK.TabIndex = 6;
            sbOK.Text = "Прийняти";

            // sbRefresh
            sbRefresh.Location = new Point(12, 6);
            sbRefresh.Name = "sbRefresh";
            sbRefresh.Size = new Size(75, 23);
            sbRefresh.TabIndex = 5;
            sbRefresh.Text = "Оновити";
            sbRefresh.Click += SbRefreshClick;

            // sbCancel
            sbCancel.DialogResult = DialogResult.Cancel;
            sbCancel.Location = new Point(343, 8);
            sbCancel.Name = "sbCancel";
            sbCancel.Size = new Size(75, 23);
            sbCancel.TabIndex = 7;
            sbCancel.Text = "Відміна";

            // gridControl1
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.Location = new Point(0, 29);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new Size(432, 163);
            gridControl1.TabIndex = 3;
            gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });
            gridControl1.DoubleClick += GridView1DoubleClick;

            // gridView1
            gridView1.Appearance.HeaderPanel.Options.UseTextOptions = true;
            gridView1.Appearance.HeaderPanel.TextOptions.HAlignment = HorzAlignment.Center;
            gridView1.Columns.AddRange(new[] { gcDeviceName, gcUIDCard, gcNameOrganization });
            gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            gridView1.GridControl = gridControl1;
            gridView1.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.AllowIncrementalSearch = true;
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsCustomization.AllowGroup = false;
            gridView1.OptionsMenu.EnableColumnMenu = false;
            gridView1.OptionsMenu.EnableFooterMenu = false;
            gridView1.OptionsMenu.EnableGroupPanelMenu = false;
            gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsSelection.UseIndicatorForSelection = false;
            gridView1.OptionsView.AutoCalcPreviewLineCount = true;
            gridView1.OptionsView.EnableAppearanceEvenRow = true;
            gridView1.OptionsView.EnableAppearanceOddRow = true;
            gridView1.OptionsView.ShowDetailButtons = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsView.ShowIndicator = false;

            // gcDeviceName
            gcDeviceName.AppearanceHeader.Options.UseTextOptions = true;
            gcDeviceName.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            gcDeviceName.Caption = "Назва пристрою";
            gcDeviceName.FieldName = "DeviceName";
            gcDeviceName.Name = "gcDeviceName";
            gcDeviceName.Visible = true;
            gcDeviceName.VisibleIndex = 2;
            gcDeviceName.Width = 130;

            // gcUIDCard
            gcUIDCard.AppearanceHeader.Options.UseTextOptions = true;
            gcUIDCard.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            gcUIDCard.Caption = "UID НКІ";
            gcUIDCard.FieldName = "UIDCard";
            gcUIDCard.Name = "gcUIDCard";
            gcUIDCard.Visible = true;
            gcUIDCard.VisibleIndex = 1;
            gcUIDCard.Width = 141;

            // gcNameOrganization
            gcNameOrganization.AppearanceHeader.Options.UseTextOptions = true;
            gcNameOrganization.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            gcNameOrganization.Caption = "Сертифікат користувача";
            gcNameOrganization.FieldName = "NameOrganization";
            gcNameOrganization.Name = "gcNameOrganization";
            gcNameOrganization.Visible = true;
            gcNameOrganization.VisibleIndex = 0;
            gcNameOrganization.Width = 158;

            // ChoiceOfActiveCards
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(432, 235);
            Controls.Add(gridControl1);
            Controls.Add(panelControl2);
            Controls.Add(panelControl1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "ChoiceOfActiveCards";
            ShowInTaskbar = true;
            Text = "";
            FormClosing += ChoiceOfActiveCardsFormClosing;
            Load += ChoiceOfActiveCardsLoad;
            KeyDown += ChoiceOfActiveCardsKeyDown;
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            panelControl1.PerformLayout();
            ((ISupportInitialize)tePin.Properties).EndInit();
            ((ISupportInitialize)panelControl2).EndInit();
            panelControl2.ResumeLayout(false);
            ((ISupportInitialize)gridControl1).EndInit();
            ((ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}
