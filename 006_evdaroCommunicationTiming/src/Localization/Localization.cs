using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using evdaro.Localization;

namespace evdaro.Communication.Timing.Localization
{
    public class Localization : WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.Resources;
        }

        public static string GetText(string str, params string[] arr)
        {
            return WpfLocalization.GetText(Strings.Resources, str, arr);
        }

    }
    public class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey) : base(localizationKey) { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return WpfLocalization.GetText(Strings.Resources, this.LocalizationKey);
        }
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
    internal class Strings
    {
        private static ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings(){ }

        [EditorBrowsable(EditorBrowsableState.Advanced)] internal static ResourceManager Resources { get {
                if (object.ReferenceEquals(Strings.resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("EvdaRo.Communication.Timing.Localization.Strings", typeof(Strings).Assembly);
                    Strings.resourceMan = temp;
                }
                return Strings.resourceMan;
            } }

        [EditorBrowsable(EditorBrowsableState.Advanced)] internal static global::System.Globalization.CultureInfo Culture { get {
                return Strings.resourceCulture;
            } set {
                Strings.resourceCulture = value;
            } }

        internal static string ResourceText01 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37687), Strings.resourceCulture);
            } }
        internal static string ResourceText02 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37667), Strings.resourceCulture);
            } }
        internal static string ResourceText03 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37726), Strings.resourceCulture);
            } }
        internal static string ResourceText04 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37939), Strings.resourceCulture);
            } }
        internal static string ResourceText05 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37948), Strings.resourceCulture);
            } }
        internal static string ResourceText06 { get {
                return Strings.Resources.GetString(StringResources.LookupString(37931), Strings.resourceCulture);
            } }
        internal static string ResourceText07 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38099), Strings.resourceCulture);
            } }
        internal static string ResourceText08 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38093), Strings.resourceCulture);
            } }
        internal static string ResourceText09 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38123), Strings.resourceCulture);
            } }
        internal static string ResourceText10 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38773), Strings.resourceCulture);
            } }
        internal static string ResourceText11 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38803), Strings.resourceCulture);
            } }
        internal static string ResourceText12 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38789), Strings.resourceCulture);
            } }
        internal static string ResourceText13 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38846), Strings.resourceCulture);
            } }
        internal static string ResourceText14 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38872), Strings.resourceCulture);
            } }
        internal static string ResourceText15 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38860), Strings.resourceCulture);
            } }
        internal static string ResourceText16 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38910), Strings.resourceCulture);
            } }
        internal static string ResourceText17 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38933), Strings.resourceCulture);
            } }
        internal static string ResourceText18 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38920), Strings.resourceCulture);
            } }
        internal static string ResourceText19 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38945), Strings.resourceCulture);
            } }
        internal static string ResourceText20 { get {
                return Strings.Resources.GetString(StringResources.LookupString(38979), Strings.resourceCulture);
            } }
        internal static string ResourceText21 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39031), Strings.resourceCulture);
            } }
        internal static string ResourceText22 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39058), Strings.resourceCulture);
            } }
        internal static string ResourceText23 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39337), Strings.resourceCulture);
            } }

        internal static string Baudrate { get {
                return Strings.Resources.GetString("Baudrate", Strings.resourceCulture);
            } }
        internal static string ResourceText24 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39368), Strings.resourceCulture);
            } }
        internal static string ResourceText25 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39394), Strings.resourceCulture);
            } }
        internal static string Device { get {
                return Strings.Resources.GetString("Device", Strings.resourceCulture);
            } }
        internal static string ResourceText26 { get {
                return Strings.Resources.GetString("devErgebnisdrucker.Drucker", Strings.resourceCulture);
            } }
        internal static string IpAdress { get {
                return Strings.Resources.GetString("IpAdress", Strings.resourceCulture);
            } }
        internal static string ResourceText27 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39519), Strings.resourceCulture);
            } }
        internal static string ResourceText28 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39536), Strings.resourceCulture);
            } }
        internal static string ResourceText29 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39526), Strings.resourceCulture);
            } }
        internal static string ResourceText30 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39576), Strings.resourceCulture);
            } }
        internal static string ResourceText31 { get {
                return Strings.Resources.GetString(StringResources.LookupString(39979), Strings.resourceCulture);
            } }
        internal static string ResourceText32 { get {
                return Strings.Resources.GetString(StringResources.LookupString(40194), Strings.resourceCulture);
            } }
        internal static string ResourceText33 { get {
                return Strings.Resources.GetString(StringResources.LookupString(40199), Strings.resourceCulture);
            } }
        internal static string ResourceText34 { get {
                return Strings.Resources.GetString(StringResources.LookupString(40205), Strings.resourceCulture);
            } }
        internal static string ResourceText35 { get {
                return Strings.Resources.GetString(StringResources.LookupString(40244), Strings.resourceCulture);
            } }
        internal static string ResourceText36 { get {
                return Strings.Resources.GetString(StringResources.LookupString(40252), Strings.resourceCulture);
            } }
        internal static string Port { get {
                return Strings.Resources.GetString("Port", Strings.resourceCulture);
            } }
        internal static string ResourceText37 { get {
                return Strings.Resources.GetString("devTelegramme", Strings.resourceCulture);
            } }
        internal static string ResourceText38 { get {
                return Strings.Resources.GetString("devStart", Strings.resourceCulture);
            } }
        internal static string ResourceText39 { get {
                return Strings.Resources.GetString("devVideo", Strings.resourceCulture);
            } }
    }
}
