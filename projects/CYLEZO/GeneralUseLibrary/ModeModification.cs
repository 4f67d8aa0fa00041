/*
 * Kinds of change, each shown through its EnumDescription text. Several names share one value, so
 * Insert, Create and Adding equal Add and cannot be told apart from it at run time. Descriptions
 * do not identify values: Update (1) and Refresh (4) both show "Оновлення", so code must compare
 * values, not texts.
 */
namespace CYLEZO.GeneralUseLibrary
{
    public enum ModeModification
    {
        [EnumDescription("Додавання")]
        Add = 0,
        
        [EnumDescription("Оновлення")]
        Update = 1,

        [EnumDescription("Видалення")]
        Delete = 2,

        [EnumDescription("Помилка")]
        Error = 3,

        [EnumDescription("Оновлення")]
        Refresh = 4,

        [EnumDescription("Без модифікації")]
        None = 5,

        [EnumDescription("Додавання")]
        Insert = Add,
        [EnumDescription("Додавання")]
        Create = Add,
        [EnumDescription("Додавання")]
        Adding = Add,

        [EnumDescription("Оновлення")]
        Edit = Update,
        [EnumDescription("Оновлення")]
        Modification = Update,
        [EnumDescription("Оновлення")]
        Updating = Update,

        [EnumDescription("Видалення")]
        Deleted = Delete,

        /// <summary>
        /// Повне перечитування переліку (клієнт очищає і завантажує реєстр заново).
        /// </summary>
        [EnumDescription("Оновлення")]
        List = Refresh,
        [EnumDescription("Оновлення")]
        CacheReload = Refresh,

        /// <summary>
        /// Explicit values resume at 6, past the highest earlier member None (5), so these members
        /// equal no other name.
        /// </summary>
        [EnumDescription("Перегляд")]
        View = 6,

        [EnumDescription("Зупинка сервера")]
        StopServer = 7,

        [EnumDescription("Заборона додавання")]
        BlockAdd = 8,

        [EnumDescription("Примусове завершення сесії")]
        ForceCloseSession = 9
    }
}
