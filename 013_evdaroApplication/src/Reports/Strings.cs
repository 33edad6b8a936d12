using System.Globalization;
using System.Resources;

namespace evdaro.Application.Reports
{
    /// <summary>
    /// The report texts, from Strings.resx.
    /// </summary>
    internal class Strings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("evdaro.Application.Reports.Strings", typeof(Strings).Assembly);
                return resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string ReportPrint
        {
            get { return ResourceManager.GetString("ReportPrint", Culture); }
        }

        internal static string ReportPDF
        {
            get { return ResourceManager.GetString("ReportPDF", Culture); }
        }

        internal static string ReportDesignerNamePlural
        {
            get { return ResourceManager.GetString("ReportDesignerNamePlural", Culture); }
        }

        internal static string ReportRunning
        {
            get { return ResourceManager.GetString("ReportRunning", Culture); }
        }

        internal static string ReportComplete
        {
            get { return ResourceManager.GetString("ReportComplete", Culture); }
        }

        internal static string ReportPreview
        {
            get { return ResourceManager.GetString("ReportPreview", Culture); }
        }

        internal static string ReportCalculationError
        {
            get { return ResourceManager.GetString("ReportCalculationError", Culture); }
        }

        internal static string ReportParameterError
        {
            get { return ResourceManager.GetString("ReportParameterError", Culture); }
        }

        internal static string ReportRuntimeError
        {
            get { return ResourceManager.GetString("ReportRuntimeError", Culture); }
        }
    }
}
