/*
 * Modes an edit form opens in, each tagged with a descriptive attribute.
 */
namespace CYLEZO.Client.GridUtils
{
    using GeneralUseLibrary;

    public enum ModeEditForm
    {
        [EnumDescription("Додавання")]
        Add,
        [EnumDescription("Редагування")]
        Edit,
        [EnumDescription("Перегляд")]
        View
    }
}
