namespace UserIUtils.UserControls
{
    using System;

    /// <summary>
    /// Argument of IAuthorControlEditIntf.ScControlEditOnChangeValues.
    /// </summary>
    public class ScControlEventVar : EventArgs
    {
    }
}
