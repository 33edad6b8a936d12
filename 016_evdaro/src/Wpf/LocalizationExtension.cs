/*
 * Supplies two XAML markup extensions. One turns a LocalizationKey into display text through the
 * shared localization helper and Strings.ResourceManager. The other returns all values of an enum
 * type, for use as an items source.
 */
using System.Windows.Markup;

namespace evdaro.Wpf
{
    public class LocalizationExtension : MarkupExtension
    {
        private string _LocalizationKey;
        public string LocalizationKey { get => _LocalizationKey; set => _LocalizationKey = value; }

        public LocalizationExtension()
        {
        }

        public LocalizationExtension(string localizationkey)
        {
            LocalizationKey = localizationkey;
        }

        /// <summary>
        /// The text is looked up once, when XAML applies the extension, and is returned as a plain
        /// value, so a later language change does not update it.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }

    [MarkupExtensionReturnType(typeof(object[]))]
    public class EnumValuesExtension : MarkupExtension
    {
        public EnumValuesExtension()
        {
        }

        public EnumValuesExtension(System.Type enumType)
        {
            this.EnumType = enumType;
        }

        /// <summary>
        /// Links the property to the constructor parameter so XAML can write the extension in
        /// positional form.
        /// </summary>
        [ConstructorArgument("enumType")]
        public System.Type EnumType { get; set; }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // A type that is not an enum also fails, because Enum.GetValues throws
            // ArgumentException for it.
            if(EnumType == null)
            {
                throw new System.ArgumentException("Unable to get the value. EnumType must be specified");
            }
            return System.Enum.GetValues(EnumType);
        }
    }

}
