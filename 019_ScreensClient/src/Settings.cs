/*
 * Client settings that App loads from the settings file at startup and saves on exit or on the
 * save button, and that MainWindow uses as its DataContext. The initial values and the constructor
 * supply the defaults of a new instance: a serial display-board port, brightness 100, preview
 * height 120, millisecond precision and empty layout and sequence collections.
 */
using System;
using System.Collections.ObjectModel;
using Screens.Exchange.Packets;
using evdaro.Settings;
using evdaro.Communication;
using Screens.Exchange;
using evdaro.Competition;

namespace ScreensClient
{
    public class Settings : XMLSettings
    {
        /// <summary>
        /// Creates the nested objects so a new instance never has a null ScreensClientSettings or
        /// WindowPosition; App reads the Ports list straight after loading.
        /// </summary>
        public Settings()
        {
            ScreensClientSettings = new ScreensClientSettings();
            WindowPosition = new WindowPositionSettings();
        }

        private ScreensClientSettings _ScreensClientSettings;
        public ScreensClientSettings ScreensClientSettings
        {
            get { return _ScreensClientSettings; }
            set { _ScreensClientSettings = value; }
        }

        /// <summary>
        /// Observable collections, so the layouts and sequences added by MainWindow show up in
        /// bound lists; the setter replaces the whole collection.
        /// </summary>
        private ObservableCollection<LayoutPacket> _Layouts = new ObservableCollection<LayoutPacket>();
        public ObservableCollection<LayoutPacket> Layouts
        {
            get { return _Layouts; }
            set { _Layouts = value; }
        }

        private ObservableCollection<SequencePacket> _Sequences = new ObservableCollection<SequencePacket>();
        public ObservableCollection<SequencePacket> Sequences
        {
            get { return _Sequences; }
            set { _Sequences = value; }
        }

        private WindowPositionSettings _WindowPosition;
        public WindowPositionSettings WindowPosition
        {
            get { return _WindowPosition; }
            set { _WindowPosition = value; }
        }

        private int _Brightness = 100;
        public int Brightness
        {
            get { return _Brightness; }
            set { _Brightness = value; }
        }

        /// <summary>
        /// Defaults to serial port COM1 at 2400 baud; App hands this to the Communication port for
        /// the display board.
        /// </summary>
        private CommunicationSettings _DisplayBoardPort = CommunicationSettings.CreateSerial("COM1", 2400, false);
        public CommunicationSettings DisplayBoardPort
        {
            get { return _DisplayBoardPort; }
            set { _DisplayBoardPort = value; }
        }

        private bool _RequestLayoutInformationFromServer = true;
        public bool RequestLayoutInformationFromServer
        {
            get { return _RequestLayoutInformationFromServer; }
            set { _RequestLayoutInformationFromServer = value; }
        }

        /// <summary>
        /// Nullable on purpose: null makes MainWindow size the preview to the screenshot's own
        /// height.
        /// </summary>
        private Int32? _PreviewImageHeight = 120;
        public Int32? PreviewImageHeight
        {
            get { return _PreviewImageHeight; }
            set { _PreviewImageHeight = value; }
        }

        private bool _UseTTInsteadOfRT = false;
        public bool UseTTInsteadOfRT
        {
            get { return _UseTTInsteadOfRT; }
            set { _UseTTInsteadOfRT = value; }
        }

        /// <summary>
        /// Chooses the keyword a result line must carry: SENDE_STARTZEITEN when set,
        /// SENDE_STARTLISTE otherwise.
        /// </summary>
        private bool _LivetimingModeCompetition2019 = false;
        public bool LivetimingModeCompetition2019
        {
            get { return _LivetimingModeCompetition2019; }
            set { _LivetimingModeCompetition2019 = value; }
        }

        /// <summary>
        /// The precision of the times a result line puts into the result list.
        /// </summary>
        private Precision _Precision = Precision.Milliseconds;
        public Precision Precision
        {
            get { return _Precision; }
            set { _Precision = value; }
        }

    }
}
