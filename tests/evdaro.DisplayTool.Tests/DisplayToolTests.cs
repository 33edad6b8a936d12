using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Display;
using Rtnm = evdaro.DisplayTool.Profile.Rtnm;
using RtnmSettings = evdaro.Display.Rtnm.RtnmSettings;
using evdaro.Display.Wpf;
using evdaro.DisplayTool.Profile;
using evdaro.Settings;
using evdaroCommunication.Tests;
using Xunit;

namespace evdaro.DisplayTool.Tests
{
    /// <summary>
    /// The display tool's jobs through Profile and DisplayGroup as the main window joins them,
    /// with timers, boards and RTNMs as peers on 127.0.0.1.
    /// </summary>
    public class DisplayToolTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DisplayToolTests" + Guid.NewGuid().ToString("N"));
        private Profile.Profile profile;

        public DisplayToolTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            if (profile != null)
                profile.Close();
            Directory.Delete(folder, true);
        }

        private string ProfileFilename
        {
            get { return Path.Combine(folder, "profile.profile"); }
        }

        /// <summary>
        /// Saves the settings as the profile file, then loads and connects it like the main window.
        /// </summary>
        private Profile.Profile Load(ProfileSettings settings)
        {
            settings.SaveToFile(ProfileFilename);
            profile = Profile.Profile.Load(ProfileFilename, () => new Time("00:00:00.1", true), null);
            profile.Connect();
            return profile;
        }

        private static DisplayGroupSettings Group(params TemplateGroupSettings[] templates)
        {
            return new DisplayGroupSettings
            {
                Name = "Finish",
                GazDlines = new[] { new GazDlineDisplaySettings { Name = "GAZ" } },
                SourcePortIndices = new[] { 0 },
                DestinationPortIndices = new[] { 1, 7 },
                Templates = templates
            };
        }

        private static TemplateGroupSettings RunningTime(bool? enabled)
        {
            return new TemplateGroupSettings
            {
                Name = "Running time",
                Enabled = enabled,
                DisplayTemplates = new[] { new DisplayTemplateSettings { Mode = DisplayTemplateSettings.TemplateModes.RelativeModuleRemote4Outputs } }
            };
        }

        /// <summary>
        /// Sends a line from the timer and waits until every handler of the source port had it.
        /// </summary>
        private void SendFromTimer(Peer timer, string line)
        {
            using (ManualResetEventSlim handled = new ManualResetEventSlim())
            {
                EventHandler<LineReceivedEventArgs> handler = (sender, e) => { if (e.Line == line) handled.Set(); };
                profile.Ports[0].LineReceived += handler;
                timer.Send(line + "\r");
                Assert.True(handled.Wait(Wait.Timeout));
                profile.Ports[0].LineReceived -= handler;
            }
            Thread.Sleep(200);
        }

        [Fact]
        public void DisplayLinesFromTheSourcePortAreShownAndForwardedPerGroup()
        {
            using (Peer timer = new Peer())
            using (Peer board = new Peer())
            using (Peer other = new Peer())
            {
                DisplayGroupSettings quiet = Group();
                quiet.DestinationPortIndices = new[] { 2 };
                quiet.ForwardToDestination = false;
                Load(new ProfileSettings
                {
                    Ports = new[] { timer.Settings<CommunicationSettings>(), board.Settings<CommunicationSettings>(), other.Settings<CommunicationSettings>() },
                    DisplayGroups = new[] { Group(), quiet }
                });
                board.WaitConnected();
                other.WaitConnected();

                SendFromTimer(timer, " 0042 C1  12:34:56.7800");

                Assert.Equal(" 0042 C1  12:34:56.7800\r", board.WaitFor("\r"));
                Assert.Equal(" 0042 C1  12:34:56.7800", profile.DisplayGroups[0].GazDlineDisplays[0].Text);
                Assert.Equal("", other.Received);
            }
        }

        [Fact]
        public void AnEnabledTemplateReplacesTheLinesButNotTheBrightnessCommand()
        {
            using (Peer timer = new Peer())
            using (Peer board = new Peer())
            {
                Load(new ProfileSettings
                {
                    Ports = new[] { timer.Settings<CommunicationSettings>(), board.Settings<CommunicationSettings>() },
                    DisplayGroups = new[] { Group(RunningTime(true)) }
                });
                DisplayGroup group = profile.DisplayGroups[0];

                Assert.Matches(@"^ {7}.{12}\r", board.WaitFor("\r"));
                SendFromTimer(timer, " 0042 C1  12:34:56.7800");
                Assert.DoesNotContain("0042", board.Received);

                group.ParseAndForward(GazDLine.GetDLineBrightnessString(4), false);
                board.WaitFor("B04\r");
                Assert.Equal(4, group.GazDlineDisplays[0].Brightness);
            }
        }

        [Fact]
        public void ATemplateRunsWhileTheSourceHasBeenQuietForItsTimeout()
        {
            using (Peer timer = new Peer())
            using (Peer board = new Peer())
            {
                TemplateGroupSettings template = RunningTime(null);
                template.InactivityTimeout = new Time("00:00:02", true);
                Load(new ProfileSettings
                {
                    Ports = new[] { timer.Settings<CommunicationSettings>(), board.Settings<CommunicationSettings>() },
                    DisplayGroups = new[] { Group(template) }
                });

                // Nothing has come yet, so the template runs from the start.
                board.WaitFor("\r");
                SendFromTimer(timer, "LINE");
                int forwarded = board.WaitFor("LINE\r").IndexOf("LINE\r");
                Thread.Sleep(300);
                Assert.EndsWith("LINE\r", board.Received);
                Wait.Until(() => board.Received.Length > forwarded + 5);
            }
        }
    
        private ProfileSettings OneRtnm(Peer input, Peer output)
        {
            RtnmInOutDisplaySettings rtnm = new RtnmInOutDisplaySettings { PortIn = input.Settings<RtnmSettings>(), PortOut = output.Settings<RtnmSettings>() };
            return new ProfileSettings { Rtnms = new[] { rtnm }, RtnmIdleTimeout = 60, RtnmIdleText = "READY|HH:mm:ss" };
        }

        /// <summary>
        /// Sends bytes to the RTNM input and waits until the input handled them.
        /// </summary>
        private static void SendToRtnm(Rtnm rtnm, Peer input, string text)
        {
            using (ManualResetEventSlim handled = new ManualResetEventSlim())
            {
                EventHandler<BytesReceivedEventArgs> handler = (sender, e) => handled.Set();
                rtnm.BytesReceived += handler;
                input.Send(text);
                Assert.True(handled.Wait(Wait.Timeout));
                rtnm.BytesReceived -= handler;
            }
        }

        [Fact]
        public void RtnmBytesAreDecodedIntoRowsShownAndCopiedToTheOutputInForwardMode()
        {
            using (Peer input = new Peer())
            using (Peer output = new Peer())
            {
                Rtnm rtnm = Load(OneRtnm(input, output)).Rtnms[0];
                // Sent right after an idle pass, so the idle text does not overwrite the rows.
                output.WaitFor("READY");

                string frame = "JW$X000$Y000$F00HEAT 3\0$X000$Y008$F00BIB 42$X000$Y016$F0012.34";
                SendToRtnm(rtnm, input, frame);
                Assert.Equal(string.Join(Environment.NewLine, "HEAT 3", "BIB 42", "12.34"), rtnm.DisplayString);
                output.WaitFor(frame);

                // Without row codes the text wraps every Columns characters.
                SendToRtnm(rtnm, input, "JWABCDEFGHIJKLMNOPQR\r");
                Assert.Equal("ABCDEFGHIJKLMNOP" + Environment.NewLine + "QR", rtnm.DisplayString);

                rtnm.PortOut.ChangeBrightness(80);
                output.WaitFor("JW$B080");

                // In template mode the input is neither shown nor forwarded.
                profile.Settings.RtnmForward = false;
                SendToRtnm(rtnm, input, "JWTEMPLATE");
                Thread.Sleep(200);
                Assert.DoesNotContain("TEMPLATE", output.Received);
                Assert.DoesNotContain("TEMPLATE", rtnm.DisplayString);
            }
        }

        [Fact]
        public void RtnmIdleTextWithTheTimeOfDayIsShownOnlyAfterTheIdleTimeout()
        {
            using (Peer input = new Peer())
            using (Peer output = new Peer())
            using (Peer silentInput = new Peer())
            using (Peer silentOutput = new Peer())
            {
                ProfileSettings settings = OneRtnm(input, output);
                settings.RtnmIdleTimeout = 3;
                // A second input that stays silent does not make the wall idle while the first
                // one receives.
                settings.Rtnms = settings.Rtnms.Concat(OneRtnm(silentInput, silentOutput).Rtnms).ToArray();
                Rtnm rtnm = Load(settings).Rtnms[0];

                // Nothing came in yet: idle at once.
                Assert.Matches(@"^JW\$X000\$Y000\$F00READY {11}\$X000\$Y008\$F00\d\d:\d\d:\d\d {8}\$X000\$Y016\$F00 {16}", output.WaitFor("$Y016$F00                "));
                Wait.Until(() => Regex.IsMatch(rtnm.DisplayString ?? "", @"^READY {11}" + Environment.NewLine + @"\d\d:\d\d:\d\d {8}" + Environment.NewLine + " {16}$"));

                SendToRtnm(rtnm, input, "JWRACE");
                output.WaitFor("JWRACE");
                Thread.Sleep(500);
                int shown = output.Received.Length;
                Thread.Sleep(1500);
                Assert.Equal(shown, output.Received.Length);
            }
        }

        [Fact]
        public void TheIdleTextOfAWallReachesEachRtnmsPartByItsInputsRowAndColumn()
        {
            RtnmInOutDisplaySettings[] wall =
            {
                new RtnmInOutDisplaySettings { PortIn = new RtnmSettings { Column = 2, Enabled = false } },
                new RtnmInOutDisplaySettings { PortIn = new RtnmSettings { Row = 2, Enabled = false } }
            };
            Rtnm[] rtnms = Load(new ProfileSettings { Rtnms = wall, RtnmIdleText = "ABCDEFGHIJKLMNOPQRSTUVWXYZ|1|2|3|xy" }).Rtnms;

            string[] Lines(params string[] lines) => lines.Select(l => l.PadRight(16)).ToArray();
            Wait.Until(() => rtnms[1].DisplayString != null);
            Assert.Equal(string.Join(Environment.NewLine, Lines("QRSTUVWXYZ", "", "")), rtnms[0].DisplayString);
            Assert.Equal(string.Join(Environment.NewLine, Lines("3", "xy", "")), rtnms[1].DisplayString);
        }

        [Fact]
        public void RtnmControlDialogSendsBrightnessAndText()
        {
            using (Peer input = new Peer())
            using (Peer output = new Peer())
            {
                Rtnm rtnm = Load(OneRtnm(input, output)).Rtnms[0];
                using (UserInterfaces.RtnmControl dialog = new UserInterfaces.RtnmControl(rtnm.PortOut, null, 100))
                {
                    dialog.Show();
                    dialog.brightnessTrackBar.Value = 30;
                    output.WaitFor("JW$B030");
                    dialog.linesTextBox.Text = "LINE 1" + Environment.NewLine + "LINE 2";
                    dialog.sendButton.PerformClick();
                    output.WaitFor("JW$X000$Y000$F00LINE 1$X000$Y008$F00LINE 2");
                }
            }
        }

        [Fact]
        public void TheProfileIsSavedOnCloseAndLoadsAgain()
        {
            TemplateGroupSettings template = RunningTime(false);
            template.InactivityTimeout = new Time("00:05:00", true);
            template.DisplayTemplates[0].ReferenceTimeOfDay = "09:30:00";
            Load(new ProfileSettings
            {
                Ports = new[] { CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false) },
                DisplayGroups = new[] { Group(template) }
            });
            profile.Settings.RtnmBrightness = 70;
            profile.Settings.RtnmForward = false;
            profile.Close();
            profile = null;

            profile = Profile.Profile.Load(ProfileFilename, () => new Time("00:00:00.1", true), null);
            Assert.Equal(70, profile.Settings.RtnmBrightness);
            Assert.False(profile.Settings.RtnmForward);
            Assert.Equal(CommunicationSettings.enumLayer.TcpServer, profile.Ports[0].Settings.Layer);
            DisplayGroup group = profile.DisplayGroups[0];
            Assert.Equal("GAZ", group.GazDlineDisplays[0].Settings.Name);
            Assert.Equal("Running time (00h05m00s timeout), 1 display templates", group.Settings.Templates[0].ToString());
            Assert.Equal("09:30:00", group.Settings.Templates[0].DisplayTemplates[0].ReferenceTimeOfDay);
        }
    }
}
