/*
 * Copies an input stream into an output stream in 2048-byte chunks, from the current position to
 * the end.
 */
namespace CYLEZO.BussinesService
{
    using System.IO;

    /// <summary>
    /// Копирует данные потока ввода в поток вывода.
    /// </summary>
    public static class StreamExtensions
    {
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[2048];
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, 2048)) > 0)
            {
                // Writes only bytesRead bytes, since a read may fill just part of the buffer.
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
