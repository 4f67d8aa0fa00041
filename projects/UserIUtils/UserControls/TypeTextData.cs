namespace UserIUtils.UserControls
{
    /// <summary>
    /// Selects which characters a text field accepts.
    /// </summary>
    public enum TypeTextData
    {
        /// <summary>
        /// Дозволені лише цілісні символи
        /// </summary>
        Integer,
        /// <summary>
        /// Дозволені цілісні символи та рядки
        /// </summary>
        IntegerText,
        /// <summary>
        /// Дозволені лише рядки
        /// </summary>
        Text,
        /// <summary>
        /// В полі лише числа,дозволяємо вводити числа в рядку
        /// </summary>
        Day,
        /// <summary>
        /// Лише цифри, як Integer
        /// </summary>
        Digits = Integer,
        /// <summary>
        /// Ціле число, як Integer
        /// </summary>
        DecNumber = Integer,
    }
}
