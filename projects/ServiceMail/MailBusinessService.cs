/*
 * Sends outgoing documents by SMTP and receives incoming mail, handing each received transport
 * message to a sorter client. SendDocument builds one SMTP request from the configured mail
 * options, takes the recipient from the message's DocumentNumber and derives the subject from the
 * file extension. GetMail runs on the service's scan thread and filters mail through
 * ServiceMail.IsOurMessage, which must be set before it is called. Each received message is
 * unpacked as a zip and parsed. Rejected messages are copied to the damaged-input folder. Failures
 * are rethrown wrapped with a Ukrainian description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYLEZO.ClientService;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.TransportAccess.Mail;
using CYLEZO.BussinesService;
using System.ServiceModel;
using System.Linq;


namespace ServiceMail
{
	[ErrorHandler(LogMessageType = TypeLogMessage.WindowsService, WriteErrorToWindowsLog = true)]
	public class MailBusinessService : ITransportService
	{
        /// <summary>
        /// Loaded once per instance, so every send by this instance uses the same settings
        /// snapshot.
        /// </summary>
        private readonly MailOptions mailOptions = MailOptions.LoadConfig();

        #region ITransportService Members

        void ITransportService.SendDocument(FileMessage message)
		{
			// Login and password are filled only when SMTP authentication is enabled; otherwise
			// both are empty strings.
			var mailStruct = new MailStructure()
			{
			    FromEMailAddresses = mailOptions.EMail, 
                Host = mailOptions.SmtpHost, 
                Port = mailOptions.SmtpPort,
			    UseSsl = mailOptions.IsSmtpSSL, 
                ToEMailAddresses = message.DocumentNumber,
			    Subject = GetMessageSubject(message.FileName),
                Username = mailOptions.UseSmtpAuth ? mailOptions.SmtpLogin  :  string.Empty,
                Password = mailOptions.UseSmtpAuth ? mailOptions.SmtpPassword : string.Empty
			};
		    try
		    {

                // Before sending, sets the shared client session id from the value carried in the
                // current call's context.
                HighUsageClientVariable.CurrentSessionId = GenericContext<string>.Current.Value;
                using (var client = new MemoryStream())
                {
                    // Reads the incoming stream from its current position to its end into a memory
                    // buffer, which is released once the send returns.
                    message.DataStream.CopyTo(client);
                    SmtpClient.SendMessage(mailStruct, message.FileName, client);                    
                }
		    }
		    catch (Exception ex)
		    {
		        // Any failure, including reading the stream, is wrapped with the file name and
		        // recipient; the original stays as the inner exception.
		        throw new Exception(string.Format("Помилка під час відправлення документа '{0}' адресату '{1}'", message.FileName, message.DocumentNumber), ex);
		    }
		}

        /// <summary>
        /// Отримання повідомлень з поштового сервера і запис в локальні папки
        /// </summary>
        public static void GetMail(MailStructure receiveMailStruct)
        {
            var mailStruct = receiveMailStruct;
            var mail = InputMailFactory.CreateMailClient(mailStruct);
            try
            {
                //завантаження повідомлень
                var mailMessages = mail.GetMessages(mailStruct, ServiceMail.IsOurMessage);

                //обробка отриманих повідомлень
                foreach (var keyValue in mailMessages)
                {
                    // Stays null when extraction fails, so the cleanup in the rejected-message
                    // path deletes only files that were actually extracted.
                    List<string> unzipFilePaths = null;
                    byte[] message;
                    try
                    {
                        // The first extracted file whose name starts with "transportMessage",
                        // ignoring case, becomes the message; only that file is deleted after it
                        // is read.
                        unzipFilePaths = ZipUtilities.ExtractFilesFromZip(new MemoryStream(keyValue.Value), ServerOptions.LoadConfig().DirectoryBigDocuments);
                        var transportMessagePath = unzipFilePaths.FirstOrDefault(n => Path.GetFileName(n).StartsWith("transportMessage",
                                                                                                                     StringComparison.OrdinalIgnoreCase));
                        if (string.IsNullOrEmpty(transportMessagePath))
                            throw new ArgumentException("В пакеті, який було отримано через SMTP, відсутнє транспортне повідомлення!");
                        message = File.ReadAllBytes(transportMessagePath);
                        File.Delete(transportMessagePath);
                    }
                    catch (ArgumentException)
                    {
                        // A zip without a transport message ends the whole batch, since this is
                        // rethrown and then wrapped by the outer catch.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Any other extraction failure, for example a message that is not a zip,
                        // sends the raw received bytes to the parser instead.
                        message = keyValue.Value;
                    }
                    try
                    {
                        SorterTransportMessagerClient.ParseDocument(message);
                    }
                    catch (FaultException<ArgumentException>)
                    {
                        try
                        {
                            // The original received bytes, not the unpacked file, are saved under
                            // the message key's file name, and the fault is then rethrown, which
                            // stops processing of the remaining messages.
                            File.WriteAllBytes(Path.Combine(ServerOptions.LoadConfig().DirectoryDamagedInputDocument, Path.GetFileName(keyValue.Key)), keyValue.Value);
                            throw;
                        }
                        finally
                        {
                            if (unzipFilePaths != null) unzipFilePaths.ForEach(File.Delete);
                        }
                             
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure from fetching or processing reaches the caller as this single
                // wrapped exception.
                throw new Exception("Помилка при завантаженні даних з поштового сервера", e);
            }
        }

       
        
        /// <summary>
        /// The text after the last dot is compared case-sensitively with the configured extensions.
        /// For example, "doc.abc", where "abc" is the ticket extension, gives "doc.abc
        /// (Квитанція)". An unmatched extension gives "doc.abc ()".
        /// </summary>
        string GetMessageSubject(string fileName)
		{
			string documentName = string.Empty;
			string ext = string.Empty;
			int i = fileName.LastIndexOf(".", StringComparison.Ordinal);

			if (i != -1)
				ext = fileName.Substring(i + 1);

			if (ext == ServerOptions.LoadConfig().ExtentionTransportMessage)
				documentName = "Документ";
			else if (ext == ServerOptions.LoadConfig().ExtentionTicket)
				documentName = "Квитанція";

			var resultBody = string.Format("{0} ({1})", fileName, documentName);
			return resultBody;
		}
        #endregion
    }
}
