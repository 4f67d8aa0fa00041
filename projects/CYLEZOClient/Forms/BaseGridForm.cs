using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;
using CYLEZO.Options;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using CYLEZO.Client.GridUtils;
using Exception = System.Exception;

namespace CYLEZO.Client.Forms
{
    public class BaseGridForm : AuthorBaseForm
    {
        /// <summary>
        /// Пункт головного меню - пошук
        /// </summary>
        protected const string MenuItemSearch = "SEARCH";
        /// <summary>
        /// Пункт головного меню - оновлення даних
        /// </summary>
        protected const string MenuItemRefresh = "REFRESH";
        /// <summary>
        /// Пункт головного меню - перегляд додаткової інформації
        /// </summary>
        protected const string MenuItemPreview = "PREVIEW_FILED";
        /// <summary>
        /// Пункт головного меню - редагування
        /// </summary>
        protected const string MenuItemEdit = "EDIT";
        /// <summary>
        /// Пункт головного меню - додавання
        /// </summary>
        protected const string MenuItemAdd = "ADD";
        /// <summary>
        /// Пункт головного меню - видалення
        /// </summary>
        protected const string MenuItemDelete = "DELETE";
        /// <summary>
        /// Контекстне головне меню
        /// </summary>
        protected readonly GridContextPopupMenu gridContextMenu;
        /// <summary>
        /// Основний контрол для відображення даних
        /// </summary>
        private GridControl gridControl;
        /// <summary>
        /// Основний грід на формі
        /// </summary>
        private GridView mainGridView;

        private readonly BackgroundWorker dataSourceWorker;
        /// <summary>
        /// Хеш код ідентифікатора форми
        /// </summary>
        protected readonly int hashCode;

        private int focusedRowHandle;
        /// <summary>
        /// Колонка грида, яка містить ключ рядка
        /// </summary>
        protected GridColumn BookMarkColumn;
        /// <summary>
        /// Метод виклика після того як обрано рядки грида (в модальному режимі)
        /// </summary>
        public Func<object, bool> RowsIsSelectedEvent;
        /// <summary>
        /// Режим вибору запису з реєстру
        /// </summary>
        protected bool IsRecordSelectionMode = false;
        /// <summary>
        /// Шлях до файлу з розкладом гріда
        /// </summary>
        private readonly string layoutSettingsFilePath;
        /// <summary>
        /// Об"єкт конекстного головного меню
        /// </summary>
        private readonly BarManager barManager;
        /// <summary>
        /// Об"єкт лок для потоку з формою
        /// </summary>
        private readonly object objLock = new object();
        /// <summary>
        /// Дозволено вибір кількох рядків грида
        /// </summary>
        protected bool IsMultySelect = true;

        private IContainer components = null;
        
        protected GridControl GridControl
        {
            set
            {
                gridControl = value;
                if (gridControl == null)
                    throw new NullReferenceException("GridControl wasn't properly initialized");

                // Styling and the shared menu manager are applied before the view is cast, so they
                // reach the main view even when it is not a GridView.
                gridControl.MainView.SetDefaultStyleGridView();
                gridControl.MenuManager = DefaultStyleGridView.MainBarManadger;

                gridControl.MouseClick += GridControlMouseClick;
                gridControl.KeyDown += GridControlKeyDown;
                gridControl.DoubleClick += GridControlDoubleClick;
                gridControl.LostFocus += GridControlLostFocus;

                mainGridView = gridControl.MainView as GridView;
                if (mainGridView == null)
                    throw new NullReferenceException("GridControl doesn't have proper grid view");
                mainGridView.CustomDrawRowPreview += GridViewCustomDrawRowPreview;
                mainGridView.CalcPreviewText += BaseGridForm_CalcPreviewText;
                mainGridView.FocusedRowChanged += GridViewFocusedRowChanged;
                // This check runs after the handlers are attached, so a subclass must set
                // BookMarkColumn before it assigns GridControl.
                if (BookMarkColumn == null)
                    throw new ArgumentNullException("BookMarkColumn", "Не вказано колонку, яка містить дані про ключ рядка");
            }
        }

