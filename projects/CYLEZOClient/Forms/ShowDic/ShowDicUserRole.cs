using System;
using DevExpress.XtraEditors;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.DataAccess.Views;
using CYLEZO.ClientService;
using DevExpress.XtraEditors.Controls;
using System.Windows.Forms;

namespace CYLEZO.Client.Forms.ShowDic
{
    /// <summary>
    /// Клас для роботи с полем вибору ролі користувача
    /// </summary>
    public class ShowDicUserRole
    {
        /// <summary>
        /// Subscribes to the button click on construction, so each instance adds one handler to the
        /// given ButtonEdit; creating two instances for the same editor opens the role list twice
        /// per click.
        /// </summary>
        public ShowDicUserRole(ButtonEdit btnEdit)
        {
            ButtonEdit = btnEdit;
            ButtonEdit.ButtonClick += BtnEditButtonClick;
        }

        /// <summary>
        /// Об'єкт UserRoleView, отриманий в результаті роботи з об'єктом ButtonEdit
        /// </summary>
        public UserRoleView UserRoleView { get; private set; }

        /// <summary>
        /// Встановлення значення для елемента ButtonEdit по унікальному ідентифікатору
        /// </summary>
        public int Id
        {
            // Loads the role from the service and shows it; if the service returns null for the
            // id, the editor and UserRoleView keep their previous values.
            set
            {
                SetValueByControl(UserClient.GetUserRoleView(value));
            }
        }
        /// <summary>
        /// Control, отримає фокус після вибору значення
        /// </summary>
        public Control NextControl { get; set; }

        /// <summary>
        /// Елемент керування, в якому необхідно вибрати роль користувача
        /// </summary>
        public ButtonEdit ButtonEdit { get; private set; }

        /// <summary>
        /// Подія виникає при натисненні на кнопку елемента ButtonEdit
        /// </summary>
        /// <param name="sender">Об'єкт-відправник</param>
        /// <param name="e">Аргумент події</param>
        private void BtnEditButtonClick(object sender, ButtonPressedEventArgs e)
        {
            ShowGridUserRole();
        }

        /// <summary>
        /// Обробка події вибору даних в гріді формою списку ролей користувачів
        /// </summary>
        /// <param name="selectedRow">Дані в гріді</param>
        /// <returns>Результат вибору</returns>
        private bool UsGrFrRowsIsSelectedEvent(object selectedRow)
        {
            //Коротка перевірка вхідних параметрів
            if (selectedRow == null)
                throw new ArgumentException("Не вказано параметри для вибору рядка",
                                            "selectedRow");
            // Any row that is not a UserRoleView is ignored, yet true is still returned, so the
            // grid form treats the selection as handled either way.
            if (selectedRow is UserRoleView)
                SetValueByControl(selectedRow as UserRoleView);
            return true;
        }

        /// <summary>
        /// Відобразити форму списку ролей користувачів
        /// </summary>
        private void ShowGridUserRole()
        {
            // Declared outside the using block because the form is disposed before its entry is
            // removed from the shared refresh list.
            int gridFormHash;//Хеш код форми у списку форм для оновлення
            //блок using автоматично викликає dispose, формуємо гріди для вибрання значення
            using (UserRoleGridForm gridFormUserRole = new UserRoleGridForm(true))

            {
                //Якщо форму не потрібно показувати - закриваємо її
                if (gridFormUserRole.FormNotMustVisible)
                {
                    // Returning here skips RemoveForm, so nothing is removed from the refresh list
                    // on this path.
                    gridFormUserRole.Close();
                    return;
                }
                //Запоминаем HashCode в переменную, чтобы потом можно было бы удалить элемент добавленный в статический список
                gridFormHash = gridFormUserRole.HashCode;
                gridFormUserRole.RowsIsSelectedEvent += UsGrFrRowsIsSelectedEvent;
                // Data loading is started before ShowDialog so the grid can fill while the modal
                // form is already open.
                gridFormUserRole.FillDataAsync();
                //Залишаємо блокуючий показ форми вибору даних (ShowDialog), оскільки
                //форма вибору не повинна мати прокрутки
                gridFormUserRole.ShowDialog();

                // On OK the selection handler has already set the value and moved focus to
                // NextControl, so focus only returns to the editor when the user cancels.
                if (gridFormUserRole.DialogResult != DialogResult.OK)
                    //повертаємо фокус у поле вибору
                    ButtonEdit.Focus();
            }
            // Must run after the using block even on a normal close, otherwise the disposed form
            // stays registered for automatic refresh.
            ClientAplicationConstant.ListFormsForRefresh.RemoveForm( gridFormHash );
        }

        /// <summary>
        /// Установка значений конротолов по объекту UserRoleView
        /// </summary>
        /// <param name="role">UserRoleView</param>
        private void SetValueByControl(UserRoleView role)
        {
            // A null role leaves the current value untouched instead of clearing the editor.
            if (role == null)
                return;


            this.UserRoleView = role;

            // Only the role name is shown in the editor; the full object is kept in UserRoleView
            // for callers.
            ButtonEdit.EditValue = role.Name;


            if (NextControl != null)
                NextControl.Focus();
        }
    }
}
