/*
 * Program settings stored as XML in the documents folder. The template sleep duration is read on
 * each pass of the display group template threads, so a change takes effect without a restart.
 */
using evdaro.Settings;
using System;

namespace evdaro.DisplayTool
{
    public class Settings : XMLSettings
    {
        public String LastLoadedProfileFilename { get; set; }
        public WindowPositionSettings WindowPosition { get; set; }
        public Competition.Time TemplateSleepDuration { get; set; }
        public Boolean AskBeforeClosing { get; set; }

        public Settings()
        {
            LastLoadedProfileFilename = "";
            WindowPosition = new WindowPositionSettings();
            TemplateSleepDuration = new Competition.Time("00:00:00.2", true);
        }
    }
}
