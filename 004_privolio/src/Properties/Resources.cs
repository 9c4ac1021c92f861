using System.Drawing;

namespace privolio.Properties
{
    /// <summary>
    /// The program's art: the tray icon and the installer image. The original art is missing, so
    /// both are blank placeholders drawn in code.
    /// </summary>
    internal static class Resources
    {
        internal static Icon _1283339962_update_manager
        {
            get
            {
                using (Bitmap bm = new Bitmap(16, 16))
                {
                    return Icon.FromHandle(bm.GetHicon());
                }
            }
        }

        internal static Image adept_installer
        {
            get { return new Bitmap(128, 128); }
        }
    }
}
