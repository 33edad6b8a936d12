using System.Globalization;
using System.Resources;

namespace evdaro.Wpf
{
    /// <summary>
    /// The library's texts, from Strings.resx.
    /// </summary>
    public class Strings
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("evdaro.Wpf.Strings", typeof(Strings).Assembly);
                return resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string About
        {
            get { return ResourceManager.GetString("About", Culture); }
        }

        public static string Enabled
        {
            get { return ResourceManager.GetString("Enabled", Culture); }
        }

        public static string Disabled
        {
            get { return ResourceManager.GetString("Disabled", Culture); }
        }

        public static string None
        {
            get { return ResourceManager.GetString("None", Culture); }
        }

        public static string Error
        {
            get { return ResourceManager.GetString("Error", Culture); }
        }

        public static string UnableToLoadExcelFile
        {
            get { return ResourceManager.GetString("UnableToLoadExcelFile", Culture); }
        }
    }
}
