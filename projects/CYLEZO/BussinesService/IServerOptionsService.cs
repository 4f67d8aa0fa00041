namespace CYLEZO.BussinesService
{
    using System.ServiceModel;

    using CYLEZO.Options;

    /// <summary>
    /// Интерфейс сервиса серверных настроек.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IServerOptionsService
    {
        #region Методы ServerOptions

        /// <summary>
        /// Сохранить серверные параметры.
        /// </summary>
        /// <param name="serverOptions">Серверные параметры.</param>
        /// <returns>True - если параметры сохранены, False — в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool SaveServerOptions(ServerOptions serverOptions);
        #endregion

        #region Методы ServerOptions

        /// <summary>
        /// Загрузить параметры сервера.
        /// </summary>
        /// <returns>Запись о параметрах сервера.</returns>
        [OperationContract(IsTerminating = true)]
        ServerOptions GetServerOptions();
        #endregion

        #region Методы TimeStamp

        /// <summary>
        /// Получить сертификат TimeStampServer-а.
        /// </summary>
        /// <returns>Сертификат TimeStampServer-а.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] GetTimeStampCertificate();
        #endregion
    }
}
