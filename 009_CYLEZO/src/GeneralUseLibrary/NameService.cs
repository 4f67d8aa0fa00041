namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// The members have no explicit values, so inserting a member renumbers everything after it.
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
        Stop
    }
}
