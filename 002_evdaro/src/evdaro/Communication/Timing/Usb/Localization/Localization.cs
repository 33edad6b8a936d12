/*
 * Points the shared WPF localization helpers at this assembly's Strings resources, through both
 * the instance override and a static GetText shortcut.
 */
using System.Resources;

namespace evdaro.Communication.Timing.Usb.Localization
{
    public class Localization : evdaro.Localization.WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        public static new string GetText(string str, params string[] arr)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, str, arr);
        }
    }
}
