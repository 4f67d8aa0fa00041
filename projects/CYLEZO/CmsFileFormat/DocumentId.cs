using System;
using System.Text;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Структура для збереження ідентифікатора документу
    /// </summary>
    public class DocumentId : Asn1Encodable
    {
        /// <summary>
        /// Внутрішній ідентифікатор документу
        /// </summary>
        public String Number { get; set; }

        #region Overrides of Asn1Encodable

        /// <summary>
        /// Перетворити даний сет в Asn1 Object
        /// </summary>
        /// <returns>Об’єкт, що кодуються</returns>
        public override Asn1Object ToAsn1Object()
        {
            // The number is encoded as a UTF8String, and GetInstance reads back only that form.
            return new DerUtf8String(Number);
        }

        /// <summary>
        /// Конвертувати об’єкт набору в його класовий екземпляр
        /// </summary>
        /// <param name="obj">Об’єкт набору</param>
        /// <returns>Об'єкт набору</returns>
        public static DocumentId GetInstance(Object obj)
        {
            // Null is passed through as null, and an existing DocumentId is returned as the same
            // instance.
            if (obj == null || obj is DocumentId)
                return (DocumentId)obj;

            var utf8String = obj as DerUtf8String;
            if (utf8String != null)
                return new DocumentId { Number = utf8String.GetString() };

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        #endregion
    }
}
