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
        DeliverWithError = 6,

        /// <summary>
        /// Не відправлено: документ створено або завантажено і ще не відправлено
        /// </summary>
        [EnumDescription("Не відправлено")]
        NewCard = 7,

        /// <summary>
        /// Очікує повторного відправлення
        /// </summary>
        [EnumDescription("Очікує відправлення")]
        Pended = 8,

        [EnumDescription("Помилка шлюзу")]
        GatewayError = 9,

        [EnumDescription("Запечатано")]
        Запечатан = 10,

        [EnumDescription("Не співпадає")]
        Якщо_не_співпадає = 11,

        // Other names used for the same statuses; the values are stored in the database.
        [EnumDescription("Відправлено")]
        Send = Sent,
        [EnumDescription("Відправлено")]
        Sended = Sent,
        [EnumDescription("Помилка відправки")]
        ErrorSend = SentWithError,
        [EnumDescription("Отримано")]
        Delivered = Accept,
        [EnumDescription("Доставлено")]
        Driver = Deliver,
        [EnumDescription("Доставлено")]
        Available = Deliver,
        [EnumDescription("Помилка доставки")]
        DriverError = DeliverWithError,
        [EnumDescription("Помилка доставки")]
        Error = DeliverWithError,
        [EnumDescription("Не відправлено")]
        NotSend = NewCard,
        [EnumDescription("Не відправлено")]
        NotSended = NewCard,
        [EnumDescription("Не відправлено")]
        Unloaded = NewCard
    }
}
