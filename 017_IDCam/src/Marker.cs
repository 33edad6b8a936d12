/*
 * Defines timestamped markers: a base holding a Time, frame markers tied to a camera index and
 * sequence number, evaluation markers carrying timing-system fields, and record markers with begin
 * and end times and a reason. A frame marker finds the current competition's evaluation and record
 * markers whose timestamps lie within a configured interval of its own. Display text comes from
 * localized format strings and from non-empty fields joined with "/". Marker, EvaluationMarker and
 * RecordMarker carry [Serializable].
 */
namespace IDCam {
	
	using evdaro.Competition;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using evdaro.Assorted;
	
	[Serializable]
	public class Marker {
		
		public Time Timestamp { get; set; }
		
		/// <summary>
		/// Frame markers format with the time-of-day precision from the last saved settings, and
		/// all other markers use Time's default formatting.
		/// </summary>
		public string TimestampString {
			
			get {
				
				if (this is FrameMarker) {
				
					return Timestamp.ToString(Settings.LastSettings.TimeOfDayPrecision, true);
				}

				return Timestamp.ToString();
			}
		}
	}
	
	public class FrameMarker : Marker, INotifyPropertyChanged  {
		
		public int SequenceNr { get; set; }
		
		public string Filename { get; set; }
		
		public int CameraIndex { get; set; }
			
		public override string ToString() {

			return Library.Localization.Strings.FrameMarkerString.Format(CameraIndex.ToString(), Summary);
		}

		/// <summary>
		/// The sequence number is appended only when positive: SequenceNr 3 adds " (3)", and 0 adds
		/// nothing.
		/// </summary>
		public string Summary {
			
			get {
				
				string summaryString = Library.Localization.Strings.FrameMarkerSummary.Format(Timestamp.ToString(Precision.Millisecond, true));

				return summaryString + (SequenceNr > 0 ? " (" + SequenceNr + ")" : "");
			}
		}

		/// <summary>
		/// Returns null rather than an empty sequence when there is no competition or list.
		/// Otherwise the query is deferred, so it reads the competition and settings when
		/// enumerated. A match needs a strictly smaller absolute difference: with interval 5,
		/// timestamps 100 and 104 match, but 100 and 105 do not.
		/// </summary>
		public IEnumerable<EvaluationMarker> MatchingEvaluationMarker {

			get {

				if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.EvaluationMarker == null) {

					return null;
				}

				var result = Competition.CurrentCompetition.EvaluationMarker.Where(e => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);

				return result;
			}
		}

