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

        /// <summary>
        /// Refresh has the same description as Update, so the two cannot be told apart by their
        /// text.
        /// </summary>
        [EnumDescription("Оновлення")]
        Refresh = 4,

        [EnumDescription("Без модифікації")]
        None = 5
    }
}
