namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// The members have no explicit values, so inserting a member renumbers everything after it.
    /// The names after Stop are the other names that the server and the client use for the same
    /// channels: each one equals the member whose notices it sends or receives.
    /// </summary>
    public enum NameService
    {
        LogService,
        UserService,
        UserRoleService,
        DocumentTypeService,
        OwnerDocumentTypeService,
        DocumentCardService,
        RefreshCollBack,
        Stop,

        /// <summary>Журнал: сервер надсилає LogMagazines, клієнт підписується як Log і розпізнає EventProc.</summary>
        LogMagazines = LogService,
        Log = LogService,
        EventProc = LogService,

        /// <summary>Організації та співробітники.</summary>
        Users = UserService,
        UserIUtils = UserService,

        UserRoles = UserRoleService,
        UserRole = UserRoleService,

        /// <summary>Типи документів власника та порядок їх підписання.</summary>
        OwnerDocumentType = OwnerDocumentTypeService,
        DocumentType = OwnerDocumentTypeService,
        OwnerSignerService = OwnerDocumentTypeService,

        Document = DocumentCardService,

        /// <summary>Допустимі типи документів ролі.</summary>
        RoleDocTypes = 8,

        /// <summary>Перечитування кешу типів документів.</summary>
        ModifyCache = 9,

        /// <summary>
        /// Канал клієнтського застосунку в цілому: журнал, на який кожен клієнт підписується при
        /// старті (MainForm.InitClientApplicationConstant).
        /// </summary>
        Main = LogService,
        MainDatabase = LogService,
        BussinesService = LogService,

        CrippledMode = 11,
        ReconnectEvent = 12,
        ReloadChatInfo = 13
    }
}
