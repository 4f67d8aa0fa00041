namespace CYLEZO.Client.Properties
{
    using System.Drawing;

    /// <summary>
    /// The images the forms load from the client's resources: blank placeholders of the sizes the
    /// forms show them at.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap file_del
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
