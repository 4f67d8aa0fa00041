/*
 * Decodes and encodes an ASN.1 sequence describing a base document: optional raw document bytes, a
 * document id, an optional application name and optional comments. GetInstance accepts an existing
 * instance, an Asn1Sequence or a CmsTypedStream, and hands sequences to the private constructor
 * for positional decoding. ToAsn1Object writes the fields back as a DER sequence in the same
 * order. Type is filled only from a stream's content type and is never encoded.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;

namespace CmsFileFormat
{
    /// <summary>
    /// Клас для роботи з базовим документом
    /// </summary>
    public class BaseDocument : Asn1Encodable, IDocument
    {
        public static readonly DerObjectIdentifier BaseDocAttrOid = new DerObjectIdentifier("1.3.6.1.4.1.27990.2.6.3");

        #region Data
        private byte[] _document;
        private string _application;
        private string _comments;
        private DocumentId _documentId;
        private DerObjectIdentifier _type;
        
        /// <summary>
        /// Базовий документ
        /// </summary>
        public byte[] Document { get { return _document; } set { _document = value; } }
        /// <summary>
        /// Додаток, за допомогою якого сформовано документ
        /// </summary>
        public string Application { get { return _application; } set { _application = value; } }
        /// <summary>
        /// Коментарі для автора документа
        /// </summary>
        public string Comments { get { return _comments; } set { _comments = value; } }
        /// <summary>
        /// Ідентифікатор документа (база даних)
        /// </summary>
        public DocumentId DocumentId { get { return _documentId; } set { _documentId = value; } }
        /// <summary>
        /// Тип файлу зі структури CmsTypedData
        /// </summary>
        public DerObjectIdentifier Type { get { return _type; } set { _type = value; } }
        #endregion

        /// <summary>
        /// Конструктор для створення порожнього клату
        /// </summary>
        public BaseDocument()
        {}

        /// <summary>
        /// Метод перетворює об'єкт у формат BaseDocument
        /// </summary>
        /// <param name="obj">Об'єкт</param>
        /// <param name="isFromGate">false - контейнер з інформацією від сервісу</param>
        public static BaseDocument GetInstance(object obj, bool isFromGate)
        {
            // A null input yields null, and an existing instance is returned as is rather than
            // copied.
            if (obj == null || obj is BaseDocument)
                return (BaseDocument)obj;

            var s = obj as Asn1Sequence;
            if (s != null)
            {
                // Up to four elements fit the longest layout: document bytes, id, application and
                // comments.
                if (s.Count > 4 || s.Count < 1)
                    throw new ArgumentException("Невірний розмір послідовності для BaseDocument");
                return new BaseDocument(s, isFromGate);
            }

            var cts = obj as CmsTypedStream;
            if (cts != null)
            {
                // The stream content must hold one ASN.1 object, which is decoded recursively
                // through the sequence branch.
                var aIn = new Asn1InputStream(cts.ContentStream);
                var res = GetInstance(aIn.ReadObject(), isFromGate);
                // Type is assigned after decoding because the sequence itself carries no content
                // type.
                res.Type = new DerObjectIdentifier(cts.ContentType);
                return res;
            }

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        /// <summary>
        /// Конструктор для створення об'єкту з послідовності
        /// </summary>
        /// <param name="seq">Послідовність з даними</param>
        /// <param name="isFromGate">false - контейнер з інформацією від сервісу</param>
        private BaseDocument(Asn1Sequence seq, bool isFromGate)
        {
            try
            {
                int i = 0;
                // With isFromGate, element 0 holds the document bytes and every later field shifts
                // by one. For example, a four-element sequence gives i = 1, id at 1, application
                // at 2 and comments at 3, since Count equals i + 3.
                if (isFromGate)
                {
                    Document = Asn1OctetString.GetInstance(seq[0]).GetOctets();
                    i = 1;
                }
                DocumentId = DocumentId.GetInstance(seq[i]);
                if (seq.Count > i + 1)
                {
                    Application = DerUtf8String.GetInstance(seq[i + 1]).GetString();
                    // Comments are read only when exactly one element follows the application.
                    if (seq.Count == i + 3)
                        Comments = DerUtf8String.GetInstance(seq[i + 2]).GetString();
                }
            }
            catch (Exception ex)
            {
                // Any decode failure, such as a wrong element type or a too-short sequence, is
                // rethrown as ArgumentException with the cause kept as the inner exception.
                throw new ArgumentException("Невідомий тип об’єкту у наборі!", ex);
            }
        }

        /// <summary>
        /// Асн1 представлення
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            var cw = new Asn1EncodableVector();
            // Document bytes are written only when present, so the output matches the isFromGate
            // layout only in that case.
            if (Document != null)
            {
                cw.Add(new DerOctetString(Document));
            }
            cw.Add(DocumentId);
            if (!string.IsNullOrEmpty(Application))
            {
                cw.Add(new DerUtf8String(Application));
                if (!string.IsNullOrEmpty(Comments))
                    cw.Add(new DerUtf8String(Comments));
            }
            else
            {
                // An empty application string is written before the comments so they still land at
                // id + 2, where the decoder looks for them.
                if (!string.IsNullOrEmpty(Comments))
                {
                    cw.Add(new DerUtf8String(string.Empty),
                        new DerUtf8String(Comments));
                }
            }
            return new DerSequence(cw).ToAsn1Object();
        }
    }
}
