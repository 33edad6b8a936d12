using System.Drawing;

namespace evdaro.Properties
{
    /// <summary>
    /// The library's images, embedded beside this file.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap evdaro_TimingDataGraphics
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("evdaro.Properties.evdaro_TimingDataGraphics.png")); }
        }
    }
}
