/*
 * Defines a WCF message contract that sends a file's bytes as a stream in the message body, with
 * its name, document number, length and card id carried as SOAP headers.
 */
using System.ServiceModel;
using System.IO;
namespace CYLEZO.BussinesService
{
    [MessageContract]
    public class FileMessage
    {
        private string fileName;
        private string documentNumber;
        private int length;
        private int idDocumentCard;
        private Stream dataStream;

        /// <summary>
        /// MustUnderstand makes the receiving side fault if it does not process this header, and
        /// each of the other headers sets it too.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        [MessageHeader(MustUnderstand = true)]
        public string DocumentNumber
        {
            get { return documentNumber; }
            set { documentNumber = value; }
        }

        [MessageHeader(MustUnderstand = true)]
        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        [MessageHeader(MustUnderstand = true)]
        public int IdDocumentCard
        {
            get { return idDocumentCard; }
            set { idDocumentCard = value; }
        }

        /// <summary>
        /// The stream is the only body member, as WCF requires when a message is streamed.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream DataStream
        {
            get { return dataStream; }
            set { dataStream = value; }
        }
    }
}
