/*
 * Holds the persisted XML settings of the additional timing: ports for timing, USB, camera, wind
 * speed and X2 devices, plus option flags, each with a default. Load first tries to seed a missing
 * settings file from a default file in the same directory, then reads it through XMLSettings.
 */
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Settings;
using evdaro.Communication.Timing.Usb;
using System.ComponentModel;
using evdaro.Communication.Timing.Windspeed;
using evdaro.Communication.Timing.MyLaps;
using evdaro.AdditionalTimingLibrary.OptiExchange;

namespace evdaro.AdditionalTimingLibrary
{
#pragma warning disable CS0618 // Eventtyp ist veraltet
    [TypeConverter(typeof(ExpandableConverter<AdditionalTimingSettings>))]
    public class AdditionalTimingSettings : XMLSettings
    {
        /// <summary>
        /// Defaults to 20000 at precision p1_10000, which is 2 seconds.
        /// </summary>
        public Time DuplicateBibsTotzeit { get; set; } = new Time(20000, Precision.p1_10000);
        public TimingSettings Timing { get; set; } = new TimingSettings() { SerialSettings = new Communication.Serial.SerialSettings() { Port = "COMx" } };
        public AlgeTimyUsbSettings TimyUsb { get; set; } = new AlgeTimyUsbSettings() { Enabled = false };
        public CommunicationSettings IDCamPort { get; set; } = CommunicationSettings.CreateTcpClient("127.0.0.1", 8758, true);
        public string RaceResultVersion { get; set; }
        [Browsable(false)] public TimyWindspeedSettings Windspeed { get; set; } = new TimyWindspeedSettings();

        public string Channel { get; set; } = "";

        public OptiExchangeSettings OptiExchange { get; set; } = new OptiExchangeSettings();


        [Browsable(false)] public enumConnectionState LastTimingPortConnectionState { get; set; } = enumConnectionState.Disconnected;

        public TimetronicWindspeedSettings TimetronicWindspeed { get; set; } = new TimetronicWindspeedSettings();

        public bool RaceResultIgnoreStoredPassings { get; set; } = true;

        public MyLapsX2AtlSettings MyLapsX2 { get; set; } = new MyLapsX2AtlSettings();

        public AdditionalTimingSettings() : base()
        {
            // The camera port is created enabled by its factory call and is switched off here, so
            // it starts disabled.
            IDCamPort.Enabled = false;
        }

        public static AdditionalTimingSettings Load(string filename)
        {
            try
            {
                try
                {
                    // Any failure of the existence check or the copy is ignored, so loading
                    // proceeds either way.
                    if (!System.IO.File.Exists(filename))
                        System.IO.File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename), "DefaultIDCamSettings.xml"), filename);
                }
                catch (System.Exception)
                {

                }
                return XMLSettings.LoadFromFile<AdditionalTimingSettings>(filename, null, null);
            }
            catch (System.Exception e)
            {
                // Load errors are shown in a message box and then rethrown to the caller.
                System.Windows.Forms.MessageBox.Show(e.Message);
                throw e;
            }
        }
    }
}
