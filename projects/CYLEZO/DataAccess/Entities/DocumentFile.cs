/*
 * Stored file of a document card. Its name, length, path, body and hash text are copied from a
 * view, and a static helper computes the hash text from a stream.
 */
using System.IO;
using AppliedProtection;
using CYLEZO.DataAccess.Views;
using EvdeLia;
using IxdeVio;

namespace CYLEZO.DataAccess.Entities
{
    public class DocumentFile
    {
        public DocumentFile()
        {
        }

        public DocumentFile(DocumentFileView view)
        {
            // A view Id of zero or less is not copied, so Id stays 0.
            if (view.Id > 0)
                Id = view.Id;
            NameFile = view.NameFile;
            Length = view.Length;
            FilePath = view.FilePath;
            FileBody = view.FileBody;
            Hash = view.Hash;
        }

        public virtual int Id { get; set; }
        public virtual DocumentCard DocumentCard { get; set; }
        public virtual string NameFile { get; set; }
        public virtual int Length { get; set; }
        public virtual string FilePath { get; set; }
        public virtual byte[] FileBody { get; set; }
        public virtual string Hash { get; set; }

        /// <summary>
        /// Геш ГОСТ 34.311 вмісту потоку (таблиця замін ДКЕ №1, як у підписі) у шістнадцятковому
        /// вигляді; потік, що підтримує позиціювання, читається з початку.
        /// </summary>
        public static string GetHash(Stream stream)
        {
            // Rewinding makes the hash cover the whole stream even after earlier reads. A stream
            // that cannot seek is hashed from its current position.
            if (stream.CanSeek)
                stream.Position = 0;
            var digest = new Gost34311(TimeStampFactory.sBoxDKE1, null);
            // The stream is read in 81920-byte chunks, so a large file never has to be held in
            // memory whole. Only the bytes actually read in each pass are fed to the digest.
            var buffer = new byte[81920];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                digest.Hash(buffer, read);
            // HexEncoding writes two uppercase digits per byte, so a 32-byte digest becomes 64
            // characters. The stream is left open.
            return HexEncoding.ToString(digest.HashEnd());
        }
    }
}
