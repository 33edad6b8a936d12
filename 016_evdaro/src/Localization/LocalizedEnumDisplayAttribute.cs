using evdaro.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace evdaro.Localization
{
    /// <summary>
    /// The text is looked up when the attribute is constructed, which happens when it is read
    /// through reflection. It therefore uses the UI culture current at that moment.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedEnumDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedEnumDisplayNameAttribute(string displayNameKey)
            : base(WpfLocalization.GetText(Strings.ResourceManager, displayNameKey))
        {
        }
    }

    /// <summary>
    /// Displays a localizable string inside the Property Grid for the DisplayName attribute
    /// </summary>
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="displayNameKey">Key to a resource in the (ResourceManager) ResourceManager</param>
        public LocalizedDisplayNameAttribute(string displayNameKey)
            : base(WpfLocalization.GetText(Strings.ResourceManager, displayNameKey))
        {
        }
    }

    /// <summary>
    /// Displays a localizable string inside the Property Grid for the Description attribute
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="descriptionKey">Key to a resource (X) in the (Resources) ResourceManager. Description key will be X + "Description"</param>
        public LocalizedDescriptionAttribute(string descriptionKey)
        {
            // For example, "Speed" looks up "SpeedDescription".
            string key = descriptionKey + "Description";

            DescriptionValue = WpfLocalization.GetText(Strings.ResourceManager, key);
        }
    }

    /// <summary>
    /// Shows an enum value's DisplayName and converts it back. The map is static and shared by all
    /// enum types, so keys are prefixed with the enum's full type name, e.g. "MyNs.Color" + "Red".
    /// </summary>
    public class LocalizableEnumDisplayNameTypeConverter : EnumConverter
    {
        // a mapping of the names of the fields to the actual values of the enumeration
        private static Dictionary<string, object> mappings = new Dictionary<string, object>();

        public LocalizableEnumDisplayNameTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // if we're looking for a string value, returns the displayname
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // Get the type of the value and convert it to a string
                    var fi = value.GetType().GetField(value.ToString());

                    if (fi != null)
                    {
                        var attributes = (DisplayNameAttribute[])fi.GetCustomAttributes(typeof(DisplayNameAttribute), false);

                        // Falls back to the field name when there is no DisplayName or it is
                        // empty.
                        var displayName = attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].DisplayName) ? attributes[0].DisplayName : value.ToString();

                        // store the display name to value mapping
                        mappings[value.GetType().FullName + displayName] = value;

                        return displayName;
                    }
                }

                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// A display name is known here only after ConvertTo has produced it. Anything else goes to
        /// EnumConverter, which parses by field name.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // to convert back from the displayname to value mapping
            if (value != null && mappings.ContainsKey(EnumType.FullName + value.ToString()))
            {
                return mappings[EnumType.FullName + value.ToString()];
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
