using System.Collections;
using System.Linq;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// The settings dialog of the status bar item: the property grid of evdaro, titled, showing
    /// one settings object or the entries of a list of them.
    /// </summary>
    public class EditSettings : evdaro.UserInterface.EditSettings
    {
        public EditSettings(string title, object settings)
            : base(settings is IEnumerable list ? list.Cast<object>().ToArray() : settings)
        {
            this.Text = title;
        }
    }
}
