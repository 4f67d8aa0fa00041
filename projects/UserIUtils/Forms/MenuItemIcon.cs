/*
 * Names the icons that menu items can show. New through Copy are numbered in order from 0 to 18,
 * and the later members only reuse those numbers.
 */
namespace UserIUtils.Forms
{
    public enum MenuItemIcon
    {
        /// <summary>
        /// New is 0, and each member down to Copy takes the next number. Inserting a member here
        /// would shift every later index and every alias that points at it.
        /// </summary>
        New,
        Edit,
        Delete,
        Search,
        CheckSignature,
        Send,
        Sign,
        Wizard,
        DetailedCheckSign,
        DetailPrw,
        DocumentStatus,
        ErrorInfo,
        DocumentType,
        History,
        Preview,
        WizardLoop,
        Refresh,
        Save,
        Copy,

        // Other names the menus use; each is the index of the image it shows. None shows no image.
        None = -1,
        /// <summary>
        /// An alias shares its target's value, so Add == New is true. Enum.ToString or Enum.GetName
        /// on that value may return either name.
        /// </summary>
        Add = New,
        Append = New,
        Remove = Delete,
        Find = Search,
        Update = Refresh,
        CopyTableCell = Copy,
        CopyText = Copy,
        View = Preview,
        Document = Preview,
        Document_Preview = Preview,
        DocumentAttach = Preview,
        Show_Property = Preview,
        Preview_Description = DetailPrw,
        PaperProperties = CheckSignature,
        Certification = DetailedCheckSign,
        Status = DocumentStatus,
        MessageStatus = DocumentStatus,
        Control_4 = DocumentStatus,
        EnvelopeShow = History,
        HistoryStateDocument = History,
        History3 = History,
        Signed = Sign,
        Signature = Sign,
        EnvelopeSend = Send,
        Autoreport = WizardLoop,
        DocumentSave = Save,
        CertificatBlankGreen = Save,
        Information = ErrorInfo
    }
}
