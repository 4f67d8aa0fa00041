namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// Статус транспортування
    /// </summary>
    public enum TransportStatus
    {
        /// <summary>
        /// Невизначено
        /// </summary>
        [EnumDescription("Невизначений")]
        Unknow = 0,

        /// <summary>
        /// Отправлено
        /// </summary>
        [EnumDescription("Відправлено")]
        Sent = 1,

        /// <summary>
        /// Ошибка отправки
        /// </summary>
        [EnumDescription("Помилка відправки")]
        SentWithError = 2,

        /// <summary>
        /// Принято
        /// </summary>
        [EnumDescription("Отримано")]
        Accept = 3,

        /// <summary>
        /// Ошибка принятия
        /// </summary>
        [EnumDescription("Помилка отримання")]
        AcceptWithError = 4,

        /// <summary>
        /// Доставлено
        /// </summary>
        [EnumDescription("Доставлено")]
        Deliver = 5,

        /// <summary>
        /// Ошибка доставки
        /// </summary>
        [EnumDescription("Помилка доставки")]
        DeliverWithError = 6
    }
}
