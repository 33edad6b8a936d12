/*
 * Ties the shared WPF localization base to this program's own Strings resource table. Every key
 * lookup here, including formatted lookups with arguments, resolves against that table.
 */
using System;
using System.Collections.Generic;

namespace ScreensServer.Localization
{
    public class Localization : evdaro.Localization.WpfLocalization
    {
        public static string GetText(string str, params object[] arr)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, str, arr);
        }

        public override System.Resources.ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        internal static System.Collections.IEnumerable SplitLines(string text)
        {
            // The key is looked up with no format arguments and split on Environment.NewLine.
            // Empty entries are kept, so a blank line in the resource text stays as an empty
            // element.
            return GetText(text).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        }
    }
}
