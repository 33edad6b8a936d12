/*
 * Holds the event, round and heat ids and name that identify a heat. They are parsed from a heat
 * tag, a session tag or an event file row, and turned back into tags and a results file name. Ids
 * stay strings, so non-numeric values pass through.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public class FinishLynxTag
	{
		public string EventId { get; set; }
		public string RoundId { get; set; }
		public string HeatId { get; set; }
		public string Name { get; set; }

		public FinishLynxTag()
		{
			Name = "";
			EventId = "";
			RoundId = "";
			HeatId = "";
		}

		public static FinishLynxTag FromOptiHeat(OptiHeat heat)
		{
			FinishLynxTag tag = new FinishLynxTag();

			if (heat.Tag == null)
				return tag;

			// With fewer than three parts every field keeps its empty default; parts after the
			// fourth are ignored.
			var arr = heat.Tag.Split(new[] { FinishLynxColumnSeparator.EventHeatSep }, StringSplitOptions.None);

			if (arr.Length >= 3)
			{
				tag.EventId = arr[0];
				tag.RoundId = arr[1];
				tag.HeatId = arr[2];
			}

			if (arr.Length >= 4)
				tag.Name = arr[3];

			return tag;
		}

		public string ToHeatTag()
		{
			return ToRoundTag() + FinishLynxColumnSeparator.EventHeatSep + HeatId + FinishLynxColumnSeparator.EventHeatSep + Name;
		}

		public string ToRoundTag()
		{
			return ToEventTag() + FinishLynxColumnSeparator.EventRoundSep + RoundId;
		}

		public string ToEventTag()
		{
			return (EventId ?? "");
		}

		public string ToResultsFilename()
        {
			// E.g. EventId 12, RoundId 1, HeatId 3 gives 12-Results-1-Results-3.
			return "" + EventId + "-Results-" + RoundId + "-Results-" + HeatId;
        }

		public FinishLynxTag(OptiSession session)
		{
			if (session.Tag == null) session.Tag = "";

			// Only the first colon-separated part is used; 007 becomes 7, and the other fields
			// stay null.
			var arr = session.Tag.Split(':');
			if (arr.Length >= 1)
			{
				int i = 0;
				EventId = int.TryParse(arr[0], out i) ? i.ToString() : arr[0];
			}
		}

		public static FinishLynxTag HeatFromEventFile(OptiExchange optiExchange, string[] arr)
		{
			FinishLynxTag tag = new FinishLynxTag();
			// arr needs at least three elements. The standard format pads numbers, e.g. 7, 01, 3
			// become 007, 1, 03; otherwise the parts are kept as read.
			if (!optiExchange.Settings.FinishLynxImport.ImportStandardFinishLynxHeatNumberFormat
				|| optiExchange.Settings.FinishLynxImport.AustralianGreyhoundMapping)
			{
				tag.EventId = arr[0];
				tag.RoundId = arr[1];
				tag.HeatId = arr[2];
				if (arr.Length >= 4)
					tag.Name = arr[3];
			} 
			else
			{
				tag.EventId = int.TryParse(arr[0], out var i) ? i.ToString("000") : arr[0];
				tag.RoundId = int.TryParse(arr[1], out i) ? i.ToString() : arr[1];
				tag.HeatId = int.TryParse(arr[2], out i) ? i.ToString("00") : arr[2];
				if (arr.Length >= 4)
					tag.Name = arr[3];
			}
			return tag;
		}
	}
}