        private void GridViewFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // Negative handles are group rows or no focused row, so the menu state is recomputed
            // only when a data row takes focus.
            if (e.FocusedRowHandle >= 0)
                GridContextMenuPopup(gridContextMenu, null); 
          
        }

        private void BaseGridForm_CalcPreviewText(object sender, CalcPreviewTextEventArgs e)
        {
           // An empty preview is left alone so that rows with no extra text do not show a bare
           // label.
           if (string.IsNullOrEmpty(e.PreviewText)) return;
           e.PreviewText = "Додаткова інформація : " + e.PreviewText;

        }
 
        protected virtual void GridViewCustomDrawRowPreview(object sender, RowObjectCustomDrawEventArgs e)
        {
        }

        private void GridControlLostFocus(object sender, EventArgs e)
        {
            gridContextMenu.HidePopup();
        }

        public GridContextPopupMenu GridContextMenu
        {
            get { return gridContextMenu; }
        }

        /// <summary>
        /// Хеш необхідний для логіки визначення який з документів використовується, чи ні
        /// </summary>
        public int HashCode
        {
            get { return hashCode; }
        }
 
        protected string PreViewField
        {
            set 
            {
                mainGridView.PreviewFieldName = value;
                if (!gridContextMenu.Contains(MenuItemPreview))
                    gridContextMenu.AddGridContextItem(MenuItemPreview, "Додаткова інформація", false, PreviewMenuItemClick);
             }
        }

       
        private void GridControlKeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations are passed through untouched, so Alt+Enter never counts as a
            // selection.
            if (gridContextMenu == null || e.Modifiers == Keys.Alt) 
                return;
            if (e.KeyCode == Keys.Return)
               ReactionOnSelectRows();
        }

        private void GridControlDoubleClick(object sender, EventArgs e)
        {
            var exDoubleClick = e as DXMouseEventArgs;
            if (exDoubleClick == null) 
                return;
            var ghit = mainGridView.CalcHitInfo(exDoubleClick.Location);
            // A double click only acts on a data cell. Headers, empty space, an empty grid, group
            // rows and multi-row selections are ignored.
            if (!ghit.InRow || ghit.InColumn || mainGridView.RowCount == 0) 
                return;
            if (mainGridView.IsGroupRow(mainGridView.FocusedRowHandle) || mainGridView.GetSelectedRows().Length > 1) 
                return;

            if (IsRecordSelectionMode)
                ReactionOnSelectRows();
            else{
                // When preview is the default command, the check state is flipped first, because
                // PreviewMenuItemClick reads Checked to decide whether to show the preview.
                if (gridContextMenu.DefaultCommand.Equals(MenuItemPreview))
                {
                    var browsBar = gridContextMenu[MenuItemPreview].BarRealButtonItem as BarCheckItem;
                    if (!string.IsNullOrEmpty(mainGridView.PreviewFieldName) && browsBar != null)
                        browsBar.Checked = !browsBar.Checked; 
                }
                // This runs whatever command is currently the menu default. It assumes that
                // command is registered in the menu.
                gridContextMenu[gridContextMenu.DefaultCommand].ItemAction.Invoke();
            }
                
        }

        private void ReactionOnSelectRows()
        {
            // Enter and double click both land here, but a selection only happens in dialog mode.
            if (!IsRecordSelectionMode)
                return;
             
            try
            {
                var focusRow = mainGridView.GetFocusedRow();
                if (focusRow == null || RowsIsSelectedEvent == null)
                    return;
                // The callback can veto the selection. The form stays open unless it returns true.
                if (!RowsIsSelectedEvent(focusRow))
                    return;
                DialogResult = DialogResult.OK;
                // DialogResult is set before Close so that the caller of ShowDialog receives OK.
                Close();
            }
            catch (Exception exc)
            {
                XtraMessageBox.Show(exc.Message, "Помилка вибору", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
 
        private static int sequnceHashCodeForms = 1;

        /// <summary>
        /// Закриваємий список доступних пунктів головного меню, які стосуються роботи із пустим реєстром
        /// </summary>
        private readonly string[] standartMenuItemsEmptyDataSource = 
        {
            MenuItemAdd,
            MenuItemRefresh
        };

        /// <summary>
        /// Різномаїття пунктів головного меню, які стосуються роботи із реєстром
        /// </summary>
        private readonly string[] standartMenuItems =
        {
            MenuItemAdd,
            MenuItemEdit,
            MenuItemDelete,
            MenuItemPreview,
            MenuItemSearch,
            MenuItemRefresh
        };
        /// <summary>
        /// Конструктор за замовчуванням
        /// </summary>
        protected BaseGridForm(){}
        /// <summary>
        /// Індивідуальний конструктор
        /// </summary>
        /// <param name="barManager"></param>
        protected BaseGridForm(BarManager barManager)
        {
            InitializeComponent();
            // Each form type keeps its grid layout in its own XML file next to the executable,
            // named after the runtime class, so two subclasses never share a layout file.
            layoutSettingsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetType().Name) + ".xml";
            components = new Container();
            this.barManager = barManager ?? new BarManager(components);
            this.barManager.Images = IconContextMenu;
            this.barManager.Form = this;
            this.barManager.ShortcutItemClick += _barManager_ShortcutItemClick;
            gridContextMenu = new GridContextPopupMenu(this.barManager);
            gridContextMenu.Popup += GridContextMenuPopup;
            gridContextMenu.AddGridContextItem(MenuItemAdd, "Додавання", MenuItemIcon.Add, AddMenuItemClick, new ContextBarShortCut(Keys.Insert, true));
            gridContextMenu.AddGridContextItem(MenuItemEdit, "Редагування", MenuItemIcon.Edit, EditMenuItemClick, new ContextBarShortCut(Keys.F4, true));
            gridContextMenu.AddGridContextItem(MenuItemDelete, "Видалення", MenuItemIcon.Remove, DeleteMenuItemClick, new ContextBarShortCut(Keys.Delete, true));
            gridContextMenu.AddGridContextItem(MenuItemSearch, "Пошук", MenuItemIcon.Find, SearchMenuItemClick, new ContextBarShortCut(Keys.F3, true));
            gridContextMenu.AddGridContextItem(MenuItemRefresh, "Оновлення", MenuItemIcon.Refresh, RefreshMenuItemClick, new ContextBarShortCut(Keys.F5, true));

            // The lock covers the read-and-increment of the static counter, so forms built on
            // different threads get distinct ids; the first form gets 1, the next 2, and so on.
            lock (objLock)
                hashCode = sequnceHashCodeForms++;

            Deactivate += BaseGridFormDeactivate;

            // Starts as Cancel so that closing the window any way other than a confirmed selection
            // reports Cancel to the caller of a dialog.
            DialogResult = DialogResult.Cancel;
            //Ініціалізація загальних об"єктів для потоку з формою
            dataSourceWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            dataSourceWorker.DoWork += DataSourceWorkerOnDoWork;
            dataSourceWorker.RunWorkerCompleted += DataSourceWorkerOnCompleted;

            
        }

        void _barManager_ShortcutItemClick(object sender, ShortcutItemClickEventArgs e)
        {
            // A disabled item is also blocked through its shortcut key, not only through the
            // mouse.
            if (!e.Item.Enabled)
                e.Cancel = true;
        }
        /// <summary>
        /// Заповнення грида в окремому потоці
        /// </summary>
        public void FillDataAsync()
        {
            // The focused handle is remembered before loading, so the same position can be focused
            // again once the new data source is bound.
            focusedRowHandle = mainGridView.FocusedRowHandle;
            // A load that is already running is not restarted, and a second request made during it
            // is dropped rather than queued.
            if (!dataSourceWorker.IsBusy)
                dataSourceWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Подія поведінки після закінчення роботи потоку - обробка помилки, якщо вона відбулась
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="runWorkerCompletedEventArgs"></param>
        private void DataSourceWorkerOnCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // The cursor is reset first, so it returns to normal even when loading fails.
            ThreadSafeActionInvoker(() => Cursor = Cursors.Default);
            if (runWorkerCompletedEventArgs.Error != null)
            {
                MessageBox.Show(runWorkerCompletedEventArgs.Error.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A failed load closes the form instead of leaving an empty list on screen.
                Close();
            }
            else
            {
                gridControl.DataSource = runWorkerCompletedEventArgs.Result;
                SelectRow(focusedRowHandle);
            }
        }
        /// <summary>
        /// Обробник події роботи потоку з формою - виведення покажчика в режим "очікування данних"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="doWorkEventArgs"></param>
        private void DataSourceWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // DoWork runs on a worker thread, so the cursor change has to be marshalled to the UI
            // thread.
            ThreadSafeActionInvoker(() => Cursor = Cursors.WaitCursor);
            // Whatever GetDataSource returns, including null, becomes the grid's data source once
            // the worker completes.
            doWorkEventArgs.Result = GetDataSource();
        }
        /// <summary>
        /// Обробник події вибрану пункту головного меню Додати
        /// </summary>
        protected virtual void AddMenuItemClick() 
        {
          
        }

        /// <summary>
        /// Обробник події вибрану пункту головного меню Редагувати
        /// </summary>
        protected virtual void EditMenuItemClick()
        {
           
        }


        /// <summary>
        /// Обробник події вибрану пункту головного меню Видалити
        /// </summary>
        protected virtual void DeleteMenuItemClick()
        {
          
        }




        /// <summary>
        /// Видалення виділених рядків реєстру після підтвердження: для кожного рядка спочатку
        /// перевірка (її виняток - причина, з якої рядок не видаляється), потім видалення на сервері,
        /// який повідомляє реєстри про зміну. "{0}" у питанні про один рядок - назва рядка.
        /// </summary>
        protected void DeleteRowsFromGrid<T>(string questionOne, string questionMany, string caption,
                                             Action<int> deleteAction, Action<int> checkBeforeDelete = null) where T : class, IPrimaryKey
        {
            var rows = mainGridView.GetSelectedRows().Select(mainGridView.GetRow).OfType<T>().ToList();
            if (rows.Count == 0)
                return;
            string question = rows.Count == 1 ? string.Format(questionOne, mainGridView.GetRowName(rows[0])) : questionMany;
            if (XtraMessageBox.Show(this, question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            foreach (T row in rows)
            {
                try
                {
                    if (checkBeforeDelete != null)
                        checkBeforeDelete(row.Id);
                    deleteAction(row.Id);
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Обробник події вибрання пункту головного меню Пошук
        /// </summary>
        private void SearchMenuItemClick()
        {
            mainGridView.ShowFindPanel();
        }
 
        /// <summary>
        /// Подія показу додаткової інформації в гріді
        /// </summary>
        private void PreviewMenuItemClick()
        {
            BarCheckItem browsPreview = gridContextMenu[MenuItemPreview].BarRealButtonItem as BarCheckItem;  
            if (!string.IsNullOrEmpty(mainGridView.PreviewFieldName) && browsPreview != null)
                mainGridView.OptionsView.ShowPreview = browsPreview.Checked;
        }
        /// <summary>
        /// Реакція на клік - оновлення даних в гріді
        /// </summary>
        private void RefreshMenuItemClick()
        {
            // The focused row's key is read as display text. A value that does not parse, or no
            // focused row, gives 0, which RestoreByRowId treats as nothing to restore.
            string bookmarkId = mainGridView.GetFocusedRowCellDisplayText(BookMarkColumn);
            int realBookmarkId;
            int.TryParse(bookmarkId, out realBookmarkId);
            UpdateList(new EventChangeDataOnServerParams
                {
                    ModeModification = ModeModification.List,
                    IdUser = HighUsageClientVariable.UserId,
                    Id = realBookmarkId
                });
        }

        /// <summary>
        /// Реакція на деактивацію фрми
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseGridFormDeactivate(object sender, EventArgs e)
        {
            gridContextMenu.HidePopup();
        }

        private void GridControlMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                gridContextMenu.ShowPopup(Cursor.Position);
            else gridContextMenu.HidePopup();
        }

        /// <summary>
        /// Реакція на показ головного меню
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void GridContextMenuPopup(object sender, EventArgs e)
        {
            if (!(sender is GridContextPopupMenu menu))
                return;

            var isDataSourceIsFull = mainGridView.RowCount > 0;
            // With an empty list only Add and Refresh are enabled. With rows, all the standard
            // items that the menu contains are enabled.
            string[] includeStandartMenuItems = isDataSourceIsFull ? standartMenuItems : standartMenuItemsEmptyDataSource;
            // All items are first set by the row count, then the standard ones are re-enabled, so
            // any extra item added by a subclass is disabled while the list is empty.
            menu.EnableContextMenuItems(isDataSourceIsFull);
            foreach (string standartItem in includeStandartMenuItems.Where(menu.Contains))
                menu[standartItem].Enabled = true;

          
        }

        private void RestoreByRowId(int bookmarkId)
        {
            if (bookmarkId == 0)
                return;
            // Looks up the row by key value starting at handle 0. If the key is not found,
            // SelectRow receives an invalid handle and does nothing.
            int rowHandle = mainGridView.LocateByValue(0, BookMarkColumn, bookmarkId);
            SelectRow(rowHandle);
        }

        /// <summary>
        /// Виділити рядок в реєстрі
        /// </summary>
        /// <param name="rowHandle"></param>
        private void SelectRow(int rowHandle)
        {
            // The handle can be stale after a reload, for example when the list has shrunk, so
            // invalid handles are skipped.
            if (!mainGridView.IsValidRowHandle(rowHandle))
                return;
            ThreadSafeActionInvoker(() =>
            {
                mainGridView.FocusedRowHandle = rowHandle;
                // Any previous multi-selection is cleared, so only the restored row stays
                // selected.
                if (mainGridView.SelectedRowsCount > 0)
                    mainGridView.ClearSelection();
                mainGridView.SelectRow(rowHandle);
            });
        }

        /// <summary>
        /// Для перевизначення - повертає дані
        /// </summary>
        protected virtual IEnumerable<IPrimaryKey> GetDataSource()
        {
            return null;
        }

        protected virtual bool OnSaveBussinesObject(params object[] bussinesObject)
        {
            return false;
        }

        protected virtual IPrimaryKey GetObjectForUpdate(int objectId)
        {
            return null;
        }

        /// <summary>
        /// Обробник події реакції на дії в основній формі, прив"язека до таблиці. 
        /// В дочірніх класах потрібно перевизначити
        /// </summary>
        /// <param name="changeDataParams">параметри дій - можливе переопреділення в дочірніх класах </param>
        public virtual void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
        }

        /// <summary>
        /// Обробник події реакції на дії в основній формі
        /// </summary>
        /// <typeparam name="T">тип об"єкту</typeparam>
        /// <param name="changeDataParams">параметри дій</param>
        protected void UpdateList<T>(EventChangeDataOnServerParams changeDataParams) where T : class, IPrimaryKey
        {
            // View changes nothing, and a list that has not been loaded yet has nothing to patch.
            if (changeDataParams.ModeModification == ModeModification.View
                || gridControl.DataSource == null)
                return;
            // Incremental updates only work when the data source is a List<T>. Any other source
            // type throws.
            var currentDataList = gridControl.DataSource as List<T>;
            if (currentDataList == null)
                throw new Exception(changeDataParams.ModeModification.GetEnumDescription() + " даних: джерело реєстру не визначено");
            ModeModification currentModeModification = changeDataParams.ModeModification;
            T needUpdateObject = null;
            int currentId = 0;
            switch (changeDataParams.ModeModification)
            {
                case ModeModification.List:
                    // List mode empties the bound list and reloads it in the background. It then
                    // returns early, because the mode stays List.
                    ThreadSafeActionInvoker(() =>
                        {
                            currentDataList.Clear();
                            FillDataAsync();

                        });
                    break;
                case ModeModification.Delete:
                    // SingleOrDefault throws if two rows share the same Id.
                    needUpdateObject = currentDataList.SingleOrDefault(obj => obj.Id == changeDataParams.Id);
                    break;
                case ModeModification.Add:
                    currentId = changeDataParams.Id;
                    needUpdateObject = (T)GetObjectForUpdate(changeDataParams.Id);

                    break;
                case ModeModification.Edit:
                    currentId = changeDataParams.Id;
                    needUpdateObject = (T)GetObjectForUpdate(changeDataParams.Id);
                    // When the server no longer returns an edited object, the edit is treated as a
                    // removal of the local copy, if one exists.
                    if (needUpdateObject == null)
                    {
                        T deletedObject = currentDataList.SingleOrDefault(obj => obj.Id == changeDataParams.Id);
                        if (deletedObject != null)
                        {
                            needUpdateObject = deletedObject;
                            currentModeModification = ModeModification.Delete;
                        }
                    }
                    else
                    {
                        T needAddObject = currentDataList.SingleOrDefault(obj => obj.Id == changeDataParams.Id);
                        //Об"єкт не знайдено на кліенті - додаємо нове значення
                        currentModeModification = needAddObject == null ? ModeModification.Add : ModeModification.Edit;
                    }
                    break;
            }
            //Об"єкт не знайдено на кліенті або вже не видиний в реєстрі
            if (needUpdateObject == null
                || currentModeModification == ModeModification.List)
                return;
            // The bound list raises no change notice, so the grid is refreshed after the change.
            ThreadSafeActionInvoker(() =>
            {
                UpdateGridViewSource(currentModeModification, needUpdateObject, currentDataList);
                mainGridView.RefreshData();
            });
            //Відновлюємо виділення тільки якщо данні зміненні поточним юзером
            if (changeDataParams.IdUser == HighUsageClientVariable.UserId)
                RestoreByRowId(currentId);
        }

       

        /// <summary>
        /// Оновлення гріда після операцій з даними
        /// </summary>
        ///<typeparam name="T"></typeparam>
        /// <param name="modificationMode">операція над об"єктом</param>
        /// <param name="updateObject">Об"єкт що оновлейтся</param>
        /// <param name="gridDataSource">Сирс даних</param>
        private void UpdateGridViewSource<T>(ModeModification modificationMode, T updateObject, List<T> gridDataSource) where T : IPrimaryKey
        {
            switch (modificationMode)
            {
                case ModeModification.Add:
                    // Any existing row with the same Id is removed first, so a repeated Add never
                    // leaves duplicate rows.
                    gridDataSource.RemoveAll(item=>item.Id == updateObject.Id);
                    gridDataSource.Add(updateObject);
                    break;
                case ModeModification.Delete:
                    gridDataSource.RemoveAll(item => item.Id == updateObject.Id);
                    break;
                case ModeModification.Edit:
                    // Replacing the row at the same index keeps its place in the list; for
                    // example, index 3 stays at index 3.
                    var editPosition = gridDataSource.FindIndex(elem =>elem.Id==updateObject.Id);
                    // The row must be present here. An index of -1 would make RemoveAt throw.
                    gridDataSource.RemoveAt(editPosition);
                    gridDataSource.Insert(editPosition, updateObject);
                    break;
            }
        }

        /// <summary>
        /// Оновлення гріда після зміни кольорової схеми в настроюваннях клієнта
        /// </summary>
        /// <param name="clientOptions"></param>
        public void RefreshClientOptions(ClientOptions clientOptions)
        {
            foreach (StyleFormatCondition formatCondition in mainGridView.FormatConditions)
            {
                if (!(formatCondition.Value1 is TransportStatus)) 
                    continue;
                // Each transport status colour is read from the ClientOptions property named like
                // the status; an aliased status may print as another of its names, so the names
                // are compared by value.
                formatCondition.Appearance.ForeColor = (Color) clientOptions.GetType().GetProperties()
                    .Single(p => p.PropertyType == typeof(Color) && Enum.Parse(typeof(TransportStatus), p.Name).Equals(formatCondition.Value1))
                    .GetValue(clientOptions, null);
            }
            
        }

        protected void AddRowStyle(object value, Color color, GridColumn column, GridView gridView)
        {
            AddRowStyle(value, color, column, gridView, FontStyle.Regular);
        }

        protected void AddRowStyle(object value, Color color, GridColumn column, GridView gridView, FontStyle fontStyle)
        {
            var rowStyle = new StyleFormatCondition
            {
                Column = column,
                ApplyToRow = true,
                Condition = FormatConditionEnum.Equal
            };
            rowStyle.Appearance.ForeColor = color;
            rowStyle.Appearance.Options.UseForeColor = true;
            rowStyle.Value1 = value;
            rowStyle.Appearance.Options.UseFont = true;
            // The font is rebuilt from the condition's current family and size, with only the
            // style changed.
            rowStyle.Appearance.Font = new Font(rowStyle.Appearance.Font.FontFamily, rowStyle.Appearance.Font.Size, fontStyle);
            gridView.FormatConditions.Add(rowStyle);
        }

        protected void AddRowStyles(ClientOptions clientOptions, GridColumn column, GridView gridView)
        {
            // One style per transport status that ClientOptions keeps a colour for (the property is
            // named like the status); statuses without a colour get none.
            foreach (var styleProperty in clientOptions.GetType().GetProperties().Where(p => p.PropertyType == typeof(Color)))
                AddRowStyle(
                    Enum.Parse(typeof(TransportStatus), styleProperty.Name),
                    (Color)styleProperty.GetValue(clientOptions, null),
                    column, gridView, FontStyle.Regular);
        }

        private void BaseGridFormLoad(object sender, EventArgs e)
        {
            if (gridControl == null) 
                return;
            // The saved layout is applied only if a file exists. The first run uses the designer
            // layout.
            if (File.Exists(layoutSettingsFilePath))
                mainGridView.RestoreLayoutFromXml(layoutSettingsFilePath);
            mainGridView.OptionsSelection.MultiSelect = IsMultySelect;
            // With no rows loaded, the menu is narrowed straight away to the items that work on an
            // empty list.
            if(mainGridView.RowCount==0)
                GridContextMenuPopup(gridContextMenu, null);

        }

        private void BaseGridForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The layout is saved on every close, including a close caused by a failed load.
            mainGridView.SaveLayoutToXml(layoutSettingsFilePath);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
           
            ClientSize = new Size(719, 283);
            Name = "BaseGridForm";
            Text = "BaseGridForm";
            FormClosing += BaseGridForm_FormClosing;
            Load += BaseGridFormLoad;

            ResumeLayout(false);
        }

        #endregion
 
        private int GetBookmarkKey<T>(int id) where T:class,IPrimaryKey
        {
            // Negative handles are returned as they are. For a data row the handle becomes the
            // record's Id, and a row that is not of type T gives 0.
            int fundedBookMarkColumn = id < 0 ? id : (mainGridView.GetRow(id) as T)?.Id ?? 0;
            return fundedBookMarkColumn;
        }

        private static bool IsInModifyMode<T>(int id) where T : class, IPrimaryKey => id > 0;
    }

}
