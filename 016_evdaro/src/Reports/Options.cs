/*
 * Plain per-report switches and texts with no logic; the strings default to empty and column
 * autosizing defaults to on.
 */
namespace evdaro.Reports
{
    /// <summary>
    /// Options for every report
    /// </summary>
    public class Options
    {
        public bool Unofficial;
        public bool NoLogos;
        public bool UserDrawn;

        public string HeaderLine1 = "";
        public string HeaderLine2 = "";
        public string Title = "";

        public bool AutosizeColumns = true;
   }
}
