namespace UserIUtils.UserControls
{
    using System;
    using System.IO;

    /// <summary>
    /// Filled by a QueryOfFile handler: the content and name of the file to save, or the message
    /// shown instead of saving.
    /// </summary>
    public class QueryOfFileEventArgs : EventArgs
    {
        public Stream FileContentStream { get; set; }

        public string FileName { get; set; }

        public string ErrorMessage { get; set; }
    }
}
