using System.Linq;
using System.Windows;
using System.Resources;
using evdaro.Localization;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Localization
{
    /// <summary>
    /// Binds the shared WPF localization support to this assembly's string resources.
    /// </summary>
    public class Localization : WpfLocalization
    {
        /// <summary>
        /// Gets the resource manager containing all strings.
        /// </summary>
        /// <returns>The resource manager.</returns>
        public override System.Resources.ResourceManager GetResourceManager()
        {
            // The fully qualified name avoids a clash with this class, which is also named
            // Localization.
            return global::evdaro.CameraCapture.Localization.Strings.ResourceManager;
        }

        /// <summary>
        /// Gets a text from the localization
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="arr">The formatting parameters.</param>
        /// <returns>The localized text.</returns>
        public static new string GetText(string key, params string[] arr)
        {
            // The static overload hides the base member and always reads from this assembly's
            // strings.
            return WpfLocalization.GetText(global::evdaro.CameraCapture.Localization.Strings.ResourceManager, key, arr);
        }
    }
}
