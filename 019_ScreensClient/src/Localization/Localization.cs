/*
 * Connects the client's Strings resource table to the evdaro WPF localization base, both for
 * lookups from code through GetText and for XAML through LocalizationExtension.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;

namespace ScreensClient.Localization
{
	public class Localization : evdaro.Localization.WpfLocalization
	{
		
		public override ResourceManager GetResourceManager()
		{
            return ScreensClient.Localization.Strings.ResourceManager;
        }
          
		public static string GetText(string str, params object[] arr)
		{
            return evdaro.Localization.WpfLocalization.GetText(ScreensClient.Localization.Strings.ResourceManager, str, arr);
		}
		
		/// <summary>
		/// Splits a localization string, containing carriage returns (\n) into an IEnumerable
		/// </summary>
		/// <param name="str">Localization key</param>
		/// <returns></returns>
		internal static IEnumerable SplitText(string str) 
		{
			// Splits on the literal two-character sequence backslash and n as written in the
			// resource text, not on a real newline; "A\nB" gives "A" and "B", and
			// StringSplitOptions.None keeps empty pieces, so "A\n" gives "A" and "".
			return GetText(str).Split(new string[] { "\\n" }, StringSplitOptions.None);
		}
	}
	
	public class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
	{
		public LocalizationExtension(string localizationKey) : base(localizationKey)
		{
		}

		/// <summary>
		/// Returns the looked-up text directly without calling the base ProvideValue, so the string
		/// is fixed when the XAML loads.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return evdaro.Localization.WpfLocalization.GetText(ScreensClient.Localization.Strings.ResourceManager, LocalizationKey);
		}
	}
}
