namespace CYLEZO.BussinesService
{
    using System.ServiceModel;

    /// <summary>
    /// Интерфейс транспортного сервиса.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ITransportService
    {
        /// <summary>
        /// Отправить документ.
        /// </summary>
        /// <param name="message">Описание конверта.</param>
        [OperationContract]
        void SendDocument(FileMessage message);
    }
}
