using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Timing devices a Timing port can talk to. The numbers are stored (TimingSettings.DeviceIndex)
    /// and shared with TimyDevices, so members are only ever appended.
    /// </summary>
    public enum Devices
    {
        Alge_Comet_Stopwatch = 0,
        Alge_Comet_Memotimer = 1,
        Alge_S3 = 2,
        Alge_S4_Channel = 3,
        Alge_S4_Sequential = 4,
        Alge_Tdc_4000 = 5,
        Alge_Tdc_8000 = 6,
        Alge_Tdc_8000_Speed = 7,
        Alge_Tdc_8000_ShowJumping = 8,
        Alge_Tdc_8000_Parallel = 9,
        Alge_Timy_Backup = 10,
        Alge_Timy_PCTimer = 11,
        Alge_Timy_Stopwatch = 12,
        Alge_Timy_TrackTimer = 13,
        Alge_Timy_Speed = 14,
        Alge_Timy_TrainingRef = 15,
        Alge_Timy_ParallelDiff = 16,
        Alge_Timy_LapTimer = 17,
        Alge_Opti = 18,
        Alge_SelftimerSF3 = 19,
        Alge_Mt1 = 20,
        Alge_Ted2 = 21,
        Alge_Asc3 = 22,
        MyLaps_P3Protocol = 23,
        MyLaps_Orbits = 24,
        MyLaps_ToolkitTcpIpExporter = 25,
        TagHeuer_Cp540 = 26,
        TagHeuer_ChronelecDecoder = 27,
        RaceResult_RaceResultSystem = 28,
        DigitechTiming_Master = 29,
        Macsha_All4One = 30,
        Matrix_Powertag = 31,
        Microgate_Rei2 = 32,
        evdaro_SerialHandshake = 33,
        evdaro_TransponderManager = 34,
    }

    /// <summary>
    /// The programs a Timy runs over USB. Each value equals its Devices value, because callers
    /// cast one enum to the other.
    /// </summary>
    public enum TimyDevices
    {
        Alge_Timy_Backup = Devices.Alge_Timy_Backup,
        Alge_Timy_PCTimer = Devices.Alge_Timy_PCTimer,
        Alge_Timy_Stopwatch = Devices.Alge_Timy_Stopwatch,
        Alge_Timy_TrackTimer = Devices.Alge_Timy_TrackTimer,
        Alge_Timy_Speed = Devices.Alge_Timy_Speed,
        Alge_Timy_TrainingRef = Devices.Alge_Timy_TrainingRef,
        Alge_Timy_ParallelDiff = Devices.Alge_Timy_ParallelDiff,
        Alge_Timy_LapTimer = Devices.Alge_Timy_LapTimer,
    }

    /// <summary>
    /// How a time was taken. The first six numbers are sent by the TransponderManager ("Kanal" lines).
    /// </summary>
    public enum ChannelTypes
    {
        Regular,
        Memory,
        Manually,
        Deleted,
        Duplicated,
        Blocked,
        Background,
        Channel0,
        Channel1,
        Channel3,
        Direct,
        Finish,
        General,
        Intern,
        MemoryHold,
        RemoteTime,
        Start,
        Transponder,
    }

    public enum StageTypes
    {
        Start,
        Finish,
    }

    public enum Courses
    {
        Red,
        Blue,
        Left,
    }

    public enum TrainingRefMeasurementPoints
    {
        Start,
        Finish,
        Intermediate,
    }

    public enum TrainingRefmeasurementTypes
    {
        Runtime,
        Speed,
        Section,
    }

    public delegate void BibStagedEventHandler(object sender, int bib, StageTypes stageType);
    public delegate void BibTimeEventHandler(object sender, int bib, Time time);
    public delegate void BibCourseEventHandler(object sender, int bib, Courses course, StageTypes stageType);
    public delegate void BibTimeCourseEventHandler(object sender, int bib, Time time, Courses course);
    public delegate void CourseTimeEventHandler(object sender, Courses course, Time time);
    public delegate void BibRankTimeEventHandler(object sender, int bib, int rank, Time time);

    /// <summary>
    /// Channel names the protocol parsers give to times that carry no channel of their own.
    /// </summary>
    public static class ProtocolStrings
    {
        public const string Decoder = "Decoder";
        public const string StartBox = "StartBox";
    }

    public static class ALGEs
    {
        public const string c_strInvFinishChannel = "InvFinishChannel";
    }

    public static class ControlCharacters
    {
        public const char CR = '\r';
    }
}

namespace evdaro.Communication.Timing.AlgeChannel
{
    public static class AlgeChannels
    {
        public const string Ziel = "Ziel";
        public const string Zwischenzeiten = "Zwischenzeiten";
    }
}
