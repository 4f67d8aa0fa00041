/*
 * Process-wide server settings: service addresses and transport channel settings as name-to-value
 * dictionaries, plus the crypto provider parameters that NKIProvider.GetNKIConnectParam reads, so
 * ProviderParams must be assigned before that call. Besides these holders, it builds time-stamped
 * names for transport files and loads the document type list from DocumentTypes.xml in the
 * application base directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;

namespace CYLEZO.BussinesService
{
    /// <summary>
    /// Хранилище крипто провайдера.
    /// </summary>
    public class HighUsageServerVariable
    {
        /// <summary>
        /// Суфікс, який додається до імені файлу документа під час його відправлення
        /// </summary>
        public const string TransportSuffix = ".transp";

        #region Объявления переменных
        /// <summary>
        /// Адреса сервісів
        /// </summary>
        private static Dictionary<string, string> adressServices;
        /// <summary>
        /// The getter hands out the stored dictionary itself, so a caller that adds or removes
        /// entries changes what every other reader sees.
        /// </summary>
        public static Dictionary<string, string> AdressServices
        {
            get
            {
                return adressServices;
            }
            set
            {
                lock (new object())
                {
                    adressServices = value;
                }
            }
        }

        /// <summary>
        /// Інформація по налаштуванням каналів
        /// </summary>
        private static Dictionary<string, string> transportChannels;
        public static Dictionary<string, string> TransportChannels
        {
            get
            {
                return transportChannels;
            }
            set
            {
                lock (new object())
                {
                    transportChannels = value;
                }
            }
        }

        private static CryptoProviderParams providerParams;
        public static CryptoProviderParams ProviderParams
        {
            get
            {
                return providerParams;
            }
            set
            {
                lock (new object())
                {
                    providerParams = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Appends a hyphen and the local time, to hundredths of a second in hyphen-separated
        /// fields, to the prefix; TransportSuffix is not added here. Two calls with the same prefix
        /// within one hundredth of a second return the same name.
        /// </summary>
        public static string CreateTransportFileName(string prefixName)
        {
            StringBuilder filePath = new StringBuilder(prefixName + "-");

            filePath.AppendFormat("{0}", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.ff"));

            return filePath.ToString();
        }

        public static Dictionary<string, string> GetUserDocumentTypeList()
        {
            try
            {
                XDocument xdoc;
                using (TextReader textReader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\DocumentTypes.xml", Encoding.Default))
                    xdoc = XDocument.Load(textReader);

                // Each child of the root's Types element becomes one entry, keyed by its Oid text
                // and valued by its Name text; a missing Oid gives a null key, and a repeated Oid
                // makes ToDictionary throw.
                var s1 = xdoc.Root.Element("Types").Elements().ToList();

                var dictionary = s1.ToDictionary(el => el.Element("Oid")?.Value, el => el.Element("Name")?.Value);

                if (dictionary.Values.GroupBy(value => value).Any(elem => elem.Count() > 1))
                    throw new Exception("Не повинно бути двох типів документів з однаковою назвою");

                return dictionary;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file or the uniqueness check above, reaches
                // the caller wrapped in one exception with the original as InnerException.
                throw new Exception("Помилка під час отримання переліку типів документів", ex);
            }
        }
    }
}
