/*
 * Converts three kinds of timing-device events into one EvaluationMarker wrapped in event args, so
 * listeners see a single shape whatever the source. Every constructor marks the source as Impulse.
 * Channel events also carry their channel, passings carry their transponder code, and speed events
 * carry the speed as text.
 */
using System;
using evdaro.Competition;
using evdaro.Communication.Timing;

namespace IDCam
{
    public class EvaluationMarkerEventArgs : EventArgs
    {
        public EvaluationMarker EvaluationMarker { get; set; }

        public EvaluationMarkerEventArgs(ChannelEventArgs e)
        {
            this.EvaluationMarker = new EvaluationMarker();
            this.EvaluationMarker.Bib = e.Bib;
            this.EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            this.EvaluationMarker.Timestamp = e.Time;
            this.EvaluationMarker.Channel = e.Channel;
        }

        public EvaluationMarkerEventArgs(PassingEventArgs e)
        {
            this.EvaluationMarker = new EvaluationMarker();
            this.EvaluationMarker.Bib = e.Bib;
            this.EvaluationMarker.Transponder = e.Code;
            this.EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            this.EvaluationMarker.Timestamp = e.Time;
        }

        public EvaluationMarkerEventArgs(SpeedEventArgs e)
        {
            this.EvaluationMarker = new EvaluationMarker();
            this.EvaluationMarker.Bib = e.Bib;
            this.EvaluationMarker.Speed = e.Speed.ToString();
            this.EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            // Speed events supply no time here, so the marker takes the clock's current time at
            // the moment of construction.
            this.EvaluationMarker.Timestamp = Clock.CurrentTime;
        }
    }
}
