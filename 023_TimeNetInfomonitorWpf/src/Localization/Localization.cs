/*
 * Supplies the Strings resource manager to the inherited WpfLocalization base by overriding its
 * lookup method.
 */
using System.Resources;

namespace TimeNet.InfomonitorWpf.Localization
{
    public class Localization : evdaro.Localization.WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }
    }
}
