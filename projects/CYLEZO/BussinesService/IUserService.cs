namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DataAccess.Views;
    using GeneralUseLibrary;

    /// <summary>
    /// Интерфейс сервиса обработки организаций и сотрудников.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IUserService
    {

        #region Методы OrganizationView

        #region Загрузка из БД

        /// <summary>
        /// Загрузка список адресатов.
        /// </summary>
        /// <param name="onlyOwners">Только владельцы.</param>
        /// <returns>Коллекция OrganizationView.</returns>
        [OperationContract(IsTerminating = true)]
        List<OrganizationView> GetOrganizationList(bool onlyOwners);

        /// <summary>
        /// Загрузка адресата по его id.
        /// </summary>
        /// <param name="idOrganization">Id организации.</param>
        /// <returns>OrganizationView.</returns>
        [OperationContract(IsTerminating = true)]
        OrganizationView GetOrganizationView(int idOrganization);

        /// <summary>
        /// Загрузить владельца организации по субъекту сертификата используя набор данных в формате TLV.
        /// </summary>
        /// <param name="employeeCert">Сертификат клиента.</param>
        /// <returns>Расширение представления организации.</returns>
        [OperationContract(IsTerminating = true)]
        OrganizationView GetOwnerOrganization(byte[] employeeCert);

        /// <summary>
        /// Получить список сотрудников адресата.
        /// </summary>
        /// <param name="idOrganization">Id адресата.</param>
        /// <returns>Коллекция EmployeeView.</returns>
        [OperationContract(IsTerminating = true)]
        List<EmployeeView> GetEmployeeViewList(int idOrganization);

        /// <summary>
        /// Загрузка сотрудника по его id.
        /// </summary>
        /// <param name="idEmployee">Id сотрудника.</param>
        /// <returns>EmployeeView.</returns>
        [OperationContract(IsTerminating = true)]
        EmployeeView GetEmployeeView(int idEmployee);

        /// <summary>
        /// Получить список сотрудников адресата, имеющих указанную пользовательскую роль.
        /// </summary>
        /// <param name="idUserRole">Id пользовательской роли.</param>
        /// <returns>Коллекция EmployeeView.</returns>
        [OperationContract(IsTerminating = true)]
        List<EmployeeView> GetEmployeesByUserRoleId(int idUserRole);
        #endregion

        #region Загрузка по параметрам

        /// <summary>
        /// Получить сотрудника с указанный идентификатором ключа.
        /// </summary>
        /// <param name="subjectKeyIdentifier">Необходимый идентификатор ключа.</param>
        /// <returns>Найденный сотрудник.</returns>
        [OperationContract(IsTerminating = true)]
        EmployeeView GetEmployeeBySubjectKeyIdentifier(string subjectKeyIdentifier);

        /// <summary>
        /// Получить адресат с указанный идентификатором ключа.
        /// </summary>
        /// <param name="subjectKeyIdentifier">Необходимый идентификатор ключа.</param>
        /// <param name="idCurrentOrganization">Id текущей организации.</param>
        /// <returns>Найденный адресат.</returns>
        [OperationContract(IsTerminating = true)]
        OrganizationView GetOrganizationBySubjectKeyIdentifier(string subjectKeyIdentifier, int idCurrentOrganization);

        /// <summary>
        /// Получить адресат с указанным уникальным идентификатором.
        /// </summary>
        /// <param name="organizationUID">Id проверяемой организации.</param>
        /// <param name="idCurrentOrganization">Id текущей организации.</param>
        /// <returns>Найденный адресат.</returns>
        [OperationContract(IsTerminating = true)]
        OrganizationView GetOrganizationByUID(string organizationUID, int idCurrentOrganization);

        /// <summary>
        /// Проверить, что адресат с таким именем существует.
        /// </summary>
        /// <param name="organizationName">Организация имя.</param>
        /// <param name="idCurrentOrganization">Id текущей организации.</param>
        /// <returns>True - если адресат с таким именем существует, False - в противном случае.</returns>
        [OperationContract]
        bool ExistOrganizationByName(string organizationName, int idCurrentOrganization);
        #endregion

        #region Операции

        /// <summary>
        /// Сохранить адресат в базе.
        /// </summary>
        /// <param name="organization">Адресат.</param>
        /// <param name="employee">Сотрудники адресата.</param>
        /// <returns>Id сохраняемой записи.</returns>
        [OperationContract(IsTerminating = true, Name = "InsertOrUpdateOrganizationWhithEmployee")]
        int InsertOrUpdateOrganization(OrganizationView organization, List<EmployeeView> employee);

        /// <summary>
        /// Удалить одну запись адресата.
        /// </summary>
        /// <param name="id">Id адресата.</param>
        [OperationContract(IsOneWay = true)]
        void DeleteOrganization(int id);
        #endregion
        #endregion

        #region Методы UserRoleView

        /// <summary>
        /// Сохранить пользовательские роли в базе.
        /// </summary>
        /// <param name="userRole">Пользовательские роли.</param>
        /// <param name="roleDocTypes">Типы документов роли.</param>
        [OperationContract(IsOneWay = true)]
        void InsertOrUpdateUserRole(UserRoleView userRole, List<RoleDocumentTypeView> roleDocTypes);

        /// <summary>
        /// Удалить пользовательские роли.
        /// </summary>
        /// <param name="idUserRole">Id пользовательские роли.</param>
        [OperationContract(IsOneWay = true)]
        void DeleteUserRole(int idUserRole);

        /// <summary>
        /// Получить список пользовательских ролей.
        /// </summary>
        /// <returns>Коллекция UserRoleView.</returns>
        [OperationContract]
        List<UserRoleView> GetUserRoleList();

        /// <summary>
        /// Получить пользовательские роли.
        /// </summary>
        /// <param name="idUserRole">Id пользовательские роли.</param>
        /// <returns>Пользовательские роли.</returns>
        [OperationContract]
        UserRoleView GetUserRoleView(int idUserRole);

        /// <summary>
        /// Проверить, существует ли хотя бы одна пользовательская роль.
        /// </summary>
        /// <returns>True - если пользовательские роль существуют, False - в противном случае.</returns>
        [OperationContract]
        bool ExistsAnyUserRole();

        /// <summary>
        /// Получить группы пользовательских ролей.
        /// </summary>
        /// <returns>Список групп пользовательских ролей.</returns>
        [OperationContract]
        List<UserGroup> GetUserRoleGroups();
        #endregion

        #region  Методы RoleDocumentType

        /// <summary>
        /// Получить список типов документов, доступных для указанной роли.
        /// </summary>
        /// <param name="idUserRole">Id роли пользователя.</param>
        /// <returns>Коллекция RoleDocumentTypeView.</returns>
        [OperationContract]
        List<RoleDocumentTypeView> GetRoleDocumentTypesView(int idUserRole);
        #endregion

        /// <summary>
        /// Проверить, что значения в БД установлены по умолчанию (сразу после установки приложения).
        /// </summary>
        /// <returns>true, если значения установлены по умолчанию, false — в противном случае.</returns>
        [OperationContract]
        bool IsDefaultDatabase();
    }
}
