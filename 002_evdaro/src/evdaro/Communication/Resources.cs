using System.Drawing;

namespace evdaro.Communication.Properties
{
    /// <summary>
    /// The button images of the Windows Forms dialogs, embedded from Communication/Resources.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Add
        {
            get { return Load("Add.png"); }
        }

        internal static Bitmap Delete
        {
            get { return Load("Delete.png"); }
        }

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("evdaro.Communication.Properties." + name));
        }
    }
}
