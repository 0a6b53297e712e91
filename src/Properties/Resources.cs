using System.Drawing;

namespace MelmeVex.Properties
{
    /// <summary>
    /// The program's embedded resources. AppIcon.ico is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Icon AppIcon
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("MelmeVex.Properties.AppIcon.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
