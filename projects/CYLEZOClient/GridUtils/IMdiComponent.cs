/*
 * Contract for a component that supplies its display name; UserGridForm returns its caption
 * constant.
 */
namespace CYLEZO.Client.GridUtils
{
    public interface IMdiComponent
    {
        string GetNameComponentUA();
    }
}
