/*
 * Data classes for live heat messages. HeatLive carries the session, event and heat numbers, a tag
 * and a time of day. HeatStart, HeatFinish, HeatIntermediate and HeatWind add the values for a
 * start, a finish, an intermediate time and a wind reading. Each is a plain holder with no logic
 * of its own.
 */
using evdaro.Competition;
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// Base of the live-heat messages. Its constructor runs before every derived constructor, so
    /// each instance starts with a non-null TimeOfDay.
    /// </summary>
    public class HeatLive
    {
        private int _SessionId;
        private int _EventId;
        private int _HeatId;

        private string _Tag;
        private Time _TimeOfDay;

        public int SessionId { get { return _SessionId; } set { _SessionId = value; } }
        public int EventId { get { return _EventId; } set { _EventId = value; } }
        public int HeatId { get { return _HeatId; } set { _HeatId = value; } }

        public string Tag { get { return _Tag; } set { _Tag = value; } }
        public Time TimeOfDay { get { return _TimeOfDay; } set { _TimeOfDay = value; } }

        public HeatLive()
        {
            TimeOfDay = new Time();
        }
    }

    public class HeatStart : HeatLive
    {
        private ImpulseReasons _Reason;

        public ImpulseReasons Reason { get { return _Reason; } set { _Reason = value; } }

        public HeatStart()
        {
            // Runs after the base constructor, so TimeOfDay is given a new Time a second time;
            // either way it is non-null.
            TimeOfDay = new Time();
        }
    }

    public class HeatFinish : HeatLive
    {
        private Time _Runtime;
        private Precision _RuntimePrecision;
        private ImpulseReasons _Reason;
        private TimeSpan _HoldTime;
        private FinishModes _FinishMode;  

        public Time Runtime { get { return _Runtime; } set { _Runtime = value; } }
        public Precision RuntimePrecision { get { return _RuntimePrecision; } set { _RuntimePrecision = value; } }
        public ImpulseReasons Reason { get { return _Reason; } set { _Reason = value; } }
        public TimeSpan HoldTime { get { return _HoldTime; } set { _HoldTime = value; } }

        public FinishModes FinishMode {  get { return _FinishMode; } set { _FinishMode = value; } }

        public HeatFinish()
        {
            // Runtime gets a Time here, while RuntimePrecision, Reason, HoldTime (TimeSpan.Zero)
            // and FinishMode keep their type defaults until set.
            Runtime = new Time();
        }
    }

    public class HeatIntermediate : HeatLive
    {
        private Time _Runtime;
        private Precision _RuntimePrecision;
        private TimeSpan _HoldTime;
        private ImpulseReasons _Reason;

        public Time Runtime { get { return _Runtime; } set { _Runtime = value; } }
        public Precision RuntimePrecision { get { return _RuntimePrecision; } set { _RuntimePrecision = value; } }
        public TimeSpan HoldTime { get { return _HoldTime; } set { _HoldTime = value; } }
        public ImpulseReasons Reason { get { return _Reason; } set { _Reason = value; } }

        public HeatIntermediate()
        {
            Runtime = new Time();
        }

        
    }

    public class HeatWind:HeatLive
    {
        /// <summary>
        /// Nullable, so a heat without a wind reading can leave Wind null instead of zero. HeatWind
        /// has no constructor of its own, so only the inherited TimeOfDay is pre-filled.
        /// </summary>
        private decimal? _Wind;
        private WindUnits _WindUnit;

        public decimal? Wind  { get { return _Wind; } set { _Wind = value; } }
        public WindUnits WindUnit { get { return _WindUnit; } set { _WindUnit = value; } }
    }



}
