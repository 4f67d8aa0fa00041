namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// Unknown is 0, so an unset static UserGroup reads as Unknown.
    /// </summary>
    public enum UserGroup
    {
        [EnumDescription("Невідома")]
        Unknown = 0,

        [EnumDescription("Адміністратор")]
        Administrator = 1,

        [EnumDescription("Користувач")]
        User = 2,

        [EnumDescription("Аудитор")]
        Auditor = 3,

        [EnumDescription("Підписант")]
        Signer = 4,

        /// <summary>
        /// Службовий обліковий запис, що має той самий ключ, що й інший співробітник; пошук
        /// співробітника за ідентифікатором ключа його пропускає.
        /// </summary>
        [EnumDescription("Користувач ключа")]
        KeyUser = 5,

        // Other names used for the same groups. In first-entry mode the client works as
        // UserIUtils, which has the administrator's rights.
        [EnumDescription("Адміністратор")]
        ADMINISTRATOR = Administrator,
        [EnumDescription("Адміністратор")]
        OrganizationAdministrator = Administrator,
        [EnumDescription("Адміністратор")]
        UserIUtils = Administrator,
        [EnumDescription("Підписант")]
        Signatory = Signer,
        [EnumDescription("Користувач ключа")]
        ApplicationAdmin = KeyUser
    }
}
