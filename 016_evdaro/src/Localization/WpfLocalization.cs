/*
 * Resolves resource strings for WPF code, letting translations loaded from Excel workbooks
 * override what a ResourceManager returns. The static constructor fills ExcelLocalizations once,
 * before any static member is used. The static GetText checks that dictionary under the key
 * BaseName.resourceKey before asking the ResourceManager, then fills %n and {n} placeholders.
 * Instances hold a list of selectable languages, switch the calling thread's cultures and let
 * subclasses supply the ResourceManager used by the instance GetText.
 */
using C1.WPF.Excel;
using evdaro.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Markup;

namespace evdaro.Localization
{
    public class Language
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }

        internal static Language CreateInvariant()
        {
            return new Language()
            {
                Name = "en-US",
                FriendlyName = "Automatic"
            };
        }

        public override string ToString()
        {
            return FriendlyName + " (" + Name + ")";
        }
    }

    public abstract class WpfLocalization : INotifyPropertyChanged
    {
        static CultureInfo englishCulture;

        public WpfLocalization()
        {
            Languages = new List<Language>()
            {
                new Language() { FriendlyName = "Auto", Name = Thread.CurrentThread.CurrentUICulture.Name },
                new Language() { FriendlyName = "English", Name = "en-US" },
                new Language() { FriendlyName = "Deutsch", Name = "de-DE" },
                new Language() { FriendlyName = "Russian", Name = "ru-RU" }
            };
        }

        public List<Language> Languages { get; set; }

        static WpfLocalization()
        {
            ExcelLocalizations = new Dictionary<string, string>();

            // When there is no entry assembly, this library's own assembly is used; the workbook
            // file names are built from that assembly's file name without its extension.
            string filename = (Assembly.GetEntryAssembly() ?? typeof(WpfLocalization).Assembly).Location;
            string directory = Path.GetDirectoryName(filename);
            string executableFilename = Path.GetFileNameWithoutExtension(filename);
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;

            // A fixed folder is read first and the executable's folder second, so entries from the
            // second overwrite equal keys from the first.
            LoadExcelTranslationIfExists(@"f:\projekte\_Localizations", executableFilename, ci);
            LoadExcelTranslationIfExists(directory, executableFilename, ci);
        }

        public static Dictionary<string, string> ExcelLocalizations { get; set; }

        private static void LoadExcelTranslationIfExists(string directory, string executable, CultureInfo culture)
        {
            try
            {
                // For culture de-DE and an executable named App, this tries App.de.xls and then
                // App.de-DE.xls, so the specific file overwrites the neutral one. An exception in
                // the first load skips the second one for this directory.
                LoadExcelTranslationIfExists(Path.Combine(directory, executable + "." + culture.TwoLetterISOLanguageName + ".xls"));
                LoadExcelTranslationIfExists(Path.Combine(directory, executable + "." + culture.ToString() + ".xls"));
            }
            catch (Exception)
            {
            }
        }

        private static void LoadExcelTranslationIfExists(string excelFile)
        {
            if (File.Exists(excelFile))
            {
                C1XLBook book = new C1XLBook();
                book.Load(excelFile);
                // Every sheet is read from row 1 on, skipping a header row; column 0 is the key
                // and column 2 the text, a missing key is stored as --- and a missing text as an
                // empty string.
                foreach (XLSheet sheet in book.Sheets)
                    for (int i = 01; i < sheet.Rows.Count; i++)
                        WpfLocalization.ExcelLocalizations[(sheet[i, 0].Value?.ToString() ?? "---")] = (sheet[i, 2].Value?.ToString() ?? "");
            }
        }

        public static CultureInfo EnglishCulture
        {
            get
            {
                if (englishCulture == null)
                {
                    englishCulture = new CultureInfo("en-US");
                }
                return englishCulture;
            }
        }

        /// <summary>
        /// Null or empty names give null, and an unknown name gives the first entry, Auto; names
        /// are compared case-insensitively.
        /// </summary>
        public Language GetLanguageByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var lang = Languages.FirstOrDefault(l => l.Name.ToLower() == name.ToLower());
            if (lang != null) return lang;

            return Languages[0];
        }

        public Language GetLanguageByCulture(CultureInfo ci)
        {
            var lang = Languages.FirstOrDefault(l => l.Name.ToLower() == ci.Name.ToLower());
            if (lang != null) return lang;

            return Languages[0];
        }

        /// <summary>
        /// The first list entry, Auto, whose Name is the UI culture captured when this instance was
        /// built.
        /// </summary>
        public Language InvariantLanguage
        {
            get { return Languages[0]; }
        }

        /// <summary>
        /// Sets both the formatting culture and the UI culture, and only for the calling thread;
        /// null is ignored, and an invalid culture name is swallowed and leaves both cultures
        /// unchanged.
        /// </summary>
        public void ChangeLanguage(Language language)
        {
            try
            {
                if (language != null)
                {
                    CultureInfo ci = new CultureInfo(language.Name);
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
            }
            catch (Exception)
            {
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members

        public abstract ResourceManager GetResourceManager();

        public string GetText(string resourceKey, params string[] arr)
        {
            return GetText(GetResourceManager(), resourceKey, arr);
        }

        public static string GetText(ResourceManager resourceManager, string resourceKey, params object[] arr)
        {
            return GetText(resourceManager, null, resourceKey, arr);
        }

        public static string GetText(ResourceManager resourceManager, CultureInfo ci, string resourceKey, params object[] arr)
        {
            #region Get localized resource

            string text = null;
            // Excel keys combine the ResourceManager's base name with the resource key; for
            // example, base name X.Strings and key Save give X.Strings.Save.
            string key = resourceManager.BaseName + "." + resourceKey;
            if (ExcelLocalizations.ContainsKey(key))
            {
                text = ExcelLocalizations[key];
            }
            else
            {
                try
                {
                    // Without a culture, the ResourceManager uses the thread's UI culture;
                    // exceptions from missing resources are swallowed and leave text null.
                    if (ci == null)
                        text = resourceManager.GetString(resourceKey);
                    else
                        text = resourceManager.GetString(resourceKey, ci);
                }
                catch (Exception)
                {
                }
            }

            if (text == null)
                return "--- " + resourceKey + " missing ---";

            #endregion Get localized resource

            // Turns the two-character sequences backslash-n and backslash-t into a real newline
            // and a real tab.
            text = text.Replace("\\n", "\n");
            text = text.Replace("\\t", "\t");

            // The params array is empty, not null, when no arguments are passed, so string.Format
            // still runs and literal braces in the text are read as format items. %n is replaced
            // first, with null arguments shown as ---; for example, "Saved %1 of {1}" with arr {3,
            // 5} gives "Saved 3 of 5".
            if (arr != null)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    text = text.Replace("%" + (i + 1).ToString(), (arr[i] != null) ? arr[i].ToString() : "---");
                }

                try
                {
                    text = string.Format(text, arr);
                }
                catch (Exception)
                {
                    // A format failure replaces the whole text with this marker instead of
                    // throwing.
                    text = "--- " + resourceKey + " format ---";
                }
            }

            return text;
        }
    }
}
