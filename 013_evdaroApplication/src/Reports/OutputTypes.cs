/*
 * Enumerates four output targets: preview, designer, print and PDF export.
 */
namespace evdaro.Application.Reports
{
    public enum OutputTypes
    {
        Preview,
        Designer,
        Print,
        ExportPdf
    }
}
