namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// Gives the client that reads incoming mail by the protocol the settings name.
    /// </summary>
    public static class InputMailFactory
    {
        /// <summary>
        /// An IMAP4 client when UseImap4 is set, else a POP3 client.
        /// </summary>
        public static InputMailClient CreateMailClient(MailStructure mail)
        {
            return mail.UseImap4 ? (InputMailClient)new Imap4MailClient() : new Pop3MailClient();
        }

        /// <summary>
        /// Connects to the incoming mail server, logs in and disconnects. Throws when the server
        /// cannot be reached or refuses the login.
        /// </summary>
        public static void Connect(MailStructure mail)
        {
            using (var service = CreateMailClient(mail).Open(mail))
                service.Disconnect(true);
        }
    }
}
