/*
 * Points the shared WPF localization at the app's Strings resources, and gives other code a static
 * lookup of a key with format arguments.
 */
using System.Resources;
using System.Windows.Markup;
using QuariRex.Localization;

class AppLocalization : evdaro.Localization.WpfLocalization
{
	public override ResourceManager GetResourceManager()
    {
        return Strings.ResourceManagerInstance;
    }

	public static string Localize(string key, params string[] args)
    {
        ResourceManager resourceManager = Strings.ResourceManagerInstance;
        object[] values = args;
        return GetText(resourceManager, key, values);
    }
}
