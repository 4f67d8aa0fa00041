namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// The numeric values are probably stored or sent elsewhere, so existing members keep their
    /// numbers. Each description is what GetEnumDescription returns.
    /// </summary>
    public enum DocumentStatuseEnum
    {
        /// <summary>
        /// Невизначений
        /// </summary>
        [EnumDescription("Невизначений")]
        Unknow = 0,

        /// <summary>
        /// Завантажено
        /// </summary>
        [EnumDescription("Завантажено")]
        Loaded = 1,

        /// <summary>
        /// На подпись
        /// </summary>
        [EnumDescription("На підпису")]
        TheSignature = 2,

        /// <summary>
        /// На доработку
        /// </summary>
        [EnumDescription("Доопрацювання")]
        Rework = 3,

        /// <summary>
        /// Согласован
        /// </summary>
        [EnumDescription("Узгоджено")]
        Agreed = 4,

        /// <summary>
        /// Утвержден
        /// </summary>
        [EnumDescription("Затверджено")]
        Approved = 5,

        /// <summary>
        /// Подписан
        /// </summary>
        [EnumDescription("Підписано")]
        Signed = 6,

        /// <summary>
        /// Документ надіслано іншою організацією (у отримувача) або підписано ним для повернення
        /// </summary>
        [EnumDescription("Надіслано")]
        Sent = 7,

        /// <summary>
        /// Організація-отримувач повернула підписаний документ або звіт
        /// </summary>
        [EnumDescription("Отримано організацією")]
        OrgDocumentReceived = 8,

        /// <summary>
        /// Підписи співробітників є, бракує печатки організації
        /// </summary>
        [EnumDescription("Очікує печатки")]
        Signing = 9,

        [EnumDescription("Перевірено")]
        OK = 10,

        [EnumDescription("Автоматично перевірено")]
        AutoOK = 11,

        [EnumDescription("Помилка автоматичної перевірки")]
        AutoVerificationError = 12,

        [EnumDescription("Карантин")]
        Quarantine = 13,

        [EnumDescription("Автоматично відправлено")]
        AutoSendOK = 14,

        [EnumDescription("Не перевірено")]
        NotVerification = 15,

        [EnumDescription("Відмовлено в перевірці")]
        VerificationDenied = 16,

        [EnumDescription("Термін минув")]
        Expired = 17,

        // Other names used for the same statuses; the values are stored in the database.
        [EnumDescription("Невизначений")]
        None = Unknow,
        [EnumDescription("Завантажено")]
        Save = Loaded,
        [EnumDescription("Завантажено")]
        Created = Loaded,
        [EnumDescription("Завантажено")]
        NotSigned = Loaded,
        [EnumDescription("Завантажено")]
        Generated = Loaded,
        [EnumDescription("Завантажено")]
        Projected = Loaded,
        [EnumDescription("На підпису")]
        LackSignature = TheSignature,
        [EnumDescription("На підпису")]
        Formed = TheSignature,
        [EnumDescription("Очікує печатки")]
        Registered = Signing,
        [EnumDescription("Доопрацювання")]
        AtRework = Rework,
        [EnumDescription("Доопрацювання")]
        Reworked = Rework,
        [EnumDescription("Надіслано")]
        Received = Sent,
        [EnumDescription("Надіслано")]
        SentToReceiver = Sent,
        [EnumDescription("Отримано організацією")]
        InWork = OrgDocumentReceived
    }
}
