using GeneralUseLibrary = CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Client
{
    /// <summary>
    /// Константи загального призначення клієнтського додатку
    /// </summary>
    public static class ClientAplicationConstant
    {
        /// <summary>
        /// Стандартний розмір сертифіката користувача.
        /// Відповідно обмежимо розмір файла сертифіката 20К
        /// </summary>
        public const int SizeFileCertificate = 20 * 1024;

        /// <summary>
        /// Об'єкт для оновлення списків форм
        /// </summary>
        public static GridUpdateManager ListFormsForRefresh;

        /// <summary>
        /// Зупинити або дозволити автоматичне оновлення зареєстрованих форм
        /// </summary>
        public static bool StopUpdateList;

        /// <summary>
        /// Data containing the necessary parameter for using NKI service.
        /// </summary>
        private static readonly NkiData UserNkiParams = new NkiData();

        /// <summary>
        /// Data containing the necessary parameter for using NKI for stamp service.
        /// </summary>
        private static readonly NkiData StampNkiParams = new NkiData();

        /// <summary>
        /// Gets the NKI parameters.
        /// </summary>
        /// <param name="isStamp">Indicates that the NKI service is needed for the stamp signature;
        ///     <see langword="false" /> for the user signature.</param>
        /// <returns>The NKI parameters</returns>
        public static object GetNkiParams(bool isStamp)
        {
            // User and stamp signing keep separate connection parameters, so a PIN entered on the
            // user's key does not unlock the stamp key and the reverse.
            return isStamp ? StampNkiParams.NkiParams : UserNkiParams.NkiParams;
        }

        /// <summary>
        /// Sets the NKI parameters.
        /// </summary>
        /// <param name="isStamp">Indicates that the NKI service is needed for the stamp signature;
        ///     <see langword="false" /> for the user signature.</param>
        /// <param name="nkiParams">The NKI parameters.</param>
        public static void SetNkiParams(bool isStamp, object nkiParams)
        {
            // Written after a successful key choice so later signings of the same kind can reuse
            // the open connection without asking for the PIN again.
            if (isStamp)
                StampNkiParams.NkiParams = nkiParams;
            else
                UserNkiParams.NkiParams = nkiParams;
        }

        /// <summary>
        /// Gets the NKI device name.
        /// </summary>
        /// <param name="isStamp">Indicates that the NKI service is needed for the stamp signature;
        ///     <see langword="false" /> for the user signature.</param>
        /// <returns>The NKI device name.</returns>
        public static string GetDeviceName(bool isStamp)
        {
            // Stays null until a device has been chosen at least once for that kind of signing.
            return isStamp ? StampNkiParams.DeviceName : UserNkiParams.DeviceName;
        }

        /// <summary>
        /// Sets the NKI device name.
        /// </summary>
        /// <param name="isStamp">Indicates that the NKI service is needed for the stamp signature;
        ///     <see langword="false" /> for the user signature.</param>
        /// <param name="deviceName">The NKI device name.</param>
        public static void SetDeviceName(bool isStamp, string deviceName)
        {
            // Stored together with the parameters; both are later passed to the PIN check, so they
            // should always be set as a pair.
            if (isStamp)
                StampNkiParams.DeviceName = deviceName;
            else
                UserNkiParams.DeviceName = deviceName;
        }

        /// <summary>
        /// Class that contains the NKI parameters.
        /// </summary>
        private class NkiData
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ClientAplicationConstant.NkiData" /> class.
            /// </summary>
            public NkiData()
            {
                // Each holder starts with fresh connection parameters; both are created when the
                // static class is first used.
                NkiParams = GeneralUseLibrary.NKIProvider.GetNKIConnectParam();
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the NKI parameters.
            /// </summary>
            /// <value>The NKI parameters.</value>
            public object NkiParams { get; set; }

            /// <summary>
            /// Gets or sets the NKI device name.
            /// </summary>
            /// <value>The NKI device name.</value>
            public string DeviceName { get; set; }

            #endregion
        }
    }
}
