// Stand-in for combit List & Label 23 (namespace combit.ListLabel23): the report engine object. It keeps
// the settings, variables, translations and designer functions it is given and evaluates designer
// functions; it has no renderer, so Print and Design produce no output.
using System;
using System.Collections.Generic;

namespace combit.ListLabel23
{
    public enum LlProject { List }
    public enum LlDebug { None }
    public enum LlLanguage { German, English }
    public enum LlPrintMode { Export, Normal, Preview }
    public enum LlExportOption { ExportTarget, ExportFile, ExportPath, ExportQuiet, ExportShowResult, ExportAllInOneFile, PdfTitle, PdfAuthor }
    public enum LlOptionString { ExportsAllowed, ExportsAllowedInPreview, SaveAsPath }
    public enum LlPrintOptionString { JobName }
    public enum LlParamType { String, Double, Bool, All }

    public class LL_Expression_Exception : Exception { }
    public class LL_User_Aborted_Exception : Exception { }
    public class LL_Parameter_Exception : Exception { }

    public delegate void DefinePrintOptionsHandler(object sender, EventArgs e);
    public delegate void SaveFilenameHandler(object sender, SaveFilenameEventArgs e);
    public delegate void EvaluateFunctionHandler(object sender, EvaluateFunctionEventArgs e);

    public class SaveFilenameEventArgs : EventArgs
    {
        public SaveFilenameEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    /// <summary>A value set by name; setting a name again replaces its value.</summary>
    public class SettingCollection<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new void Add(TKey key, TValue value) => this[key] = value;
    }

    public class VariableCollection : SettingCollection<string, object> { }
    public class ExportOptionCollection : SettingCollection<LlExportOption, string> { }

    public class LlCore
    {
        public SettingCollection<LlOptionString, string> Options { get; } = new SettingCollection<LlOptionString, string>();
        public SettingCollection<LlPrintOptionString, string> PrintOptions { get; } = new SettingCollection<LlPrintOptionString, string>();
        public void LlSetOptionString(LlOptionString option, string value) => Options.Add(option, value);
        public void LlPrintSetOptionString(LlPrintOptionString option, string value) => PrintOptions.Add(option, value);
    }

    public class ListLabel : IDisposable
    {
        int languageId;

        /// <summary>The licence key; only kept.</summary>
        public string LicensingInfo { get; set; }
        public string AutoProjectFile { get; set; }
        public LlProject AutoProjectType { get; set; }
        public string AutoDialogTitle { get; set; }
        public bool AutoShowPrintOptions { get; set; }
        public bool AutoShowSelectFile { get; set; }
        public bool AutoFileAlsoNew { get; set; }
        public LlPrintMode AutoDestination { get; set; }
        public LlDebug Debug { get; set; }
        public LlLanguage Language { get; set; }
        public LlCore Core { get; } = new LlCore();
        public ExportOptionCollection ExportOptions { get; } = new ExportOptionCollection();
        public VariableCollection Variables { get; } = new VariableCollection();
        public List<DesignerFunction> DesignerFunctions { get; } = new List<DesignerFunction>();
        /// <summary>Translations by language id (LCID), then by text.</summary>
        public Dictionary<int, Dictionary<string, string>> Translations { get; } = new Dictionary<int, Dictionary<string, string>>();

        public event DefinePrintOptionsHandler DefinePrintOptions;
        public event SaveFilenameHandler SaveFilename;

        public void SetLanguageSettings(int languageId) => this.languageId = languageId;

        public void AddTranslation(string text, string translation, int languageId)
        {
            if (!Translations.TryGetValue(languageId, out var texts)) Translations[languageId] = texts = new Dictionary<string, string>();
            texts[text] = translation;
        }

        /// <summary>Lets the print options be defined, then ends: there is no renderer or printer.</summary>
        public void Print() => DefinePrintOptions?.Invoke(this, EventArgs.Empty);

        /// <summary>There is no designer: the project is left as it is and nothing is saved.</summary>
        public void Design() { }

        public void Dispose() { }
    }

    public class DesignerFunctionParameter
    {
        public DesignerFunctionParameter() { }
        public DesignerFunctionParameter(string description) { Description = description; }
        public string Description { get; set; }
        public LlParamType Type { get; set; }
    }

    public class EvaluateFunctionEventArgs : EventArgs
    {
        internal EvaluateFunctionEventArgs(object[] parameters)
        {
            ParameterCount = parameters.Length;
            object At(int i) => i < parameters.Length ? parameters[i] : null;
            Parameter1 = At(0); Parameter2 = At(1); Parameter3 = At(2); Parameter4 = At(3);
        }

        public int ParameterCount { get; }
        public object Parameter1 { get; }
        public object Parameter2 { get; }
        public object Parameter3 { get; }
        public object Parameter4 { get; }
        public LlParamType ResultType { get; set; }
        public object ResultValue { get; set; }
    }

    public class DesignerFunction
    {
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public int MinimalParameters { get; set; }
        public int MaximumParameters { get; set; }
        public DesignerFunctionParameter Parameter1 { get; set; }
        public DesignerFunctionParameter Parameter2 { get; set; }
        public DesignerFunctionParameter Parameter3 { get; set; }
        public DesignerFunctionParameter Parameter4 { get; set; }
        public LlParamType ResultType { get; set; }
        public event EvaluateFunctionHandler EvaluateFunction;

        /// <summary>What a formula calling this function gets: the handler's result for these arguments.</summary>
        public object Evaluate(params object[] parameters)
        {
            if (parameters.Length < MinimalParameters || parameters.Length > MaximumParameters) throw new LL_Parameter_Exception();
            var e = new EvaluateFunctionEventArgs(parameters) { ResultType = ResultType };
            EvaluateFunction?.Invoke(this, e);
            return e.ResultValue;
        }
    }
}

namespace combit.ListLabel23.WPF
{
    // The code only imports this namespace; nothing in it is used.
    internal static class NamespaceMarker { }
}
