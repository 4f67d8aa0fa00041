/*
 * Main MDI window of the client. The constructor builds the designer controls, binds an empty log
 * list, opens the duplex WCF client and stores server parameters and a new session id in shared
 * static variables, then wires the UI handlers. On Load it asks the server for organizations and
 * the database mode, runs the card authentication loop, builds the tab context menu for crippled
 * or archive mode, and starts the GridUpdateManager. That manager's events refresh open registry
 * tabs, append rows to the docked log grid, push client options or close the window. Registry tabs
 * open once per form type through ShowChildMdiForm, are tracked by HashCode in
 * ListFormsForRefresh, and are mirrored by the Down state of their menu buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraNavBar;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Filter;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data.Find;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using System.Collections;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraTabbedMdi;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using CYLEZO.BussinesService;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using System.ServiceModel;
using System.Reflection;

namespace CYLEZO.Client.Forms
{
    /// <summary>
    /// Класс, который представляет из себя тип, описывающий поведение главного
    /// окна приложения. Наследуется от класса AuthorBaseForm.
    /// </summary>
    public sealed partial class MainForm : AuthorBaseForm
    {

        #region Поля/свойства
        

        /// <summary>
        /// Константа, определяющая имя элемента контекстного меню - режим просмотра "Экран предпросмотра над строками"
        /// </summary>
        private const string MenuItemPreview = "PREVIEW";
        /// <summary>
        /// Константа, определяющая имя элемента контекстного меню - копировать текст ошибки
        /// </summary>
        private const string MenuItemCopyErrorText = "COPY_ERROR_TEXT";
        /// <summary>
        /// Имя программы, выводимое в заголовке формы
        /// </summary>
        private readonly string nameProgram;
        /// <summary>
        /// Клиент для связи с главныс серверным сервисом.
        /// </summary>
        private MainInstanceClient mainInstanceclient;

        /// <summary>
        /// Клиент для связи с обратными вызовами серверных сервисов.
        /// </summary>
        private CallbackClient callBackclient;
        
        /// <summary>
        /// Контекстное меню для грида журнала.
        /// </summary>
        private GridContextPopupMenu gridContextMenuLog;

        /// <summary>
        /// Контекстное меню главной формы
        /// </summary>
        private PopupMenu gridContextMenuReg;

        /// <summary>
        /// Словарь, который содержит ссылки на кнопки управления дочерними формами, используемый для возможности программной
        /// установки состояния кнопок в зависимости от активной в данный момент дочерней формы
        /// </summary>
        private readonly Dictionary<Type, BarButtonItem> gridMenuItems = new Dictionary<Type, BarButtonItem>(); 
        #endregion //Поля/свойства

        #region Конструкторы
        
        /// <summary>
        /// Конструктор по умолчанию. Устанавливает необходимые опции на главной
        /// форме для её корректного поведения.
        /// </summary>
        public MainForm()
        {
            // The order of the steps matters. InitializeComponent creates the controls that
            // InitData and InitializeUI use, and InitWcf fills the server variables that Load
            // needs. An exception from any step is only shown in a message box, so the steps after
            // it are skipped but the form is still constructed.
            try
            {
                InitializeComponent();

                // The grid is bound to a List<LogMagazineView>. UpdateGridViewLogList later
                // appends to this same list, so if the data source were replaced by another type,
                // incoming log records would be dropped silently.
                InitData();

                // Must run before Load, because AuthenticationUser and the update manager rely on
                // the session id and on the clients created here. On a connection failure InitWcf
                // shows a message and ends the process instead of throwing.
                InitWcf();

                InitializeUI();

                // nameProgram is the base of the window title. MdiChildActivate prefixes the
                // active tab's name with it, and PageRemoved restores it once the last tab closes.
                nameProgram = "СПЕД";
                Text = nameProgram;
                // This is a static DevExpress default, so it makes server-mode string comparisons
                // case-insensitive for every grid in the process, including those in child forms,
                // not only for the log grid.
                DevExpress.Data.Helpers.ServerModeCore.DefaultForceCaseInsensitiveForAnySource = true;
            }
            catch (Exception ex)
            {
                // Only reports the error to the user. The form is still returned to the caller
                // with whatever was initialised before the failing step.
                XtraMessageBox.Show(ex.Message, "Ініціалізація головної форми", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion Конструкторы

        #region Методы
        /// <summary>
        /// Инициализация свойств пользовательского интерфейса
        /// </summary>
        private void InitializeUI()
        {
            // Filled from ClientOptions.LoadConfig below. Only its StyleName is used here, to set
            // the application-wide skin.
            ClientOptions coptions;

            // Устанавливаем необходимые свойства главной формы.
            ShowInTaskbar = MinimizeBox = MaximizeBox = true;
            // Together with the line above, this keeps the main window resizable, minimisable and
            // visible in the taskbar.
            FormBorderStyle = FormBorderStyle.Sizable;

            // The shared grid styling helper is given this form's bar manager, and then it styles
            // the docked log view. Child grids are styled by the same helper elsewhere.
            DefaultStyleGridView.MainBarManadger = barManager1;
            DefaultStyleGridView.SetDefaultStyleGridView(gridViewLog);
            // Загрузка конфигурации из файла
            coptions = ClientOptions.LoadConfig();
            // Выставляем скин по умолчанию
            UserLookAndFeel.Default.SkinName = coptions.StyleName;

            // Устанавливаем необходимые обработчики для событий главной формы.
            Deactivate += MainForm_Deactivate;
            // The LocationChanged, SizeChanged and Deactivate handlers all hide the active child's
            // grid context menu, so the popup does not stay at its old screen position after the
            // window moves, resizes or loses focus.
            LocationChanged += MainForm_LocationChanged;
            SizeChanged += MainForm_SizeChanged;
            // When a tab is closed, the window title is reset, the form is unregistered from
            // ListFormsForRefresh, and its menu button is released.
            xtraTabbedMdiManager.PageRemoved += XtraTabbedMdiManagerPageRemoved;
            
            //Формат для перечислений
            cTypeLog.DisplayFormat.Format = new EnumDataFormatter();
            
            //Окрашиваем человечков из логов
            AddRowStyle(new []{TypeLogMessage.UserAction,TypeLogMessage.UserError}, Color.Blue);
            // AddRowStyle adds one whole-row format condition per message type. User action and
            // user error rows turn blue, while action errors, system errors and access denials
            // turn red. All other types keep the default colour.
            AddRowStyle(new []{ TypeLogMessage.ActionError, TypeLogMessage.SystemError,TypeLogMessage.UserAccessDenied}, Color.Red);
            
            //Устанавливаем иконки
            barManager1.Images = IconContextMenu;
            // barManager1.Images is assigned before the log context menu is created on the same
            // manager and before its items are added with their icons.
            gridContextMenuLog = new GridContextPopupMenu(barManager1);

            // The grid's built-in menus use barManager1. A right click opens the custom log menu
            // at the cursor, and losing focus closes it.
            gridControlLog.MenuManager = barManager1;
            gridControlLog.MouseClick += GridControlMouseClick;
            gridControlLog.LostFocus += GridControlLostFocus;

            //Добавляем в меню элементы используя инструмент кастомного добавления
            gridContextMenuLog.AddGridContextItem(MenuItemCopyErrorText, "Копіювати", MenuItemIcon.CopyTableCell, CopyErrorLogMenuItemClick, null);
            // This overload takes a bool and creates a check item. PreviewLogMenuItemClick reads
            // it back as a BarCheckItem and copies its Checked state to the view.
            gridContextMenuLog.AddGridContextItem(MenuItemPreview, "Розширене повідомлення", false, PreviewLogMenuItemClick);
           
            //Событие построения текста предпросмотра журнала
            ((GridView)gridControlLog.DefaultView).CalcPreviewText += BaseGridForm_CalcPreviewText;

            // gridContextMenuReg is not created here. It is built later, in CreateMenu during
            // Load, and a right mouse button on the tab area shows it.
            xtraTabbedMdiManager.MouseDown += xtraTabbedMdiManager_MouseDown;
        }

        /// <summary>
        /// Заполняет словарь для возможности привязки формы к кнопкам.
        /// </summary>
        private void AddGridMenuItems()
        {
            // Maps each registry form type to its designer menu button. ShowChildMdiForm sets Down
            // to true when a form of that type is shown, and PageRemoved and the
            // FormNotMustVisible path set it back to false. Dictionary.Add throws on a duplicate
            // key, so this method must be called only once; CreateMenu runs once, from Load.
            gridMenuItems.Add(typeof(DocumentCardGridForm), bbiDocumentCard);
            gridMenuItems.Add(typeof(CurrentUserDocumentCardGridForm), bbiMyDocumentCard);
            gridMenuItems.Add(typeof(SendOffDocumentsGridForm), bbiDocumentToSend);
            gridMenuItems.Add(typeof(SignedDocumentsGridForm), bbiSignedDocumentCard);
            gridMenuItems.Add(typeof(DeliveredDocumentsGridForm), bbiDeliveredDocuments);
            gridMenuItems.Add(typeof(UserRoleGridForm), bbiUserRoles);
            gridMenuItems.Add(typeof(OwnerDocumentTypeGridForm), bbiDocumentTypes);
        }

        /// <summary>
        /// Событие для потери фокуса на грид.
        /// </summary>
        private void GridControlLostFocus(object sender, EventArgs e)
        {
            // Closes the log popup when focus leaves the grid, so it does not outlive the grid
            // interaction.
            gridContextMenuLog.HidePopup();
        }

        /// <summary>
        /// Событие клика по гриду.
        /// </summary>
        private void GridControlMouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button opens the log menu, at the screen cursor position. Any other
            // button closes a menu that is already open.
            if (e.Button == MouseButtons.Right)
                this.gridContextMenuLog.ShowPopup(Cursor.Position);
            else
                gridContextMenuLog.HidePopup();
        }

        /// <summary>
        /// Событие клика по пункту меню "превью".
        /// </summary>
        private void PreviewLogMenuItemClick()
        {
            // DefaultView is gridViewLog, which the designer sets as MainView. The type check only
            // guards against another view type.
            var gv = gridControlLog.DefaultView as GridView;
            if (gv == null) return;  
            // The menu indexer looks up the wrapper by the PREVIEW name. The cast yields null if
            // that entry is not a check item, and then nothing is toggled.
            var itemPreview = gridContextMenuLog[MenuItemPreview].BarRealButtonItem as BarCheckItem;

            // Preview rows are only switched when the view has a preview field (the designer sets
            // DetailMessage). ShowPreview then follows the check state of the menu item.
            if(!string.IsNullOrEmpty(gv.PreviewFieldName) && itemPreview != null)
                gv.OptionsView.ShowPreview = itemPreview.Checked;
        }

        /// <summary>
        /// Событие для копирования текста ошибки.
        /// </summary>
        private void CopyErrorLogMenuItemClick()
        {
            // Works on the focused row of the log view. Nothing happens if there is no view, no
            // focused row, or the row is not a LogMagazineView.
            var gv = gridControlLog.DefaultView as GridView;
            if (gv == null) return;
            var focusedObject = gv.GetFocusedRow() as LogMagazineView;
            if (focusedObject == null) return;
            // Prefers the detail text. For example, a row with DetailMessage "" and Text "Timeout"
            // copies "Timeout", while a row with a non-empty DetailMessage copies that instead.
            Clipboard.SetText(!string.IsNullOrEmpty(focusedObject.DetailMessage) ? focusedObject.DetailMessage : focusedObject.Text);
        }

        /// <summary>
        /// Событие для формирования предпросмотра.
        /// </summary>
        private void BaseGridForm_CalcPreviewText(object sender, CalcPreviewTextEventArgs e)
        {
            // Rows without detail text keep an empty preview, so the label is added only where a
            // detail message exists. For example, "Timeout" becomes "Розширене повідомлення :
            // Timeout".
            if (string.IsNullOrEmpty(e.PreviewText)) return;
            e.PreviewText = "Розширене повідомлення : " + e.PreviewText;
        }

        /// <summary>
        /// Добавляет стиль для записей журнала.
        /// </summary>
        private void AddRowStyle(IEnumerable<TypeLogMessage> typeLogMessageArray, Color color)
        {
            // Each message type gets its own condition. Repeated calls add more conditions to
            // gridViewLog.FormatConditions and never replace earlier ones.
            foreach (TypeLogMessage typeLogMessage in typeLogMessageArray)
            {
                // The condition is an equality test on cTypeLog against the enum value. ApplyToRow
                // colours the whole row, and UseForeColor is needed for the colour to take effect.
                StyleFormatCondition condition = new StyleFormatCondition
                {
                    Column = cTypeLog,
                    Condition = FormatConditionEnum.Equal,
                    Appearance =
                    {
                        ForeColor = color,
                        Options =
                        {
                            UseForeColor = true
                        }
                    },
                    ApplyToRow = true,
                    Value1 = typeLogMessage
                };
                gridViewLog.FormatConditions.Add(condition);
            }
        }

        /// <summary>
        /// Создает главное меню.
        /// </summary>
        /// <param name="isCrippledMode">Признак битого режима.</param>
        /// <param name="isArchive">Признак архивного режима работы.</param>
        private void CreateMenu(bool isCrippledMode, bool isArchive)
        {
            // Builds the right-click menu for the tab area. It uses new bar items with the same
            // click handlers as the designer menu, so either route opens the same forms. These
            // items are plain buttons, while most designer items are check buttons.
            gridContextMenuReg = new PopupMenu(barManager1);
            
            var bbiOrganization = new BarButtonItem(barManager1, "Організації");
            var accessSubItem = new BarSubItem(barManager1, "Доступ");
            var bbiRoles = new BarButtonItem(barManager1, "Ролі користувачів");
            var bbiTypes = new BarButtonItem(barManager1, "Типи документів");
            accessSubItem.AddItems(new BarItem[] {bbiRoles, bbiTypes});
            var aboutSubItem = new BarSubItem(barManager1, "Довідка");
            var bbiAbout = new BarButtonItem(barManager1, "Про програму");
            var bbiSettings = new BarButtonItem(barManager1, "Налаштування");
            aboutSubItem.AddItems(new BarItem[] {bbiAbout, bbiSettings});
            var bbiLog = new BarButtonItem(barManager1, "Журнал");
            // The order of links here is Organizations, Access, Log, About. The documents submenu
            // is later inserted at index 2, before Log.
            gridContextMenuReg.AddItems(new BarItem[] {bbiOrganization, accessSubItem, bbiLog, aboutSubItem});

            bbiOrganization.ItemClick += bbiOrganization_ItemClick;
            bbiRoles.ItemClick += bbiUserRoles_ItemClick;
            bbiTypes.ItemClick += bbiDocumentTypes_ItemClick;
            bbiSettings.ItemClick += bbiOptions_ItemClick;
            bbiLog.ItemClick += bbiLog_ItemClick;
            bbiAbout.ItemClick += bbiAboutProgram_ItemClick;

            // Filled here, so ShowChildMdiForm finds no buttons to press until Load has reached
            // CreateMenu.
            AddGridMenuItems();

            // isCrippledMode is true when the organization list is empty. In that case the context
            // menu gets no documents submenu, and the designer "Документи" submenu is hidden.
            if (!isCrippledMode)
            {
                var barDocumentsSubMenu = new BarSubItem(barManager1, "Документи");
                var bbiAllDocuments = new BarButtonItem(barManager1, "Всі документи");
                bbiAllDocuments.ItemClick += bbiDocumentCard_ItemClick;
                barDocumentsSubMenu.AddItem(bbiAllDocuments);
                
                // isArchive is the negated result of IsDefaultDatabase. In non-archive mode the
                // full set of five document lists is offered.
                if (!isArchive)
                {
                    var bbiMyDocuments = new BarButtonItem(barManager1,"Мої документи");
                    var bbiForSigning = new BarButtonItem(barManager1, "Документи для відправки");
                    var bbiForConfirm = new BarButtonItem(barManager1, "Документи, передані для підпису");
                    var bbiSigned = new BarButtonItem(barManager1,"Підписані документи");

                    // Removes the single link added just above, so that "Всі документи" ends up
                    // last after the four new items and is not listed twice.
                    barDocumentsSubMenu.ClearLinks();
                    barDocumentsSubMenu.AddItems(new BarItem[] {bbiMyDocuments, bbiForSigning, bbiForConfirm, bbiSigned, bbiAllDocuments});
                    
                    bbiMyDocuments.ItemClick += bbiMyDocumentCard_ItemClick;
                    bbiForSigning.ItemClick += bbiDocumentToSend_ItemClick;
                    bbiForConfirm.ItemClick += bbiDeliveredDocuments_ItemClick;                    
                    bbiSigned.ItemClick += bbiSignedDocumentCard_ItemClick;
                }
                else
                {
                    //Если включается архивный режим работы, то скрываем все пункты меню кроме "Все документы"
                    var subMenu = barManager1.Bars[0].LinksPersistInfo.Cast<LinkPersistInfo>().First(link => link.Item.Name == barSubItem2.Name).Item as BarSubItem;
                    // If the designer submenu cannot be found as a BarSubItem, the method ends
                    // here, and the documents submenu is never inserted into the context menu.
                    if (subMenu == null)
                        return;
                    // Keeps only the designer link whose caption equals bbiDocumentCard's caption
                    // and removes the rest. ToList takes a snapshot first, so the collection is
                    // not changed while it is being enumerated.
                    subMenu.LinksPersistInfo.Cast<LinkPersistInfo>().Where(link => !link.Item.Caption.Equals(bbiDocumentCard.Caption)).ToList().ForEach(subMenu.LinksPersistInfo.Remove);
                }
                // ItemLinks[2] is the Log link, so the documents submenu appears between Access
                // and Log.
                gridContextMenuReg.InsertItem(gridContextMenuReg.ItemLinks[2], barDocumentsSubMenu);
            }
            else
            {
                // Never shows the designer documents submenu in crippled mode. The other designer
                // menus stay visible.
                barSubItem2.Visibility = BarItemVisibility.Never;
            }
        }

        /// <summary>
        /// Инициализирует необходимые для работы с WCF клиенты.
        /// </summary>
        private void InitWcf()
        {
            try
            {
                // The callback object is wrapped in an InstanceContext and handed to the duplex
                // MainInstanceClient, so server callbacks arrive on callBackclient.
                callBackclient = new CallbackClient();
                InstanceContext<IContractCallback> lcontext = new InstanceContext<IContractCallback>(callBackclient);
                mainInstanceclient = new MainInstanceClient(lcontext);

                // These four calls fill static variables that the rest of the client reads.
                // GenerateInstanceId provides the session id that is used in authentication,
                // service subscription, log checks and closing.
                HighUsageServerVariable.ProviderParams = mainInstanceclient.GetCryptoProviderParams();
                HighUsageServerVariable.AdressServices = mainInstanceclient.GetComponent();
                HighUsageClientVariable.CurrentSessionId = mainInstanceclient.GenerateInstanceId();
                HighUsageServerVariable.TransportChannels = mainInstanceclient.GetTransportChannels();

                // If the duplex channel faults, InnerChannelFaulted rebuilds both clients and
                // restores the event subscriptions for the existing session.
                mainInstanceclient.InnerDuplexChannel.Faulted += InnerChannelFaulted;
            }
            catch (Exception ex_) when (ex_ is EndpointNotFoundException || ex_ is System.Net.Sockets.SocketException)
            {
                // An unreachable endpoint (on Mono a refused connection surfaces as the socket's
                // own exception) ends the process with code 1. Any other failure ends it with code 0.
                XtraMessageBox.Show("Відсутній зв'язок із сервером!", "Помилка зв'язку", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CYLEZOEventLog.WriteClientErrorMessage("Відсутній зв'язок з сервером!:\n" + ex_);
                // The dialog and the event log entry come before the exit, because
                // Environment.Exit ends the process without returning to the constructor.
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Відсутній зв'язок із сервером!", "Помилка зв'язку", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CYLEZOEventLog.WriteClientErrorMessage("Відсутній зв'язок з сервером!:\n" + ex);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Recovers from a faulted duplex channel while keeping the current session id. It builds
        /// new callback and main clients, hands them to ListFormsForRefresh, reads the session's
        /// subscribed services, unsubscribes the session, reattaches this handler, and subscribes
        /// again to each service on the new channel. A NullReferenceException ends the method with
        /// no action. Any other failure, including an empty subscription list, shows a message and
        /// closes the window.
        /// </summary>
        private void InnerChannelFaulted(object sender, EventArgs e)
        {
            try
            {
                // Same construction as in InitWcf, but the server parameters are not fetched again
                // and no new session id is generated.
                callBackclient = new CallbackClient();
                InstanceContext<IContractCallback> lcontext = new InstanceContext<IContractCallback>(callBackclient);
                mainInstanceclient = new MainInstanceClient(lcontext);

                // The update manager must use the new clients, otherwise it would keep calling
                // through the faulted channel. This requires ListFormsForRefresh to exist, and it
                // is created during Load.
                ClientAplicationConstant.ListFormsForRefresh.CallbackClient = callBackclient;
                ClientAplicationConstant.ListFormsForRefresh.MainInstanceClient = mainInstanceclient;

                // The list is read before the unsubscribe call below and then replayed against the
                // new channel, one subscription per service.
                var cSubServices = mainInstanceclient.GetSubscribedServices(HighUsageClientVariable.CurrentSessionId); 
                //Так как в одной сессии может обновляться один сервис, то просматриваем список и для каждого формируем очереди
                if (cSubServices.Count == 0) throw new Exception(@"Не знайдено сервісів для оновлення в рамках даної сесії користувача");
                //отписываемся от сервисов
                mainInstanceclient.UnSubsribeClientToServiceEvents(HighUsageClientVariable.CurrentSessionId);
                // Attached to the new client's channel, so a later fault runs this recovery again.
                mainInstanceclient.InnerDuplexChannel.Faulted += InnerChannelFaulted;
                cSubServices.ForEach(serv => mainInstanceclient.SubsribeClientToServiceEvent(serv, HighUsageClientVariable.CurrentSessionId));
            }
            catch (NullReferenceException)
            {
                
            }
            catch(Exception)
            {
                // With an empty session id, no message is shown and the window stays open.
                // Otherwise the user is warned and the window is closed through the invoker.
                ThreadSafeActionInvoker(() =>
                                            {
                                                if (string.IsNullOrEmpty(HighUsageClientVariable.CurrentSessionId)) return;
                                                XtraMessageBox.Show(this, @"Зв'язок із сервером було втрачено. Програмне забезпечення буде закрито", @"Помилка зв'язку", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                Close();
                                            });
            }
        }

        /// <summary>
        /// Инициализирует компоненты клиентского приложения.
        /// </summary>
        private void InitClientApplicationConstant()
        {
            // The update manager is built from the clients created in InitWcf. Its four events
            // connect server notifications to this form's handlers.
            ClientAplicationConstant.ListFormsForRefresh = GridUpdateManager.Create(mainInstanceclient, callBackclient);
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate += GridUpdateManagerOnUpdate;
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdateLog += GridUpdateManagerOnUpdateLog;
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnStopWork += GridUpdateManagerOnStopWork;
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnRefreshClientOptions += GridUpdateManagerOnRefreshClientOptions;

            //добавляем форму журнала, т.к. это обязательная форма входящая в комплект клиентского приложения и мы будем обращаться к её контролам без вызова формы.
            ClientAplicationConstant.ListFormsForRefresh.AddForm(NameService.Log, -1, null);
        }

        /// <summary>
        /// Инициализирует необходимые данные.
        /// </summary>
        private void InitData()
        {
            // The log starts empty. Entries arrive only through GridUpdateManagerOnUpdateLog after
            // Load.
            gridControlLog.DataSource = new List<LogMagazineView>();
        }

        /// <summary>
        /// Встречает событие закрытия дочерней формы
        /// </summary>
        private void XtraTabbedMdiManagerPageRemoved(object sender, MdiTabPageEventArgs e)
        {
            // Only handles events raised by the tab manager. The title goes back to nameProgram
            // when no tabs remain.
            if (!(sender is XtraTabbedMdiManager)) return;
            var ma = sender as XtraTabbedMdiManager;
            if (ma.Pages.Count == 0) Text = nameProgram;
            // Unregisters the closed form by its HashCode, so server updates stop being routed to
            // it.
            if (e.Page.MdiChild is BaseGridForm) ClientAplicationConstant.ListFormsForRefresh.RemoveForm((e.Page.MdiChild as BaseGridForm).HashCode);
            // Releases the check state of the matching menu button. Types without an entry, such
            // as the log and organization forms, are skipped.
            if (gridMenuItems.ContainsKey(e.Page.MdiChild.GetType())) gridMenuItems[e.Page.MdiChild.GetType()].Down = false;
        }

        /// <summary>
        /// Событие при изменении размеров главной формы.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            // Если контекстное меню было открыто, то скрываем его
            if(ActiveMdiChild!=null)
                if ((((BaseGridForm)ActiveMdiChild).GridContextMenu).Opened)
                    ((BaseGridForm)ActiveMdiChild).GridContextMenu.HidePopup();
        }

        /// <summary>
        /// Событие при изменении расположения главной формы.
        /// </summary>
        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            // Если контекстное меню было открыто, то скрываем его
            if (ActiveMdiChild != null)
                if ((((BaseGridForm)ActiveMdiChild).GridContextMenu).Opened)
                    ((BaseGridForm)ActiveMdiChild).GridContextMenu.HidePopup();
        }

        /// <summary>
        /// Событие при потере фокуса главной формой.
        /// </summary>
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            // Если контекстное меню было открыто, то скрываем его
            if (ActiveMdiChild != null)
                ((BaseGridForm)ActiveMdiChild).GridContextMenu.HidePopup();
        }

        /// <summary>
        /// Событие смены дочерней формы.
        /// </summary>
        private void MainForm_MdiChildActivate(object sender, EventArgs e)
        {
            // Если нету активной дочерней формы, то выходим
            if (ActiveMdiChild == null) return;
            // Every MDI child must implement IMdiComponent, otherwise this cast throws. The title
            // becomes, for example, "СПЕД - " followed by the child's Ukrainian name.
            var activeMdiChild = (IMdiComponent) ActiveMdiChild;
            Text = $"{nameProgram} - {activeMdiChild.GetNameComponentUA()}";
        }

        /// <summary>
        /// Событие обновления грида журналов.
        /// </summary>
        private void GridUpdateManagerOnUpdateLog(EventChangeDataOnServerParams eventChangeDataOnServerParams)
        {
            // While StopUpdateList is set, log notifications are ignored completely.
            if (ClientAplicationConstant.StopUpdateList) return;
            // In Error mode there is no server record to fetch, so a local SystemError record with
            // the current time is built instead.
            LogMagazineView refreshData;
            //Запись в журнал пришла в результате того, что сервер не смог создать запись журнала об ошибке. Это пример ситуации, когда создается ошибка, но,
            //сервер не смог достучаться до журнала из-за того, к примеру, что в базе нет таблицы 
            if (eventChangeDataOnServerParams.ModeModification == ModeModification.Error)
                refreshData = new LogMagazineView
                          {
                              DateAndTime = DateTime.Now,
                              Text = @"Виникла помилка під час додавання запису до журналу подій",
                              DetailMessage = @"Подробиці помилки описані в системному журналі в гілці Applicaton",
                              TypeLog = TypeLogMessage.SystemError
                          };
            else
            {
                // Fetches the record by its id for the current user. A null result adds nothing to
                // the grid.
                refreshData = LogClient.GetLogMessageView(eventChangeDataOnServerParams.Id,
                                                                          HighUsageClientVariable.UserId);
                
                if (refreshData == null) return;

                // For access-denied records: if the session no longer verifies, the update manager
                // is halted and the record is still shown. If the session is still valid, the
                // record is dropped. The else belongs to the inner if.
                if (refreshData.TypeLog == TypeLogMessage.UserAccessDenied)
                    if (!VerificationClient.VerificationSessionId(HighUsageClientVariable.CurrentSessionId))
                        ClientAplicationConstant.ListFormsForRefresh.ImmediateHalt();
                    else
                        return;
            }
            // Both branches end here, except for the early returns above.
            UpdateGridViewLogList(refreshData);
        }

        /// <summary>
        /// Обновляет грид журналов.
        /// </summary>
        private void UpdateGridViewLogList(LogMagazineView refreshData)
        {
            // Nothing is appended unless the grid is still bound to the list created in InitData.
            var loglist = gridControlLog.DataSource as List<LogMagazineView>;
            if (loglist == null) return;
            // The list change, the refresh and the move to the last row run together through the
            // invoker, so the grid is refreshed and scrolled right after the row is added.
            ThreadSafeActionInvoker(() => { loglist.Add(refreshData);
                                  gridViewLog.RefreshData();
                                  if (gridViewLog.GridControl != null) gridViewLog.MoveLast();});
        }

        /// <summary>
        /// Событие обновления реестров на главной форме.
        /// </summary>
        private void GridUpdateManagerOnUpdate(EventChangeDataOnServerParams eventChangeDataOnServerParams)
        {
            // Skipped while StopUpdateList is set. An empty Pages collection simply makes the loop
            // run zero times.
            if (ClientAplicationConstant.StopUpdateList) return;
            //если нет дочерних окон, то делать нечего
            if (xtraTabbedMdiManager == null || xtraTabbedMdiManager.Pages == null) return;
            //Для каждой дочерней формы ищем её в очереди форм для обновления и по необходимости даем команду на обновления
            for (int index = 0; index < xtraTabbedMdiManager.Pages.Count; index++)
            {
                try
                {
                    // Tabs that are not registry forms are skipped. Only forms whose HashCode is
                    // listed in IdFormsOnUpdate reload.
                    var bgf = xtraTabbedMdiManager.Pages[index].MdiChild as BaseGridForm;
                    if (bgf == null) continue;
                    if (eventChangeDataOnServerParams.IdFormsOnUpdate.Contains(bgf.HashCode))
                        bgf.UpdateList(eventChangeDataOnServerParams);
                }
                catch (Exception ex)
                {
                    // A failure in one tab is written to the server log under that tab's text, and
                    // the loop goes on to the remaining tabs.
                    LogClient.AddLogMessage(HighUsageClientVariable.UserId, string.Format("Помилка під час виклику команди оновлення реєстру '{0}'", xtraTabbedMdiManager.Pages[index].Text), ex.ToString(), TypeLogMessage.ActionError, null);
                }
            }
        }

        /// <summary>
        /// Событие обновления клиентских настроек реестров.
        /// </summary>
        private void GridUpdateManagerOnRefreshClientOptions(ClientOptions clientOptions)
        {
            // Unlike the data update handler, this one does not check StopUpdateList.
            if (xtraTabbedMdiManager == null || xtraTabbedMdiManager.Pages == null) return;
            //Для каждой дочерней формы ищем её в очереди форм для обновления и по необходимости даем команду на обновления
            for (int index = 0; index < xtraTabbedMdiManager.Pages.Count; index++)
            {
                try
                {
                    // Every open registry form receives the new options, with no filtering by
                    // HashCode.
                    var bgf = xtraTabbedMdiManager.Pages[index].MdiChild as BaseGridForm;
                    if (bgf == null) continue;
                    bgf.RefreshClientOptions(clientOptions);
                }
                catch (Exception ex)
                {
                    // Errors are logged per tab, so one failing form does not stop the others from
                    // being updated.
                    LogClient.AddLogMessage(HighUsageClientVariable.UserId, string.Format("Помилка під час оновлення конфігурації реєстра '{0}'", xtraTabbedMdiManager.Pages[index].Text), ex.ToString(), TypeLogMessage.ActionError, null);
                }
            }
        }

        /// <summary>
        /// Событие вызова формы организаций.
        /// </summary>
        private void bbiOrganization_ItemClick(object sender, ItemClickEventArgs e)
        {
            // UserGridForm has no entry in gridMenuItems, so opening it does not change the state
            // of any menu button.
            ShowChildMdiForm(typeof(UserGridForm), NameService.UserIUtils, e.Item.Caption);
        }
        
        /// <summary>
        /// Обрабатывает клик по пункту меню "Все документы".
        /// </summary>
        private void bbiDocumentCard_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The document lists all use NameService.Document. Each still opens its own tab,
            // because the duplicate check in ShowChildMdiForm compares form types.
            ShowChildMdiForm(typeof(DocumentCardGridForm), NameService.Document, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Мои документы".
        /// </summary>
        private void bbiMyDocumentCard_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Also opened from the context menu's "Мої документи" item built in CreateMenu.
            ShowChildMdiForm(typeof(CurrentUserDocumentCardGridForm), NameService.Document, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Документы для отправки".
        /// </summary>
        private void bbiDocumentToSend_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Also opened from the context menu's "Документи для відправки" item.
            ShowChildMdiForm(typeof(SendOffDocumentsGridForm), NameService.Document, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Подписанные документы".
        /// </summary>
        private void bbiSignedDocumentCard_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Also opened from the context menu's "Підписані документи" item.
            ShowChildMdiForm(typeof(SignedDocumentsGridForm), NameService.Document, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Документы, переданные для подписания".
        /// </summary>
        private void bbiDeliveredDocuments_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Also opened from the context menu's "Документи, передані для підпису" item.
            ShowChildMdiForm(typeof(DeliveredDocumentsGridForm), NameService.Document, e.Item.Caption);
        }
        
        /// <summary>
        /// Обрабатывает клик по пункту меню "Журнал".
        /// </summary>
        private void bbiLog_ItemClick(object sender, ItemClickEventArgs e)
        {
            // LogGridForm has no entry in gridMenuItems. It shares NameService.Log with the docked
            // log registered in InitClientApplicationConstant.
            ShowChildMdiForm(typeof(LogGridForm), NameService.Log, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Роли пользователей".
        /// </summary>
        private void bbiUserRoles_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Paired with bbiUserRoles in gridMenuItems, so that button stays pressed while this
            // tab is open.
            ShowChildMdiForm(typeof(UserRoleGridForm), NameService.UserRole, e.Item.Caption);
        }

        /// <summary>
        /// Обрабатывает клик по пункту меню "Типы документов".
        /// </summary>
        private void bbiDocumentTypes_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Paired with bbiDocumentTypes in gridMenuItems, so that button stays pressed while
            // this tab is open.
            ShowChildMdiForm(typeof(OwnerDocumentTypeGridForm), NameService.DocumentType, e.Item.Caption);
        }
        
        /// <summary>
        /// Окно для выбора и редактирования личных настроек
        /// </summary>
        private void bbiOptions_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (OptionsEdit edit = new OptionsEdit())
            {
                // The dialog is modal, and the using block disposes it after it closes.
                edit.ShowDialog();
            }
        }

        /// <summary>
        /// Событие вызова формы о прораммном обеспечении.
        /// </summary>
        private void bbiAboutProgram_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (var aboutForm = new AboutForm())
            {
                // The dialog is modal and is disposed when the using block ends.
                aboutForm.ShowDialog();
            }
        }

        /// <summary>
        /// Событие вызова формы настроек журнала.
        /// </summary>
        private void bbiLogOptions_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (LogOptionsEdit logOptionsForm = new LogOptionsEdit())
            {
                // After a failed load the dialog is not shown, so its defaults are never saved.
                if (!logOptionsForm.FormNotMustVisible)
                    logOptionsForm.ShowDialog();
            }
        }

        /// <summary>
        /// Событие нажатия кнопки мыши на вкладке.
        /// </summary>
        private void xtraTabbedMdiManager_MouseDown(object sender, MouseEventArgs e)
        {
            // Any button other than the right one closes an open tab-area menu.
            if (e.Button == MouseButtons.Right)
                gridContextMenuReg.ShowPopup(Cursor.Position);
            else
                gridContextMenuReg.HidePopup();
        }

        /// <summary>
        /// Отображает дочерние формы.
        /// </summary>
        /// <param name="typeChildForms">Тип формы.</param>
        /// <param name="nameService">Имя сервиса.</param>
        /// <param name="caption">Текст, которым подписана форма.</param>
        private void ShowChildMdiForm(Type typeChildForms, NameService nameService, string caption)
        {
            // Opens each registry form type at most once. QueueTypeFormsOnUpdateList maps form
            // HashCodes to form types, so if a type is already registered, its existing tab is
            // found and activated instead of creating another one.
            BaseGridForm childForm = null;
            try
            {
                //Проверяем открыта ли дочерняя форма, если открыта то её и показываем
                if(ClientAplicationConstant.ListFormsForRefresh.QueueTypeFormsOnUpdateList.ContainsValue(typeChildForms))
                {
                    // Searches the open tabs for the form whose registered type equals the
                    // requested type. The result is null if no tab matches.
                    childForm =
                        xtraTabbedMdiManager.Pages.Cast
                            <XtraMdiTabPage>().Select(page=>page.MdiChild as BaseGridForm).FirstOrDefault(bgf => ClientAplicationConstant.ListFormsForRefresh.QueueTypeFormsOnUpdateList[bgf.HashCode] == typeChildForms);
                }
                else
                {//Иначе дочерней формы ещё нет - создаем её
                    // Child forms must have a public constructor that takes a BarManager. Without
                    // one, childForm stays null and nothing is shown. The new manager is added to
                    // components, so it is disposed together with the main form.
                    var constructor = typeChildForms.GetConstructor(new[] { typeof(BarManager) });
                    var barMng = components != null ? new BarManager(components) : new BarManager();
                    if (constructor != null) childForm = constructor.Invoke(new object[] {barMng}) as BaseGridForm;
                    if (childForm != null)
                    {
                        // A form that decides not to show itself is closed at once, is never
                        // registered, and leaves its menu button released.
                        if (childForm.FormNotMustVisible)
                        {
                            if (gridMenuItems.ContainsKey(childForm.GetType())) gridMenuItems[childForm.GetType()].Down = false;
                            childForm.Close();
                            return;
                        }
                        // The form is registered before its data loads, so server updates for its
                        // HashCode are routed to it from the start. FillDataAsync is started
                        // before Show.
                        ClientAplicationConstant.ListFormsForRefresh.AddForm(nameService, childForm.HashCode, typeChildForms);
                        childForm.MdiParent = this;
                        childForm.FillDataAsync();
                        childForm.Show();
                    }
                }
                // Both the existing-tab path and the new-form path end here: the form is brought
                // to the front and its menu button is pressed.
                if (childForm != null)
                {
                    childForm.Activate();
                    if (gridMenuItems.ContainsKey(childForm.GetType())) gridMenuItems[childForm.GetType()].Down = true;
                }
            }
            catch (Exception ex)
            {
                // Construction errors are sent to the server log with the menu caption and do not
                // reach the user as an exception.
                LogClient.AddLogMessage(HighUsageClientVariable.UserId, string.Format("Помилка при конструюванні форми реєстру {0}", caption),ex.ToString(),TypeLogMessage.ActionError,null);
            }
        }

        /// <summary>
        /// Событие загрузки главной формы.
        /// </summary>
        private void MainFormLoad(object sender, EventArgs e)
        {
            // The first block decides the startup mode, authenticates the user and starts the
            // update manager. Any failure closes the window.
            try
            {
                //вадяем кто такой пользователь
                var organizationList = UserClient.GetOrganizationList(true).ToList();
                var isFirstEntryMode = UserClient.IsDefaultDatabase();

                // First-entry mode is on when there are no organizations or when IsDefaultDatabase
                // returned false. For example, 3 organizations with IsDefaultDatabase true gives
                // false, which means normal card authentication.
                HighUsageClientVariable.IsFirstEntryMode = organizationList.Count == 0 || !isFirstEntryMode;
                //Аутентификация
                if (!AuthenticationUser())
                {
                    // Authentication was cancelled or rejected, so the window closes before any
                    // menu or update manager is created.
                    ThreadSafeActionInvoker(Close);
                    return;
                }
                //Создаем меню с учетом режимов запуска - боевого или нет 
                CreateMenu(organizationList.Count == 0, !isFirstEntryMode);

                //инициализация компонент и загрузка на них данных
                InitClientApplicationConstant();
             }
            catch (Exception ex)
            {
                // Startup errors are shown, written to the client event log, and end the
                // application by closing the main window.
                XtraMessageBox.Show(ex.Message, "Завантаження клієнтського додатку", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CYLEZOEventLog.WriteClientErrorMessage(ex.ToString());
                ThreadSafeActionInvoker(Close);
                return;
            }

            // The second block only sets display data. Its failures are reported, but the window
            // stays open.
            try
            {
                //Вычисляем данные пользователя
                EmployeeView userView = new EmployeeView { Name = "Анонім" };
                // "Анонім" stays in place in first-entry mode, or when no employee with a positive
                // Id is found for UserId.
                string userName = "Анонім";
                HighUsageClientVariable.UserName = userName;
                string userNameToLog = userName;
                string roleName = "";
                HighUsageClientVariable.UserGroup = UserGroup.UserIUtils;

                if (!HighUsageClientVariable.IsFirstEntryMode)
                {
                    // A null employee keeps the anonymous default, and an Id of 0 or below skips
                    // the role lookup.
                    userView = UserClient.GetEmployeeView(HighUsageClientVariable.UserId) ?? userView;
                    if (userView.Id > 0)
                    {
                        var uname = userView.Name;
                        HighUsageClientVariable.UserName = uname;
                        userNameToLog = uname;
                        var userRoleView = UserClient.GetUserRoleView(userView.IdUserRole);
                        roleName = userRoleView.Name;
                        HighUsageClientVariable.UserGroup = userRoleView.Group;
                    }
                }
                // Appended to the designer caption "Користувач системи: ".
                bbiCurrentUser.Caption += userNameToLog;
                // With role R and group description G, the caption is "Роль: R, група: G". With an
                // empty role name, only "група: G" is shown.
                bbiRoleName.Caption = $"{(string.IsNullOrEmpty(roleName) ? "" : $"Роль: {roleName}, ")}група: {EnumDescriptionAttribute.GetEnumDescription(HighUsageClientVariable.UserGroup)}";
                // Written for every successful start, including the anonymous first-entry case.
                LogClient.AddLogMessage(HighUsageClientVariable.UserId, $"Користувач '{userView.Name}' зайшов в систему", "", TypeLogMessage.UserWorking, null);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Помилка при отриманні інформації про користувача", "Аутентифікація", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CYLEZOEventLog.WriteClientErrorMessage("Помилка при отриманні інформації про співробітника:\n" + ex);
            }
        }
      
        /// <summary>
        /// Метод аутентифікації користувача у клсієнтському процесі
        /// </summary>
        private bool AuthenticationUser()
        {
            // response keeps the bytes returned by Connect, which are later passed to
            // DoAuthentification. certificate stays empty in first-entry mode.
            byte[] response = null;
            byte[] certificate = new byte[0];
            bool isActivate = false;
            var version = "";

            try
            {
                // The product version of the running assembly is sent to the server with the first
                // Connect call.
                var assem = Assembly.GetExecutingAssembly();
                var fileVersion = FileVersionInfo.GetVersionInfo(assem.Location);
                version = fileVersion.ProductVersion;
                response = VerificationClient.Connect(version);
            }
            catch (FaultException<WarningException>)
            {
                // Server warnings are passed through unchanged and reach the catch in
                // MainFormLoad.
                throw;
            }
            catch (Exception ex)
            {
                if (response == null)
                    throw new Exception($"Версія клієнтського додатку ({version}) вища ніж версія серверного застосування. Необхідно встановити останні версії ПЗ.",ex);
                throw new Exception("Помилка під час встановлення початкового зв'язку із сервером",ex);
            }

            // Repeats until the server accepts the user. Cancelling the card dialog, or a rejection
            // in first-entry mode, returns false.
            do
            {
                // A new 16-byte buffer and an empty request are used on each attempt.
                // DoAuthentification may replace both by reference.
                byte[] responseClient = new byte[16];
                byte[] requestData = new byte[0];

                // The card dialog is skipped in first-entry mode, so the server receives an empty
                // certificate.
                if (!HighUsageClientVariable.IsFirstEntryMode)
                {
                    using (var choice = new ChoiceOfActiveCards())
                    {
                        // Cancelling the card choice ends authentication with false, and Load then
                        // closes the window.
                        if (choice.ShowDialog() != DialogResult.OK)
                            return false;
                        certificate = choice.Certificate;

                        // continue jumps to the loop condition. isActivate is still false, so the
                        // card dialog opens again.
                        if (certificate == null || certificate.Length == 0)
                        {
                            XtraMessageBox.Show("Не знайдено сертифікат користувача на НКІ", "Помилка запуску", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            continue;
                        }
                        // The connection parameters and device name of the chosen card are stored
                        // for the later DoAuthentification call and other uses.
                        ClientAplicationConstant.SetNkiParams(false,choice.NkiConnectParams);
                        ClientAplicationConstant.SetDeviceName(false,choice.DeviceName);
                    }
                }

                // A certificate is present only after a successful card choice in normal mode.
                if (certificate.Length > 0 )
                {
                    HighUsageClientVariable.UserCertificate = certificate;

                    try
                    {
                        //Проверяем установленный сертификат
                        VerificationClient.VerifyCertificate(certificate, true, DateTime.UtcNow);
                        // The certificate is checked against the current UTC time before
                        // DoAuthentification runs. A non-empty error string from
                        // DoAuthentification becomes an exception.
                        string exception = EvdeLia.ModNki.DO.DoAuthentification(ClientAplicationConstant.GetNkiParams(false), response, ref responseClient, ref requestData);
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    catch (FaultException <WarningException> ex)
                    {
                        // A server warning is shown, but the loop does not restart here. Control
                        // still reaches UserAuthentication with the current buffers.
                        XtraMessageBox.Show(ex.Message, "Аутентифікація", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    catch (Exception ex)
                    {
                        // Other errors are written to the event log and shown, and then the card
                        // choice is repeated.
                        CYLEZOEventLog.WriteErrorMessage(ex.ToString());
                        XtraMessageBox.Show(ex.Message, "Аутентифікація", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }
                }

                // The server makes the decision. In normal mode a rejection repeats the loop, and
                // in first-entry mode it ends with false.
                isActivate = VerificationClient.UserAuthentication(certificate, responseClient, requestData, HighUsageClientVariable.IsFirstEntryMode);
                if (!isActivate && HighUsageClientVariable.IsFirstEntryMode)
                {
                    XtraMessageBox.Show("Помилка аутентифікації", "Аутентифікація", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            } while (!isActivate);

            // UserId is 0 in first-entry mode. Otherwise it is resolved from the session that was
            // just authenticated.
            HighUsageClientVariable.UserId = HighUsageClientVariable.IsFirstEntryMode ? 0 : VerificationClient.GetUserIdBySessionId(HighUsageClientVariable.CurrentSessionId);
            return true;
        }
        /// <summary>
        /// Событие на закрытие приложения. Завершает сессию на сервер, и закрывает
        /// соединение клента с сервером.
        /// </summary>
        private void GridUpdateManagerOnStopWork()
        {
            // Closing the window raises MainFormFormClosing, which ends the session on the server.
            ThreadSafeActionInvoker(Close);
        }
        
        /// <summary>
        /// Tells the server the client is leaving. Every exception is swallowed, so closing is
        /// never blocked. The finally block always tries to abort a still-valid session and close
        /// an open main client.
        /// </summary>
        private void MainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                //Отправляем на сервер сообщение, сей час собираемся закрывать клиентское приложение
                try
                {
                    // In normal mode, a session without a user (-1) skips the close and logout.
                    // The return still runs the finally block.
                    if (!HighUsageClientVariable.IsFirstEntryMode && VerificationClient.GetUserIdBySessionId(HighUsageClientVariable.CurrentSessionId) == -1) return;
                    //Если сессия активна - закрываем её, иначе выводим сообщение о неактивной сессии
                    if (VerificationClient.VerificationSessionIdForCrippledMode(HighUsageClientVariable.CurrentSessionId))
                    {
                        // The update manager is stopped before the session is closed and the
                        // logout is logged.
                        ClientAplicationConstant.ListFormsForRefresh.Stop();
                        VerificationClient.CloseSession();
                        LogClient.AddLogMessage(HighUsageClientVariable.UserId, $"Користувач '{HighUsageClientVariable.UserName}' вийшов із системи", "", TypeLogMessage.UserWorking, null);
                    }
                    else
                    {
                        // Shown when the session no longer verifies. Closing continues anyway.
                        XtraMessageBox.Show(this, @"Поточна сесія є неактивною. Програмне забезпечення буде закрито.", @"Сесія користувача", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                catch (Exception)
                {

                }
            }
            finally
            {
                try
                {
                    // Runs even after an early return or an error above, so a session that is
                    // still valid is aborted on the server.
                    if (VerificationClient.VerificationSessionId(HighUsageClientVariable.CurrentSessionId))
                        VerificationClient.AbortSession(HighUsageClientVariable.CurrentSessionId);

                    // The main client is closed only while it is open. A faulted or already closed
                    // client is left as it is.
                    if (mainInstanceclient.State == CommunicationState.Opened)
                        mainInstanceclient.Close();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion Методы
        
    }
}
