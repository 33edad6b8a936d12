/*
 * Holds the serial line parameters as a bindable object that works in a property grid: each setter
 * stores its value and raises PropertyChanged. Type converters offer drop-down choices for port
 * and baud rate and show the whole object as one expandable comma-separated line. SerialPort reads
 * these values in Connect and writes corrected ones back, and its static port list feeds
 * PortConverter.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Globalization;
using evdaro.Communication.Wpf;
using System.Windows.Forms;

namespace evdaro.Communication.Serial
{
    [Serializable]
    [TypeConverter(typeof(SerialSettingsConverter))]
    public class SerialSettings : INotifyPropertyChanged
    {
        #region properties
        private Handshake handshake;
        private Parity parity;

        /// <summary>
        /// Defaults to COM1; SerialPort also substitutes COM1 when it finds this empty.
        /// </summary>
        private string port = "COM1";

        [TypeConverter(typeof(PortConverter))]
        [LocalizedDisplayName("Port")]
        public string Port
        {
            get { return port; }
            set
            {
                port = value;
                // Port raises PropertyChanged once, with an empty name rather than "Port".
                this.OnPropertyChanged("");
            }
        }

        private int baudrate = 38400;

        [TypeConverter(typeof(BaudrateConverter))]
        [LocalizedDisplayName("Baudrate")]
        public int Baudrate
        {
            get { return baudrate; }
            set
            {
                baudrate = value;
                this.OnPropertyChanged("Baudrate");
                // Baudrate raises two notifications: first by its own name, then with an empty
                // name.
                this.OnPropertyChanged("");
            }
        }

        [LocalizedDisplayName("Handshake")]
        public Handshake Handshake
        {
            get { return handshake; }
            set
            {
                handshake = value;
                this.OnPropertyChanged("Handshake");
            }
        }
        /// <summary>
        /// Read by SerialPort.Connect only when Handshake is None, where it sets both RTS and DTR;
        /// defaults to true.
        /// </summary>
        [LocalizedDisplayName("UseHardwareHandshakeWhenNone")] 
        [LocalizedDescription("UseHardwareHandshakeWhenNone")]
        public bool UseHardwareHandshakeWhenNone { get; set; } = true;
        /// <summary>
        /// Hidden from the property grid; it decides in SerialPort.Reconnect whether a lost or
        /// failed connection is retried or reported as Disconnected.
        /// </summary>
        [Browsable(false)]
        public bool AutoReconnect { get; set; } = true;
        /// <summary>
        /// Integer view of Handshake for binding and hidden from the grid; for example, 2 maps to
        /// Handshake.RequestToSend.
        /// </summary>
        [Browsable(false)]
        public int HandshakeIndex
        {
            get { return (int)Handshake; }
            set { Handshake = (Handshake)value; }
        }

        private int databits = 8;

        [LocalizedDisplayName("Databits")]
        public int Databits
        {
            get { return databits; }
            set 
            {
                // Clamped to 5–8 before storing, so 9 becomes 8 and 0 becomes 5; the notification
                // fires whether or not the clamp changed the value.
                if (value < 5)
                {
                    value = 5;
                }
                else if (value > 8)
                {
                    value = 8;
                }
                databits = value;
                this.OnPropertyChanged("Databits");
            }
        }

        [LocalizedDisplayName("Parity")]
        public Parity Parity
        {
            get { return parity; }
            set
            {
                parity = value;
                this.OnPropertyChanged("Parity");
            }
        }

        /// <summary>
        /// Integer view of Parity for binding and hidden from the grid; 0 is Parity.None, the
        /// default.
        /// </summary>
        [Browsable(false)]
        public int ParityIndex
        {
            get { return (int)Parity; }
            set { Parity = (Parity)value; }
        }

        private StopBits stopbits = StopBits.One;

        [LocalizedDisplayName("Stopbits")]
        public StopBits Stopbits
        {
            get { return stopbits; }
            set
            {
                stopbits = value;
                this.OnPropertyChanged("Stopbits");
            }
        }

        /// <summary>
        /// Integer view of Stopbits; 1 is StopBits.One, the default.
        /// </summary>
        [Browsable(false)]
        public int StopbitsIndex
        {
            get { return (int)Stopbits; }
            set { Stopbits = (StopBits)value; }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // With the default values this returns "COM1,38400,None,8,None,One";
            // SerialSettingsConverter uses the same text as the collapsed value in the grid.
            return Port + "," +
                Baudrate.ToString() + "," +
                Handshake.ToString() + "," +
                Databits.ToString() + "," +
                Parity.ToString() + "," +
                Stopbits.ToString();
        }

        public string ToShortString()
        {
            return Port;
        }
        #endregion

        #region PropertyChanged        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case where nothing has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    #region PortConverter
    public class PortConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The choices are the ports present at the moment the grid asks.
            return new StandardValuesCollection(SerialPort.AvailablePorts);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Not exclusive, so a port name that is not currently present can still be typed.
            return false;
        }
    }
    #endregion

    #region BaudrateConverter
    public class BaudrateConverter : Int32Converter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The same values as SerialPort.ValidBaudrates; the list is not exclusive, so other
            // rates can still be typed.
            return new StandardValuesCollection(new List<int> { 2400, 4800, 9600, 19200, 38400 });
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Lets a property grid expand the settings into their properties while showing the ToString
    /// line as the collapsed value.
    /// </summary>
    public class SerialSettingsConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reports support for converting to SerialSettings, but ConvertTo only handles string
            // itself and passes every other target to the base converter.
            if (destinationType == typeof(SerialSettings))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (
                (destinationType == typeof(string)) &&
                (value is SerialSettings)
                )
            {
                return ((SerialSettings)value).ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Conversion from other types is left entirely to ExpandableObjectConverter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }
    }
}
