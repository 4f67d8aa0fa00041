namespace UserIUtils.Types
{
	using System;
	using System.IO;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    /// <summary>
	/// Summary description for FileUtil.
	/// </summary>
	public static class FileUtil
	{ 

		public static byte[] FileNamePlusFileBodyToBinary(string fileFullPath)
		{
			if(string.IsNullOrEmpty(fileFullPath))
				throw new ArgumentNullException("fileFullPath", "File full path can not be null or empty.");

			FileInfo fileInfo = new FileInfo(fileFullPath);
            if (fileInfo.Exists)
            {
                byte[] fileBody = File.ReadAllBytes(fileFullPath);

                // Only the file name part of the path is stored, not the directory.
                return FileNamePlusFileBodyToBinary(fileInfo.Name, fileBody);
            }
            else
            {
                throw new FileNotFoundException(string.Format("File {0} was not found", fileFullPath));
            }
		}

        /// <summary>
        /// Method converts the file name and file byte [] array, a byte [] array format for storage (including z940x)
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="fileBody">Array byte [], a byte [] view</param>
        public static byte[] FileNamePlusFileBodyToBinary(string fileName, byte[] fileBody)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName", "File name can not be null or empty.");

            // Cutting file name from file's path
            if (fileName.IndexOf("\\") != -1)
                fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);

            // To convert a string file name to a byte
            byte[] tmp = System.Text.Encoding.Default.GetBytes(fileName);

            // The length goes in a two-byte header, so it must fit in Int16; readers accept only
            // up to 255.
            if (tmp.Length > Int16.MaxValue)
            {
                throw new Exception("File name length can not be greater than " + Int16.MaxValue.ToString() + " bytes");
            }
            try
            {
                // Output for now
                byte[] result = new byte[fileBody.Length + tmp.Length + 2];

                // The layout is two length bytes, high byte first, then the name, then the body; a
                // 5-byte name puts the body at offset 7.
                Array.ConstrainedCopy(tmp, 0, result, 2, tmp.Length);
                Array.ConstrainedCopy(fileBody, 0, result, tmp.Length + 2, fileBody.Length);

                // Declare an integer variable named
                Int16 tmpInt16;
                // Get the length of the source byte array
                tmpInt16 = (Int16)tmp.Length;
                // To take the top 8 digits
                result[0] = (byte)(tmpInt16 >> 8);
                // Shift left 8 binary bits
                tmpInt16 <<= 8;
                // Already drenched head of the byte, and then shifted to the right 8-bit binary
                result[1] = (byte)(tmpInt16 >> 8);

                return result;
            }
            catch (OutOfMemoryException)
            {
                XtraMessageBox.Show("Слишком большой размер файла", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure a message is shown and an empty array is returned, not an exception,
                // so callers must check for length zero.
                return new byte[0];
            }
            catch (Exception err)
            {
                XtraMessageBox.Show(err.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new byte[0];
            }
        }

        public static string GetFileNameFromContent(this byte[] content)
        {
            Int16 fileNameLength;

            // The length is read back as high byte times 256 plus low byte, for example bytes 0x01
            // and 0x2C give 300.
            fileNameLength = (Int16)(content[0] << 8);
            fileNameLength += content[1];

            // Names over 255 bytes are refused here even though packing allows up to
            // Int16.MaxValue.
            if (fileNameLength > 255)
                throw new FormatException("Incorrect file format. First two bytes should specify file name length.");

            return System.Text.Encoding.Default.GetString(content, 2, fileNameLength);
        }

        public static byte[] GetFileBodyFromContent(this byte[] content)
        {
            if (content == null || content.Length == 0)
                throw new ArgumentNullException("content", "content should not be null or empty.");

            Int16 fileNameLength;

            fileNameLength = (Int16)(content[0] << 8);
            fileNameLength += content[1];

            if (fileNameLength > 255)
                throw new FormatException("Incorrect file format. First two bytes should specify file name length.");

            // The body is everything after the header and the name; content shorter than 2 plus
            // the name length throws.
            byte[] result = new byte[content.Length - 2 - fileNameLength];
            Array.ConstrainedCopy(content, 2 + fileNameLength, result, 0, result.Length);
            return result;
        }

        private static bool IsContainsNameAndContent(byte[] content)
        {
            if (content == null || content.Length == 0)
                return false;

            Int16 fileNameLength;
            fileNameLength = (Int16)(content[0] << 8);
            fileNameLength += content[1];
            // A name length of 0 counts as no name here, though the readers accept it.
            return fileNameLength <= 255 && fileNameLength > 0;
        }

        /// <summary>
        /// Method converts the string and the size you specify a byte array[] for storage (including z 940x)
        /// </summary>
        /// <param name="name">Array source file name</param>
        /// <param name="length">Returns the size of byte[]</param>
        public static byte[] StringToByteArray(string name, out Int64 length)
        {
            #region определения переменных

            length = 0;
            byte[] tmpInt16V;

            #endregion

            #region Проверка входящих данных на коректность

            if (string.IsNullOrEmpty(name))
            {
                return new byte[0];
            }

            // This checks characters, not encoded bytes; the length stored below is the byte count
            // from Encoding.Default.
            if (name.Length + 2 > Int16.MaxValue)
            {
                return new byte[0];
            }

            #endregion

            // Convert the source text to a byte array[]
            byte[] tmp = System.Text.Encoding.Default.GetBytes(name);
            // Determine the array[] of bytes to store the length of the input source and
            // Two arrangements to determine the size of the given array[]
            tmpInt16V = new byte[tmp.Length + 2];

            // Declare an integer variable named
            Int16 tmpInt16;
            // Get the length of the source byte array
            tmpInt16 = (Int16)tmp.Length;
            // To take the top 8 digits
            byte tmpInt16VByte1 = (byte)(tmpInt16 >> 8);
            // Shift left 8 binary bits
            tmpInt16 <<= 8;
            // Already drenched head of the byte, and then shifted to the right 8-bit binary
            byte tmpInt16VByte2 = (byte)(tmpInt16 >> 8);
            // Set the value of the array tmpInt16v
            tmpInt16V[0] = tmpInt16VByte1;
            // Same header as FileNamePlusFileBodyToBinary: high byte, then low byte of the name
            // length.
            tmpInt16V[1] = tmpInt16VByte2;

            //Copy the array contents source did tmpInt16v start with NN item
            Array.Copy(tmp, 0, tmpInt16V, 2, tmp.Length);

            // Back up dimensions created arrangements
            length = tmpInt16V.LongLength;
            // Return arrangement
            return tmpInt16V;
        }
    }
}
