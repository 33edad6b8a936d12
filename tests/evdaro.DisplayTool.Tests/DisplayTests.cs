using System;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Display;
using evdaro.Display.Rtnm;
using evdaro.Display.Wpf;
using evdaroCommunication.Tests;
using Xunit;

namespace evdaro.DisplayTool.Tests
{
    /// <summary>
    /// The evdaro.Display library: boards and RTNMs on ports to 127.0.0.1.
    /// </summary>
    public class DisplayTests
    {
        [Fact]
        public void RtnmSendsRowsAndBrightnessOnThePortSharedByItsSettings()
        {
            using (Peer peer = new Peer())
            {
                RtnmSettings settings = peer.Settings<RtnmSettings>();
                Rtnm rtnm = new Rtnm(settings);
                try
                {
                    Assert.Same(rtnm.Port, new Rtnm(settings).Port);
                    Wait.Until(() => rtnm.Port.ConnectionState == enumConnectionState.Connected);

                    rtnm.SendLines(new[] { "START", "12:00:00" });
                    Assert.Equal("JW$X000$Y000$F00START$X000$Y008$F0012:00:00", peer.WaitFor("12:00:00"));
                    Assert.Equal(new[] { "START", "12:00:00" }, rtnm.LastSentLines);

                    rtnm.ChangeBrightness(40);
                    Assert.EndsWith("JW$B040", peer.WaitFor("$B"));
                }
                finally
                {
                    rtnm.Port.Disconnect();
                }
            }
        }

        [Fact]
        public void BoardTakesBrightnessLinesApartFromTheLinesItShows()
        {
            GazDlineDisplay display = new GazDlineDisplay(new GazDlineDisplaySettings());
            string line = GazDLine.GetGazStringForDLine(42, 3, "12.34");
            Assert.Equal(" 42  3 12.34", line);

            display.Parse(line);
            display.Parse(GazDLine.GetDLineBrightnessString(7));

            Assert.Equal(line, display.Text);
            Assert.Equal(7, display.Brightness);
        }

        [Fact]
        public void RelativeTemplatesShowTheTimeSinceTheReferenceOrTheTimeOfDay()
        {
            GazDlineDisplay display = new GazDlineDisplay(new GazDlineDisplaySettings());
            DisplayTemplateSettings template = new DisplayTemplateSettings
            {
                ReferenceTimeOfDay = DateTime.Now.AddHours(-2).AddMinutes(-5).AddSeconds(-10).ToString("HH:mm:ss")
            };

            template.Mode = DisplayTemplateSettings.TemplateModes.RelativeModuleRemote7Outputs;
            Assert.Matches(@"^        2:05:1\d\.\d  $", display.GetTemplateOutput(template));
            template.Mode = DisplayTemplateSettings.TemplateModes.RelativeModuleRemote6Outputs;
            Assert.Matches(@"^        2:05:1\d    $", display.GetTemplateOutput(template));
            template.Mode = DisplayTemplateSettings.TemplateModes.RelativeModuleRemote4Outputs;
            Assert.Matches(@"^           5:1\d    $", display.GetTemplateOutput(template));

            template.ReferenceTimeOfDay = "";
            template.Mode = DisplayTemplateSettings.TemplateModes.RelativeModuleRemote6Outputs;
            string before = GazDLine.GetGazOrDLineString(Time.FromDateTime(DateTime.Now), Precision.p1_1);
            string output = display.GetTemplateOutput(template);
            Assert.Contains(output, new[] { before, GazDLine.GetGazOrDLineString(Time.FromDateTime(DateTime.Now), Precision.p1_1) });
        }
    }
}
