namespace UserIUtils.Forms
{
    /// <summary>
    /// Names the icons that can be attached to menu items.
    /// </summary>
    public enum MenuItemIcon
    {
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
        Copy
    }
}
