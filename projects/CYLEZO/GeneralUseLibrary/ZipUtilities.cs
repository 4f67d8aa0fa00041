/*
 * Packs files or caller-supplied streams into a zip file on disk and returns that file open and
 * rewound, and unpacks a zip stream into one flat directory. Each packing method writes the
 * archive through ZipOutputStream and leaves the underlying FileStream open at position zero, so
 * the caller owns it and must dispose it. Entry names are encoded with code page 866, set once
 * before any member here runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// Class containing zip utilities functions
    /// </summary>
    public static class ZipUtilities
    {
        /// <summary>
        /// Suffix of the temp file name; each call of the public overload writes its own file.
        /// </summary>
        private const string ZipFileName = "FilePacket.zip";

        static ZipUtilities()
        {
            // ZipConstants.DefaultCodePage is a static SharpZipLib setting, so this also changes
            // name encoding for any other zip work in the process.
            ZipConstants.DefaultCodePage = Encoding.GetEncoding(866).CodePage;
        }

        /// <summary>
        /// Загрузка файлів в zip-архів
        /// </summary>
        /// <param name="fullFileNames">Шляхи и імена добавляемых файлів</param>
        public static FileStream CreateZippedFileStream(IEnumerable<string> fullFileNames)
        {
            // A GUID in "N" form (32 hex digits) starts the name, so concurrent calls get separate
            // files; nothing here deletes the file after use.
            var resultFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + ZipFileName);
            
            return CreateZippedFileStream(fullFileNames, resultFilePath);
        }

        /// <summary>
        /// Stores entries without compression (level 0) and names them with the dictionary values
        /// unchanged. It takes ownership of the key streams, disposing each one after it is copied.
        /// The file at resultFilePath is created or overwritten.
        /// </summary>
        public static FileStream CreateZippedFileStream(Dictionary<Stream, string > streams, string resultFilePath)
        {
            try
            {
                var fs = new FileStream(resultFilePath, FileMode.Create, FileAccess.ReadWrite);

                using (var zipOutput = new ZipOutputStream(fs))
                {
                    zipOutput.SetLevel(0);

                    var buffer = new byte[4096];

                    foreach (var stream in streams)
                    {
                        var entry = new ZipEntry(stream.Value)
                                        {
                                            DateTime = DateTime.Now
                                        };
                        zipOutput.PutNextEntry(entry);

                        using (stream.Key)
                        {
                            int sourceBytes;
                            do
                            {
                                // Copies in 4096-byte chunks until Read returns 0; the last pass
                                // writes zero bytes.
                                sourceBytes = stream.Key.Read(buffer, 0, buffer.Length);
                                zipOutput.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }

                    }

                    // Closing zipOutput writes the archive's central directory; without this line
                    // it would also close fs, and the returned stream would be unusable.
                    zipOutput.IsStreamOwner = false;
                    zipOutput.Close();
                }

                // Rewinds so the caller reads the archive from its first byte.
                fs.Position = 0;

                return fs;
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час формування архіву з документів", ex);
            }
        }

        /// <summary>
        /// Загрузка файлів в zip-архів
        /// </summary>
        /// <param name="fullFileNames">Шляхи и імена добавляемых файлів</param>
        /// <param name="resultFilePath">Шлях до файлу архіву, который будет создан</param>
        private static FileStream CreateZippedFileStream(IEnumerable<string> fullFileNames, string resultFilePath)
        {
            try
            {
                FileStream fs = new FileStream(resultFilePath, FileMode.Create);

                using (var zipOutput = new ZipOutputStream(fs))
                {
                    // Maximum compression (level 9), unlike the stream overload, which stores
                    // entries as they are.
                    zipOutput.SetLevel(9);

                    var buffer = new byte[4096];

                    foreach (var fileName in fullFileNames)
                    {
                        // Entries take only the file name, with lowercase 'і' and 'ї' replaced by
                        // '_': "звіт.pdf" becomes "зв_т.pdf". Uppercase forms are left as they
                        // are.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(fileName).Replace('і', '_').Replace('ї', '_'))
                        {
                            DateTime = DateTime.Now
                        };
                        zipOutput.PutNextEntry(entry);

                        using (FileStream fileStream = File.OpenRead(fileName))
                        {
                            int sourceBytes;
                            do
                            {
                                sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                zipOutput.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }

                    zipOutput.IsStreamOwner = false;
                    zipOutput.Close();
                }

                fs.Position = 0;

                return fs;
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час формування архіву з документів", ex);
            }
        }

        /// <summary>
        /// Выгрузка файлів из zip-архива
        /// </summary>
        /// <param name="zipFileStream">Поток, содержащий содержимое архива</param>
        /// <param name="directoryToUnzip">Дірректорія, в которую будет производиться выгрузка файлов</param>
        /// <returns>Массив путей созданий файлов</returns>
        public static List<string> ExtractFilesFromZip(Stream zipFileStream, string directoryToUnzip)
        {
            List<string> resultFileList = new List<string>();

            using (ZipInputStream zipInput = new ZipInputStream(zipFileStream))
            {
                ZipEntry theEntry;

                while ((theEntry = zipInput.GetNextEntry()) != null)
                {
                    byte[] buffer = new byte[4096];

                    // Directory entries are skipped, and Path.GetFileName drops any folders. So
                    // "a/x.txt" and "b/x.txt" both land in directoryToUnzip as x.txt, the second
                    // overwriting the first, while the list holds that path twice.
                    if (theEntry.IsDirectory)
                        continue;

                    string newFilePath = Path.Combine(directoryToUnzip, Path.GetFileName(theEntry.Name));

                    resultFileList.Add(newFilePath);

                    // The target directory is created only when the first file entry arrives, so
                    // an archive with no files creates nothing and returns an empty list.
                    if (Directory.Exists(directoryToUnzip) == false)
                        Directory.CreateDirectory(directoryToUnzip);

                    using (FileStream streamWriter = File.Create(newFilePath))
                    {
                        StreamUtils.Copy(zipInput, streamWriter, buffer);
                    }
                }
            }
            return resultFileList;
        }
    }
}
