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
        Signer = 4
    }
}
