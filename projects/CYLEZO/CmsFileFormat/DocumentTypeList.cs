using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Структура для збереження типів документів
    /// </summary>
    public class DocumentTypeList : Asn1Encodable
    {
        ///<summary>
        /// Додає тип документа в множину
        ///</summary>
        ///<param name="id">Ідентифікатор типу документа</param>
        ///<param name="name">Назва типу документу</param>
        ///<exception cref="T:System.ArgumentNullException">Значення key - null</exception>
        ///<exception cref="T:System.ArgumentException">Element with the same key exist in the document type list</exception>
        public void Add(String id, String name)
        {
            // A duplicate or null id throws from Dictionary, so each type OID can appear only
            // once.
            typeList.Add(id, name);
        }

        /// <summary>
        /// Перетворити даний сет в Asn1 Object
        /// </summary>
        /// <returns>Об’єкт, що кодуються</returns>
        public override Asn1Object ToAsn1Object()
        {
            var typeSeqVect = new Asn1EncodableVector();
            // The encoding order follows Dictionary enumeration, which is not guaranteed to be
            // insertion order.
            foreach (var type in typeList)
            {
                var attr = new Asn1EncodableVector(new Asn1Encodable[]{});
                // The id must be a valid dotted OID, otherwise the DerObjectIdentifier constructor
                // throws during encoding.
                attr.Add(new DerObjectIdentifier(type.Key));
                attr.Add(new DerUtf8String(type.Value));
                var docType = new DerSequence(attr);
                // Each (OID, name) pair is wrapped in one extra sequence, giving SEQUENCE OF
                // SEQUENCE { SEQUENCE { OID, UTF8String } }.
                typeSeqVect.Add(new DerSequence(docType));
            }

            return new DerSequence(typeSeqVect);
        }


        private Dictionary<String, String> typeList = new Dictionary<string, string>();
    }
}
