/*
 * Defines the serializable message types whose class alone tells a receiver which request or data
 * it holds. Some carry frame images with timestamps or markers. Others have no fields and act only
 * as commands.
 */
using System;
using System.Drawing;
using evdaro.Competition;

namespace IDCam.Packets
{
    [Serializable]
    public class FrameWithEvaluationMarker
    {
        public EvaluationMarker EvaluationMarker { get; set; }
        public Time Timestamp { get; set; }
        public Bitmap Bitmap { get; set; }
    }

    /// <summary>
    /// Has no fields; sending an instance is the request itself.
    /// </summary>
    [Serializable]
    public class RequestFrame
    {
    }

    [Serializable]
    public class Frame
    {
        public Time Timestamp { get; set; }
        public Bitmap Bitmap { get; set; }
    }

    [Serializable]
    public class SetMarker
    {
        public EvaluationMarker Marker { get; set; }

        /// <summary>
        /// Marker is set here so a new packet never holds a null marker.
        /// </summary>
        public SetMarker()
        {
            Marker = new EvaluationMarker();
        }
    }

    [Serializable]
    public class SeekTimestamp
    {
        /// <summary>
        /// Channel picks which recording the seek applies to, alongside the target time or bib.
        /// </summary>
        public Time Timestamp { get; set; }
        public string Channel { get; set; }
    }

    [Serializable]
    public class SeekBib
    {
        public string Bib { get; set; }
        public string Channel { get; set; }
    }

    [Serializable]
    public class StartAutomaticRecording
    {
    }

    [Serializable]
    public class StartRecording
    {
    }

    [Serializable]
    public class StopRecording
    {
    }
}
