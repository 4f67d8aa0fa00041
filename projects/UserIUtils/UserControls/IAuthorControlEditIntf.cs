/*
 * Declares a contract: an event raised with ScControlEventVar values, plus a write-only default
 * value.
 */
namespace UserIUtils.UserControls
{
    public delegate void EventChangeControlValues(ScControlEventVar eventArg);
    public interface IAuthorControlEditIntf
    {
        event EventChangeControlValues ScControlEditOnChangeValues;
        object SetAsDefaultValue{set;}
    }
}
