namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// Error and ErrorServer are separated only by their descriptions: Error is the client-side
    /// error. Keep the numbers stable, since the values may be stored elsewhere.
    /// </summary>
    public enum TypeLogMessage
    {
        /// <summary>
        /// Невизначений
        /// </summary>
        [EnumDescription("Невизначений")]
        Unknow = 0,

        /// <summary>
        /// Інформаційне повідомлення
        /// </summary>
        [EnumDescription("Інформаційне повідомлення")]
        Info = 1,

        /// <summary>
        /// Предупреждение
        /// </summary>
        [EnumDescription("Попередження")]
        Warning = 2,

        /// <summary>
        /// Предупреждение на стороне сервера
        /// </summary>
        [EnumDescription("Попередження під час роботи сервера")]
        WarningServer = 3,
        
        /// <summary>
        /// Ошибка
        /// </summary>
        [EnumDescription("Помилка під час роботи клієнта")]
        Error = 4,

        /// <summary>
        /// Ошибка на стороне сервера
        /// </summary>
        [EnumDescription("Помилка під час роботи сервера")]
        ErrorServer = 5,

        /// <summary>
        /// Ошибка авторизации
        /// </summary>
        [EnumDescription("Помилка авторизації")]
        ErrorAuthorized = 6,

        /// <summary>
        /// Вхід і вихід користувача
        /// </summary>
        [EnumDescription("Робота користувача")]
        UserWorking = 7,

        /// <summary>
        /// Повідомлення транспортної служби
        /// </summary>
        [EnumDescription("Повідомлення служби Windows")]
        WindowsService = 8,

        /// <summary>
        /// Помилка модуля роботи з НКІ
        /// </summary>
        [EnumDescription("Помилка модуля НКІ")]
        ModuleNti = 9,

        // Other names used for the same kinds; the values are stored in the journal.
        [EnumDescription("Інформаційне повідомлення")]
        Information = Info,
        [EnumDescription("Інформаційне повідомлення")]
        InfoMessage = Info,
        [EnumDescription("Інформаційне повідомлення")]
        OperationMessage = Info,
        [EnumDescription("Інформаційне повідомлення")]
        UpdateInformation = Info,
        [EnumDescription("Інформаційне повідомлення")]
        UserAction = Info,
        [EnumDescription("Інформаційне повідомлення")]
        Source = Info,
        [EnumDescription("Попередження")]
        WarningMessage = Warning,
        [EnumDescription("Попередження")]
        UserError = Warning,
        [EnumDescription("Помилка під час роботи клієнта")]
        ActionError = Error,
        [EnumDescription("Помилка під час роботи клієнта")]
        ClientWebServiceError = Error,
        [EnumDescription("Помилка під час роботи сервера")]
        ErrorMessage = ErrorServer,
        [EnumDescription("Помилка під час роботи сервера")]
        Critical = ErrorServer,
        [EnumDescription("Помилка під час роботи сервера")]
        SystemError = ErrorServer,
        [EnumDescription("Помилка авторизації")]
        UserAccessDenied = ErrorAuthorized,
        [EnumDescription("Робота користувача")]
        Incoming = UserWorking,
    }
}
