/*
 * Holds the USB Timy settings: whether a connection is started and which Timy program decides how
 * received lines are parsed. The constructor enables the connection and picks the stopwatch
 * program.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace evdaro.Communication.Timing.Usb
{
    [Serializable]
    [TypeConverter(typeof(Settings.ExpandableConverter<AlgeTimyUsbSettings>))]
    public class AlgeTimyUsbSettings : INotifyPropertyChanged
    {
        bool enabled = true;
        /// <summary>
        /// Only Enabled raises PropertyChanged; setting Program or ProgramIndex notifies no one.
        /// </summary>
        public bool Enabled { get => enabled; set { enabled = value; OnPropertyChanged("Enabled"); } }

        public TimyDevices Program { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public AlgeTimyUsbSettings()
        {
            Enabled = true;
            Program = TimyDevices.Alge_Timy_Stopwatch;
        }

        /// <summary>
        /// Integer view of Program; any int is cast to the enum unchecked, so values outside it are
        /// kept as given.
        /// </summary>
        [Browsable(false)]
        public int ProgramIndex
        {
            get { return (int)Program; }
            set { Program = (TimyDevices)value; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // For example, disabled with the default program gives "DISABLED Alge_Timy_Stopwatch".
            return (Enabled ? "" : "DISABLED ") + Program.ToString();
        }
    }
}