		/// <summary>
		/// Uses the same matching interval setting as the evaluation marker lookup.
		/// </summary>
		public IEnumerable<RecordMarker> MatchingRecordMarker {

			get {

				if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.RecordMarker == null) {

					return null;
				}

				var result = Competition.CurrentCompetition.RecordMarker.Where(e => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);

				return result;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the event only when a handler is attached. None of the shown setters call this
		/// method.
		/// </summary>
		public void OnPropertyChanged(string propertyName) {

			if (PropertyChanged != null) {

				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[Serializable]
	public class EvaluationMarker : Marker {
		
		/// <summary>
		/// Manual is 0 and the later members follow as 1 and 2. Inserting a member would shift the
		/// numeric value of every member after it.
		/// </summary>
		public enum EvaluationSources : int {
			
			Manual = 0,
			Impulse,
			Opti
		}
		
		public string Description { get; set; }
		
		public EvaluationSources Source { get; set; }
		
		public string Competition { get; set; }
		
		public string Heat { get; set; }
		
		public string Lane { get; set; }
		
		public string Speed { get; set; }
		
		public string Touch { get; set; }
		
		public string Transponder { get; set; }

		public string Runtime { get; set; }

		public string Channel { get; set; }

		public string Bib { get; set; }
		
		/// <summary>
		/// Gives every evaluation marker a Timestamp for Summary and the frame-marker matching to
		/// read.
		/// </summary>
		public EvaluationMarker() {
			
			Timestamp = new Time();
		}
		
		public override string ToString() {
			
			return Library.Localization.Strings.EvaluationMarkerString.Format(Summary);
		}
		
		public string Summary {
			
			get {
				
				return Library.Localization.Strings.EvaluationMarkerSummary.Format(Timestamp.ToString(Precision.MicroSecond, true), Source.ToString(), Bib);
			}
		}

		/// <summary>
		/// Picks one format by priority: Touch, then Speed, then any of Competition/Heat/Lane, and
		/// finally just Bib and Runtime. With Bib "12" and Runtime "1:02.3" the result is
		/// "12/1:02.3". If both are null or empty, the result is Bib itself, which may be null.
		/// </summary>
		public string InfoString {

			get {

				if (!string.IsNullOrEmpty(Touch)) {
					
					return TouchInfoString;
				}

				if (!string.IsNullOrEmpty(Speed)) {

					return SpeedInfoString;
				}

				if (!string.IsNullOrEmpty(Competition) || !string.IsNullOrEmpty(Heat) || !string.IsNullOrEmpty(Lane)) {

					return HeatInfoString;
				}

				var info = Bib;

				if (!string.IsNullOrEmpty(Runtime)) {

					if (info != null && info.Length > 0) {

						info += "/";
					}

					info += Runtime;
				}

				return info;
			}
		}

		/// <summary>
		/// Each non-empty field is appended in a fixed order, with "/" added only after existing
		/// text, so no separator leads. A null Competition concatenates as empty: Heat "2" and Lane
		/// "4" give "2/4".
		/// </summary>
		public string HeatInfoString {

			get {

				string	infoString	= "";

				infoString += Competition;

				if (!string.IsNullOrEmpty(Heat)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Heat;
				}

				if (!string.IsNullOrEmpty(Lane)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Lane;
				}

				if (!string.IsNullOrEmpty(Bib)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Bib;
				}

				if (!string.IsNullOrEmpty(Runtime)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Runtime;
				}

				return infoString;
			}
		}

		/// <summary>
		/// Same joining as HeatInfoString, with Touch inserted between Lane and Bib.
		/// </summary>
		public string TouchInfoString {

			get {
				
				string	infoString	= "";
				
				infoString += Competition;
				
				if (!string.IsNullOrEmpty(Heat)) {
					
					if (infoString.Length > 0) {
						
						infoString += "/";
					}
					
					infoString += Heat;
				}
				
				if (!string.IsNullOrEmpty(Lane)) {
					
					if (infoString.Length > 0) {
						
						infoString += "/";
					}
					
					infoString += Lane;
				}
				
				if (!string.IsNullOrEmpty(Touch)) {
					
					if (infoString.Length > 0) {
						
						infoString += "/";
					}
					
					infoString += Touch;
				}

				if (!string.IsNullOrEmpty(Bib)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Bib;
				}

				if (!string.IsNullOrEmpty(Runtime)) {

					if (infoString.Length > 0) {

						infoString += "/";
					}

					infoString += Runtime;
				}

				return infoString;
			}
		}

		/// <summary>
		/// Joins Speed, Bib and Runtime the same way, for example "3.2/12".
		/// </summary>
		public string SpeedInfoString {

			get {

				string info = "";

				info += Speed;

				if (!string.IsNullOrEmpty(Bib)) {

					if (info.Length > 0) {

						info += "/";
					}

					info += Bib;
				}

				if (!string.IsNullOrEmpty(Runtime)) {

					if (info.Length > 0) {

						info += "/";
					}

					info += Runtime;
				}

				return info;
			}
		}
	}
	
	[Serializable]
	public class RecordMarker : Marker {
		
		/// <summary>
		/// Values run from 0 to 5 in declaration order.
		/// </summary>
		public enum RecordReasons : int {
			
			Manual = 0,
			Impulse,
			OptiManual,
			OptiImpulse,
			MotionDetected,
			TimyChannelState
		}
		
		public Time Begin { get; set; }
		
		public Time End { get; set; }
		
		public string Channel { get; set; }
		
		public RecordReasons Reason { get; set; }
		
		/// <summary>
		/// Begin and End start at Time.Zero. Timestamp is left for the caller to set.
		/// </summary>
		public RecordMarker() {
			
			Begin = Time.Zero;
			End = Time.Zero;
		}
		
		public override string ToString() {
			
			return Library.Localization.Strings.RecordingMarkerString.Format(Summary);
		}
		
		/// <summary>
		/// With Reason Impulse and Channel "C1" this gives "Impulse (C1)". An empty or null Channel
		/// gives just "Impulse".
		/// </summary>
		public string ReasonOrChannel {

			get {

				return Reason.ToString() + (string.IsNullOrEmpty(Channel) ? "" : (" (" + Channel + ")"));
			}
		}

		public string Summary {
			
			get {
				
				return Library.Localization.Strings.RecordingMarkerSummary.Format(Timestamp.ToString(Precision.MicroSecond, true), Reason.ToString());
			}
		}
	}
}
