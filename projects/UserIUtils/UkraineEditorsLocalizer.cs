using DevExpress.XtraEditors.Controls;

namespace UserIUtils
{
    /// <summary>
    /// Ukrainian texts of the editors: the message box buttons.
    /// </summary>
    public class UkraineEditorsLocalizer : Localizer
    {
        public override string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                // The same OK and Cancel captions as the grid's filter dialogs.
                case StringId.XtraMessageBoxOkButtonText: return "Прийняти";
                case StringId.XtraMessageBoxCancelButtonText: return "Відміна";
                case StringId.XtraMessageBoxYesButtonText: return "Так";
                case StringId.XtraMessageBoxNoButtonText: return "Ні";
                case StringId.XtraMessageBoxAbortButtonText: return "Перервати";
                case StringId.XtraMessageBoxRetryButtonText: return "Повторити";
                case StringId.XtraMessageBoxIgnoreButtonText: return "Пропустити";
            }
            return base.GetLocalizedString(id);
        }
    }
}
