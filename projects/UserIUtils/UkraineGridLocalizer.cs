/*
 * Supplies Ukrainian captions to the DevExpress grid. It covers the column filter popup, the
 * custom filter dialog, the filter builder and the find panel. It overrides GridLocalizer and
 * switches on the requested GridStringId. Identifiers without a case here get the base text. The
 * texts take effect only when this localizer is the one the grid uses.
 */
using DevExpress.XtraGrid.Localization;

namespace UserIUtils
{
    public class UkraineGridLocalizer : GridLocalizer
    {
        public override string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                #region FilterPopup
                // PopupFilterCustom and CustomFilterDialogFormCaption return the same text. The
                // popup entry and the dialog it opens therefore carry one name.
                case GridStringId.PopupFilterCustom: // Інший варіант фільтра
                    return "Фільтр користувача";
                case GridStringId.PopupFilterAll: //  Фільтр ВСІ
                    return "Всі";
                case GridStringId.PopupFilterBlanks:
                    return "Пусті значення";
                case GridStringId.PopupFilterNonBlanks:
                    return "Непусті значення";
                case GridStringId.CustomFilterDialogCaption:
                    return "Показати записи, що задовольняють умовам";
                case GridStringId.CustomFilterDialogFormCaption:
                    return "Фільтр користувача";
                #endregion

                #region FilterEditor
                // Stacked cases let the custom filter dialog and the filter builder share one OK
                // caption and one Cancel caption.
                case GridStringId.CustomFilterDialogOkButton:
                case GridStringId.FilterBuilderOkButton: return "Прийняти";
                case GridStringId.CustomFilterDialogCancelButton:
                case GridStringId.FilterBuilderCancelButton:
                    return "Відміна";

                case GridStringId.CustomFilterDialogRadioAnd: return "і";
                case GridStringId.CustomFilterDialogRadioOr: return "або";
                case GridStringId.CustomFilterDialogClearFilter: return "Очистити фільтр";
                // The filter panel's customize button and the FilterBuilderCaption case below
                // share one text. The button and the builder window it leads to are therefore
                // labelled alike.
                case GridStringId.FilterPanelCustomizeButton: return "Редагування фільтра";

                case GridStringId.FilterBuilderApplyButton:
                    return "Застосувати";
                    #endregion

                // This case sits outside the FilterEditor region, but the region markers do not
                // affect the switch.
                case GridStringId.FilterBuilderCaption:
                    return "Редагування фільтра";

                #region Find Dialog
                case GridStringId.FindControlFindButton:
                    return "Знайти";
                case GridStringId.FindControlClearButton:
                    return "Очистити";
                #endregion
            }
            // Identifiers without a case here fall back to the base localizer's text.
            return base.GetLocalizedString(id);
        }
    }
}
