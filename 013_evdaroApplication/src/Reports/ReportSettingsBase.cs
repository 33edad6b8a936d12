/*
 * Holds serializable report settings: four margins, top and bottom logo image paths with their
 * heights, and an LlDebug level. The constructor fills in the defaults: margins of 10, empty logo
 * paths with zero height, and LlDebug.None.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using combit.ListLabel23;
using evdaro.UserInterface;

namespace evdaro.Application.Reports
{
    [Serializable]
    public class ReportSettingsBase : evdaro.Settings.XMLSettings
    {
        /// <summary>
        /// Category groups the four margins under one heading in a property grid.
        /// </summary>
        [Category( MarginsCaption )]
        public int MarginTop { get; set; }
        [Category( MarginsCaption )]
        public int MarginLeft { get; set; }
        [Category( MarginsCaption )]
        public int MarginBottom { get; set; }
        [Category( MarginsCaption )]
        public int MarginRight { get; set; }
        [Editor( typeof( ImageFileNameEditor ), typeof( UITypeEditor ) )]
        public string TopLogo { get; set; }
        public int TopLogoHeight { get; set; }
        [Editor( typeof( ImageFileNameEditor ), typeof( UITypeEditor ) )]
        public string BottomLogo { get; set; }
        public int BottomLogoHeight { get; set; }
        public LlDebug Debug { get; set; }
        /// <summary>
        /// Declared const so that the attribute arguments above can reference it.
        /// </summary>
        public const string MarginsCaption = "Margins";
        public ReportSettingsBase()
        {
            Debug = LlDebug.None;
            MarginTop = 10;
            MarginRight = 10;
            MarginBottom = 10;
            MarginLeft = 10;
            TopLogo = "";
            TopLogoHeight = 0;
            BottomLogo = "";
            BottomLogoHeight = 0;
        }
    }
}
