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
        Signed = 6
    }
}
