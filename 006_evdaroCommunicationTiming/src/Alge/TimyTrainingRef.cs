/*
 * Parses training reference lines of at least 22 characters into TrainingRefEventArgs and passes
 * them to OnTrainingRefReceived. Bib, run and the reference flag are read first. RECheck then sets
 * the measurement point, type and intermediate number from the three-letter tag in columns 6 to 8,
 * and the type decides whether a runtime or a speed is read. The method returns false even after
 * raising the event.
 */
using System;
using evdaro.Competition;
using System.Globalization;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy TrainingRef
	/// </summary>
	public class TimyTrainingRef
	{
		/// <summary>
		/// A fixed German culture makes the comma the decimal separator, whatever the machine's
		/// culture is.
		/// </summary>
		internal static CultureInfo SpeedCulture = new CultureInfo("de-DE");

		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			if (line.Length < 22)
			{
				return false;
			}

			TrainingRefEventArgs args = new TrainingRefEventArgs();
			// A "J" in column 0 marks a reference run.
			args.IsReferenceRun = (line.Substring(0, 1) == "J");

			int bib = 0;
			int.TryParse(line.Substring(1, 4), out bib);
			args.Bib = bib;
			
			int run = 0;
			// The run number comes from the last two characters, so a line ending in "03" gives
			// run 3; non-digits leave 0.
			int.TryParse(line.Substring(line.Length - 2, 2), out run);
			args.Run = run;

			// RECheck must run before the switch because it sets Type; a tag it does not know
			// leaves Type, MeasurementPoint and IntermediateNumber at their defaults.
			RECheck(line, args);

			switch (args.Type)
			{
				case TrainingRefmeasurementTypes.Runtime:
					// Up to 13 characters from column 10 are read; at the minimum length of 22
					// characters that is 12.
					args.Runtime = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length - 10)), false);
					break;

				case TrainingRefmeasurementTypes.Speed:
					// Columns 12 to 17 hold the speed, so "123,45" becomes 123.45; decimal.Parse
					// throws on text that is not a number.
					args.Speed = decimal.Parse(line.Substring(12, 6), SpeedCulture);
					break;

				case TrainingRefmeasurementTypes.Section:
					args.Runtime = Timy.ParseTimeOfDay(line.Substring(10, 13), false);
					break;
			}

			timing.OnTrainingRefReceived(args);

			return false;
		}

		/// <summary>
		/// Classifies the line by the tag in columns 6 to 8 and writes the result into args.
		/// </summary>
		private static void RECheck(string line, TrainingRefEventArgs args)
		{
			string channel = line.Substring(6, 3);
			
			if (channel == "run")
			{
				// new run
				args.MeasurementPoint = TrainingRefMeasurementPoints.Start;
				
				// "SPEED" anywhere in the line makes a start line a speed measurement.
				if (line.Contains("SPEED"))
				{
					args.Type = TrainingRefmeasurementTypes.Speed;
				}
				else
				{
					args.Type = TrainingRefmeasurementTypes.Runtime;
				}
			}
			else if (channel == "end")
			{
				// run finished
				args.MeasurementPoint = TrainingRefMeasurementPoints.Finish;
				args.Type = TrainingRefmeasurementTypes.Runtime;
			}
			else if (channel == "spd")
			{
				// run finished with speed
				args.MeasurementPoint = TrainingRefMeasurementPoints.Finish;
				args.Type = TrainingRefmeasurementTypes.Speed;
			}
			else if (channel.StartsWith("msr"))
			{
				// measured movement
				args.MeasurementPoint = TrainingRefMeasurementPoints.Intermediate;
				args.Type = TrainingRefmeasurementTypes.Runtime;
				// Column 9, after the three-letter tag, holds a single-digit intermediate number;
				// anything else throws.
				args.IntermediateNumber = int.Parse(line.Substring(9, 1));
			}
			else if (channel.StartsWith("spm"))
			{
				// measured speed
				args.MeasurementPoint = TrainingRefMeasurementPoints.Intermediate;
				args.Type = TrainingRefmeasurementTypes.Speed;
				args.IntermediateNumber = int.Parse(line.Substring(9, 1));
			}
		}
	}

	/// <summary>
	/// TrainingRef args
	/// </summary>
	public class TrainingRefEventArgs : EventArgs
	{
		/// <summary>
		/// These are plain backing fields, and the properties store whatever is set without checks.
		/// </summary>
		private bool isReferenceRun;
		private int bib;
		private int run;
		private TrainingRefMeasurementPoints measurementPoint;
		private int intermediateNumber;
		private TrainingRefmeasurementTypes type;
		private Time runtime;
		private decimal speed;

		/// <summary>
		/// is reference run
		/// </summary>
		public bool IsReferenceRun
		{
			get { return isReferenceRun; }
			set { isReferenceRun = value; }
		}
		
		/// <summary>
		/// bib
		/// </summary>
		public int Bib
		{
			get { return bib; }
			set { bib = value; }
		}
		
		/// <summary>
		/// run
		/// </summary>
		public int Run
		{
			get { return run; }
			set { run = value; }
		}

		/// <summary>
		/// measurement point
		/// </summary>
		public TrainingRefMeasurementPoints MeasurementPoint
		{
			get { return measurementPoint; }
			set { measurementPoint = value; }
		}

		/// <summary>
		/// intermediate number
		/// </summary>
		public int IntermediateNumber
		{
			get { return intermediateNumber; }
			set { intermediateNumber = value; }
		}

		/// <summary>
		/// measurement type
		/// </summary>
		public TrainingRefmeasurementTypes Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// runtime
		/// </summary>
		public Time Runtime
		{
			get { return runtime; }
			set { runtime = value; }
		}

		/// <summary>
		/// speed
		/// </summary>
		public decimal Speed
		{
			get { return speed; }
			set { speed = value; }
		}
	}
}
