namespace CYLEZO.BussinesService
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Интерфейс сервиса обработки выбора маршрута транспортного конверта.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ISorterTransportMessager
    {
        /// <summary>
        /// Разобрать транспортный конверт.
        /// </summary>
        /// <param name="file">Файл транспортного конверта.</param>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(ArgumentException))]
        void ParseDocument(byte[] file);
        
        /// <summary>
        /// Проверить, что адресат с таким именем существует.
        /// </summary>
        /// <param name="x509Name">X.509-имя организации.</param>
        /// <param name="ticketMessage">Асинхронная квитанция об опосредованной доставке документа.</param>
        /// <returns>True - если адресат с таким именем существует, False - в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistOrganization(byte[] x509Name, out byte[] ticketMessage);

        /// <summary>
        /// Получить сертификат по имени адресата.
        /// </summary>
        /// <param name="x509Name">X.509-имя организации.</param>
        /// <param name="ticketMessage">Транспортное TLV-сообщение.</param>
        /// <returns>Сертификат X.509.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] GetCerificateByNameOrganazation(byte[] x509Name, out byte[] ticketMessage);

        /// <summary>
        /// Загрузить в базу документ, поступивший из внешней сети.
        /// </summary>
        /// <param name="file">Файл документа.</param>
        /// <param name="loadSignatures"><c>true</c>, если требуется загрузка подписей и файла документа <c>false</c>, в противном случае.</param>
        /// <param name="ipAddressSender">IP-адрес отправителя.</param>
        /// <returns>Результат загрузки документа.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] LoadDocumentFromOutside(byte[] file, bool loadSignatures, string ipAddressSender);

        /// <summary>
        /// Выполнить автоматическую переработку по сценарию исполнения регламента для документа.
        /// </summary>
        /// <param name="idDocumentCard">Id документа.</param>
        [OperationContract(IsTerminating = true)]
        void DocumentAutomaticReprocessing(int idDocumentCard);

        /// <summary>
        /// Получить список назначенных типов документов.
        /// </summary>
        /// <returns>Описание типов документов.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] GetDocumentTypes();
    }
}
