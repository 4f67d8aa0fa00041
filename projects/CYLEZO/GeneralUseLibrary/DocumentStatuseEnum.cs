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
        /// Документ надіслано організації-отримувачу
        /// </summary>
        [EnumDescription("Надіслано")]
        SentToReceiver = 7,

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

        [EnumDescription("Не перевірено")]
        NotVerification = 15,

        [EnumDescription("Відмовлено в перевірці")]
        VerificationDenied = 16,

        [EnumDescription("Термін минув")]
        Expired = 17,

        // Other names for the same statuses, one value for a name that one part sets and another
        // reads. The card waits for a personal signature: new (NotSigned), partly signed
        // (LackSignature), or received from the other organisation (Sent); the client's signing
        // menu offers Generated and IsStampNeeded gives false for Projected. It waits for the stamp
        // (Signing): the menu offers Received and IsStampNeeded gives true for Registered. In
        // "Всі документи" signatures are added for OK and AutoOK and checked for AutoOK,
        // Quarantine and AutoSendOK.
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
        [EnumDescription("Завантажено")]
        LackSignature = Loaded,
        [EnumDescription("Завантажено")]
        Sent = Loaded,
        [EnumDescription("Завантажено")]
        OK = Loaded,
        [EnumDescription("На підпису")]
        Formed = TheSignature,
        [EnumDescription("Очікує печатки")]
        Registered = Signing,
        [EnumDescription("Очікує печатки")]
        Received = Signing,
        [EnumDescription("Очікує печатки")]
        AutoOK = Signing,
        [EnumDescription("Очікує печатки")]
        AutoVerificationError = Signing,
        [EnumDescription("Доопрацювання")]
        AtRework = Rework,
        [EnumDescription("Доопрацювання")]
        Reworked = Rework,
        [EnumDescription("Підписано")]
        AutoSendOK = Signed,
        [EnumDescription("Отримано організацією")]
        Quarantine = OrgDocumentReceived,
        [EnumDescription("Отримано організацією")]
        InWork = OrgDocumentReceived
    }
}
