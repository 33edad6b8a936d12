using System.ComponentModel;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// Property-grid display name looked up by key in Strings.
    /// </summary>
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string key)
            : base(Strings.ResourceManager.GetString(key) ?? key)
        {
        }
    }

    /// <summary>
    /// Property-grid description looked up in Strings under the key + "Description".
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string key)
            : base(Strings.ResourceManager.GetString(key + "Description") ?? key)
        {
        }
    }

    /// <summary>
    /// Property-grid category looked up by key in Strings.
    /// </summary>
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string key)
            : base(key)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return Strings.ResourceManager.GetString(value) ?? value;
        }
    }
}
