using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Logging;
using evdaroCommunication.Tests;
using IDCam.Library;
using IDCam.Packets;
using Xunit;

namespace IDCam.Tests
{
    /// <summary>
    /// One camera manager as IDCam's start builds it: an MJPEG camera on 127.0.0.1, a timing
    /// device on a pseudo-terminal, the object port and the timing output port on free ports, the
    /// Axis exchange port on its own 8888, and its events raised on an invoker thread.
    /// </summary>
    public sealed class IDCamFixture : IDisposable
    {
        internal readonly LoopbackCamera Camera = new LoopbackCamera();
        internal readonly ThreadInvoker Ui = new ThreadInvoker();
        internal readonly PseudoTerminal Timy = new PseudoTerminal();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "idcam-" + Guid.NewGuid().ToString("N"));
        public readonly Settings Settings;
        public readonly CameraManager Manager;

        public IDCamFixture()
        {
            Directory.CreateDirectory(Folder);
            Settings = new Settings { SettingsFilename = Path.Combine(Folder, "settings.xml"), CompetitionLocation = Path.Combine(Folder, "Competitions") };
            Settings.Cameras = new CameraCaptureSettings[] { new MjpegCameraCaptureSettings { Host = Camera.Host, CustomPath = "/video", GenerateBitmapSource = false } };
            Settings.PreImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromMilliseconds(300));
            Settings.PostImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromMilliseconds(300));
            Settings.FrameTimeOffset = Time.Zero;
            Settings.CommunicationPort.TcpServerSettings.LocalPort = Wait.FreeTcpPort();
            Settings.TimingOutputPort.TcpServerSettings.LocalPort = Wait.FreeTcpPort();
            var timing = new TimingSettings { Device = Devices.Alge_Timy_PCTimer, Layer = CommunicationSettings.enumLayer.Serial };
            timing.SerialSettings.Port = Timy.SlaveName;
            Settings.Timing.Timing.Add(timing);

            Manager = OnUi(() => new CameraManager(Ui, Settings, IntPtr.Zero, new Logging()));
            OnUi(() => { Manager.Start(); return 0; });
            // The camera delivers before a test records.
            Wait.Until(() => Manager.FrameBuffer.FrameCount > 0);
        }

        /// <summary>
        /// Runs the function on the invoker thread, where the manager raises its events.
        /// </summary>
        public T OnUi<T>(Func<T> function)
        {
            Exception error = null;
            T result = default(T);
            Ui.Invoke(new Action(() => { try { result = function(); } catch (Exception e) { error = e; } }), null);
            if (error != null)
                throw new InvalidOperationException("Failed on the invoker thread", error);
            return result;
        }

        /// <summary>
        /// Records once (an impulse now) unless frames are there, and selects the last frame.
        /// </summary>
        public FrameMarker RecordedFrame()
        {
            if (OnUi(() => Manager.Competition.Frames.Count) == 0)
                OnUi(() => { Manager.StartRecord(RecordMarker.RecordReasons.Impulse); return 0; });
            Wait.Until(() => OnUi(() => Manager.Competition.Frames.Count > 0 && !Manager.IsRecording));
            return OnUi(() => { Manager.Competition.GoToLastFrame(); return Manager.Competition.SelectedFrameMarker; });
        }

        public static void SendLine(int port, string line)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            {
                var bytes = Encoding.ASCII.GetBytes(line);
                client.GetStream().Write(bytes, 0, bytes.Length);
                System.Threading.Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            OnUi(() => { Manager.Stop(); return 0; });
            Camera.Dispose();
            Timy.Dispose();
            Ui.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class CameraManagerTests : IClassFixture<IDCamFixture>
    {
        private readonly IDCamFixture f;

        public CameraManagerTests(IDCamFixture fixture)
        {
            f = fixture;
        }

        private static string TimeOfDay(DateTime time)
        {
            return time.ToString("HH:mm:ss.ffff");
        }

        /// <summary>
        /// A timing impulse on C1 with bib 12 starts a recording with pre and post time, the
        /// recording stops by itself, its frames are written to the competition, and the impulse
        /// sets an evaluation marker.
        /// </summary>
        [Fact]
        public void TimingImpulseFromPseudoTerminalRecordsAndSetsMarker()
        {
            var competition = f.OnUi(() => f.Manager.Competition);
            int framesBefore = f.OnUi(() => competition.Frames.Count);
            f.Timy.Write(" 0012 C1  " + TimeOfDay(DateTime.Now) + "\r");

            Wait.Until(() => f.OnUi(() => competition.RecordMarker.Any(m => m.Reason == RecordMarker.RecordReasons.Impulse && m.Channel == "C1")));
            Wait.Until(() => f.OnUi(() => !f.Manager.IsRecording && competition.Frames.Count > framesBefore));
            var marker = f.OnUi(() => competition.EvaluationMarker.Single(m => m.Bib == "0012"));
            Assert.Equal("C1", marker.Channel);
            var recording = f.OnUi(() => competition.RecordMarker.Last());
            Assert.NotNull(recording.End);
            Assert.True(f.OnUi(() => competition.Frames.All(frame => File.Exists(frame.Filename))));
        }

        /// <summary>
        /// A Sync object on the object port sets the clock; a RequestFrame is answered with the
        /// selected frame.
        /// </summary>
        [Fact]
        public void SyncSetsClockAndFrameRequestIsAnswered()
        {
            var frame = f.RecordedFrame();
            var client = new Communication(CommunicationSettings.CreateTcpClient("127.0.0.1", f.Settings.CommunicationPort.TcpServerSettings.LocalPort, false));
            var received = new BlockingCollection<object>();
            client.ObjectReceived += (s, e) => received.Add(e.Object);
            client.Connect();
            try
            {
                Wait.Until(() => client.ConnectionState == enumConnectionState.Connected && f.Manager.CommunicationPort.ConnectedClientsCount > 0);
                client.Send(new RequestFrame());
                var answer = (Frame)Wait.Next(received);
                Assert.Equal(frame.Timestamp.Value, answer.Timestamp.Value);
                Assert.Equal(new Size(32, 24), answer.Bitmap.Size);

                var later = DateTime.Now.AddHours(1);
                client.Send(new Sync { CurrentTime = new Time(TimeOfDay(later), true) });
                Wait.Until(() => Math.Abs((Clock.CurrentTime - new Time(TimeOfDay(later), true)).ToTimeSpan().TotalMinutes) < 1);
            }
            finally
            {
                client.Disconnect();
                Clock.Set(DateTime.Now);
            }
        }

        /// <summary>
        /// An evaluation-marker line on the Axis exchange port adds the marker; SEEKBIB on the
        /// timing output port selects it.
        /// </summary>
        [Fact]
        public void AxisExchangeMarkerAndSeekBibReachCompetition()
        {
            IDCamFixture.SendLine(8888, "evaluationmarker|add|event|1|heat|2|bib|77|time|" + TimeOfDay(DateTime.Now.AddSeconds(-1)) + "\n");
            Wait.Until(() => f.OnUi(() => f.Manager.Competition.EvaluationMarker.Any(m => m.Bib == "77" && m.Heat == "2" && m.Competition == "1")));

            f.OnUi(() => f.Manager.Competition.SelectedEvaluationMarker = null);
            IDCamFixture.SendLine(f.Settings.TimingOutputPort.TcpServerSettings.LocalPort, "SEEKBIB|77\r");
            Wait.Until(() => f.OnUi(() => f.Manager.Competition.SelectedEvaluationMarker?.Bib == "77"));
        }

        /// <summary>
        /// A competition saves its markers; loading it again rebuilds them and its frames from the
        /// frame files' names.
        /// </summary>
        [Fact]
        public void CompetitionSavesAndLoads()
        {
            var time = new Time("09:30:00.1234", true);
            string filename = f.OnUi(() =>
            {
                f.Manager.CreateNewCompetition("SaveLoad");
                var competition = f.Manager.Competition;
                competition.AddEvaluationMarker(new EvaluationMarker { Bib = "5", Timestamp = time });
                competition.AddRecordMarker(new RecordMarker { Timestamp = time, Reason = RecordMarker.RecordReasons.Manual });
                File.WriteAllBytes(competition.GetCameraFilename(0, new RecordableFrame { Timestamp = time, SequenceNr = 3 }), LoopbackCamera.Jpeg(10));
                competition.Save();
                return competition.SettingsFilename;
            });

            f.OnUi(() => { f.Manager.CreateNewCompetition("Other"); return 0; });
            Assert.Empty(f.OnUi(() => f.Manager.Competition.EvaluationMarker));
            var loaded = f.OnUi(() => { f.Manager.LoadCompetition(filename); return f.Manager.Competition; });

            Assert.Equal(time.Value, loaded.EvaluationMarker.Single(m => m.Bib == "5").Timestamp.Value);
            Assert.Equal(RecordMarker.RecordReasons.Manual, loaded.RecordMarker.Single().Reason);
            var frame = f.OnUi(() => loaded.Frames.Single(m => m.Timestamp.Value == time.Value));
            Assert.Equal(3, frame.SequenceNr);
            Assert.Equal(filename, f.Settings.LastLoadedCompetition);
        }

        /// <summary>
        /// With no dongle and no listed camera serial numbers IDCam is an evaluation until the
        /// first recording, and a demo from then on.
        /// </summary>
        [Fact]
        public void EditionWithoutDongleIsDemoAfterFirstRecording()
        {
            var version = f.OnUi(() => new ApplicationVersionManager(f.Manager));
            Assert.Equal(ApplicationVersionManager.ApplicationVersions.Evaluation, version.CurrentApplicationVersion);
            Assert.False(version.AllCamerasAvailable);

            f.OnUi(() => { f.Manager.StartRecord(RecordMarker.RecordReasons.Manual); f.Manager.StopRecord(); return 0; });
            Assert.Equal(ApplicationVersionManager.ApplicationVersions.Demo, version.CurrentApplicationVersion);
            Assert.False(version.ExpirationTimeout);
        }
    }
}
