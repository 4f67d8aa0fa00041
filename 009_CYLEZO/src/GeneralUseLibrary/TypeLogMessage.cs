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
    }
}
