/*
 * Event argument types for a wind reading and for a response's success flag. MeasurementType is
 * nullable: the wind-only constructor leaves it null, so handlers can tell an unclassified reading
 * from a Normal or Result one.
 */
using System;

namespace evdaro.Communication.Timing.Windspeed
{
    public class WindReceivedEventArgs : EventArgs
    {
        private double wind;
        private MeasurementTypes? measurementType;

        public double Wind
        {
            get { return wind; }
            set { wind = value; }
        }

        public MeasurementTypes? MeasurementType
        {
            get { return measurementType; }
            set { measurementType = value; }
        }

        public WindReceivedEventArgs(MeasurementTypes measurementType, double wind)
        {
            this.MeasurementType = measurementType;
            this.Wind = wind;
        }

        public WindReceivedEventArgs(double wind)
        {
            this.Wind = wind;
        }

        /// <summary>
        /// Normal has the value 0 and Result has the value 1.
        /// </summary>
        public enum MeasurementTypes
        {
            Normal,
            Result
        }
    }

    /// <summary>
    /// Carries a single success flag that is set at construction and can still be written
    /// afterwards.
    /// </summary>
    public class ResponseReceivedEventArgs : EventArgs
    {
        private bool success;

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        public ResponseReceivedEventArgs(bool success)
        {
            this.Success = success;
        }
    }
}
