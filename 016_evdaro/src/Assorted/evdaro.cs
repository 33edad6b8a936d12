/*
 * Collects small general-purpose helpers: a bounded queue guarded by a lock, an endless enumerator
 * over a list snapshot, screen capture into bitmaps, synthetic mouse clicks through user32, named
 * stopwatches kept in one shared static dictionary, string utilities, setting the local clock
 * through kernel32, and wrappers that disable a WPF element while a task runs. Most types stand
 * alone. Where they connect, the resizing screenshot and SaveScrenshot call the full-screen
 * capture, the array prefix search folds the pairwise one, and every public clock setter goes
 * through one private SetLocalTime wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using FrameworkElement = System.Windows.FrameworkElement;

namespace evdaro.Assorted
{
	/// <summary>
	/// Bounded FIFO that drops its oldest item to make room. With capacity 3, enqueuing a, b, c, d
	/// leaves b, c, d. A negative capacity never equals Count, so the queue then grows without
	/// limit.
	/// </summary>
	public class QueueWithCapacity<T>
	{
		private int capacity;
		private Queue<T> queue = new();
		/// <summary>
		/// Shared by Enqueue and Items, so a reader never sees the queue between its dequeue and
		/// enqueue steps.
		/// </summary>
		private object _lock = new();

		public QueueWithCapacity(int capacity)
		{
			this.capacity = capacity;
		}
		public void Enqueue(T item)
		{
			Monitor.Enter(_lock);
			// Equality is enough because only Enqueue adds items and it never lets Count pass a
			// capacity that Count can reach.
			if (queue.Count == capacity)
			{
				queue.Dequeue();
			}
			queue.Enqueue(item);
			Monitor.Exit(_lock);
		}
		public List<T> Items
		{
			get
			{
				lock (_lock)
				{
					// Returns a copy taken under the lock, oldest item first, so callers can
					// iterate it while other threads keep enqueuing.
					return new(queue);
				}
			}
		}
	}
	public class DummyPerson
	{
		public string Firstname { get; set; }
		public string Lastname { get; set; }
		public string Nation { get; set; }
	}
	/// <summary>
	/// Serves as its own enumerator: GetEnumerator returns this same instance, so every foreach
	/// shares one position. MoveNext always returns true, so a loop over it never ends by itself
	/// and the caller must break out.
	/// </summary>
	public class RoundRobinLinkedList<T> : IEnumerator<T>, IEnumerable<T> where T : class
	{
		List<T> _lst;
		T _current;
		public RoundRobinLinkedList(IEnumerable<T> lst)
		{
			// Copies the input, so later changes to the source sequence do not affect the cycle.
			_lst = lst.ToList();
			Reset();
		}
		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			_current = _lst.NextOrPreviousPrimitive(_current, true, true);
			return true;
		}

		public void Reset()
		{
			_current = null;
		}

		public T Current => _current;

		object System.Collections.IEnumerator.Current => Current;

		public IEnumerator<T> GetEnumerator()
		{
			return this;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Lets callers test for an empty snapshot first, since MoveNext gives no end signal.
		/// </summary>
		public bool Any() => _lst.Any();
	};
	public static class Screenshot
	{
		/// <summary>
		/// Captures the whole primary screen, then scales it to fit inside size while keeping the
		/// aspect ratio.
		/// </summary>
		public static Bitmap GetScreenshot(Size size)
		{
			var bmp = GetScreenshot();

			int w = size.Width;
			// Fits the width first and falls back to the height. For a 1920x1080 capture into
			// 800x600, h = 800/1920*1080 = 450 and that fits. Into 800x400, 450 is too tall, so h
			// = 400 and w = 400/1080*1920 = 711.
			int h = (int)((float)size.Width / bmp.Width * bmp.Height);
			if (h > size.Height)
			{
				h = size.Height;
				w = (int)((float)size.Height / bmp.Height * bmp.Width);
			}
			var bmp2 = new Bitmap(w, h);
			var g = Graphics.FromImage(bmp2);
			g.DrawImage(bmp, new Rectangle(0, 0, w, h));
			// The graphics object and the full-size capture are released here. Only the scaled
			// bitmap goes back to the caller.
			g.Dispose();
			bmp.Dispose();
			return bmp2;
		}
		public static Bitmap GetScreenshot(System.Drawing.Rectangle rect)
		{
			Environment.GetDpi(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(rect.X, rect.Y)), Environment.DpiType.Effective, out uint dpiX, out uint dpiY);
			// Only width and height are scaled by dpi/96, and the origin X, Y is kept. At 144 dpi
			// the scale is 1.5, so a 200x100 rectangle becomes 300x150.
			if (dpiX != 96 || dpiY != 96)
			{
				float scaleX = (float)dpiX / 96;
				float scaleY = (float)dpiY / 96;
				rect.Width = (int)(rect.Width * scaleX);
				rect.Height = (int)(rect.Height * scaleY);
			}

			Bitmap bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
			// A failed copy is swallowed, so the caller still receives the allocated bitmap,
			// without the screen content.
			try
			{
				var g = Graphics.FromImage(bmp);
				g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
				g.Dispose();
			}
			catch (Exception)
			{
			}
			return bmp;
		}
		/// <summary>
		/// Sizes the bitmap to the primary screen's Bounds and copies from that screen's origin. As
		/// in the other capture, a copy failure is swallowed.
		/// </summary>
		public static Bitmap GetScreenshot()
		{
			Bitmap bmp = new Bitmap(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height, PixelFormat.Format32bppArgb);
			var g = Graphics.FromImage(bmp);
			try
			{
				g.CopyFromScreen(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X - 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y, 0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
				g.Dispose();
			}
			catch (Exception)
			{
			}
			return bmp;
		}
		public static void SaveScrenshot(string filename)
		{
			var bmp=GetScreenshot();
			// Saves the primary-screen capture as PNG, whatever extension the file name has.
			bmp.Save(filename, ImageFormat.Png);
		}
	}
	public static class SimulateMouseKeyboard
	{
		private const int MOUSEEVENTF_MOVE = 0x0001;
		private const int MOUSEEVENTF_LEFTDOWN = 0x0002;
		private const int MOUSEEVENTF_LEFTUP = 0x0004;
		private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
		private const int MOUSEEVENTF_RIGHTUP = 0x0010;
		private const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
		private const int MOUSEEVENTF_MIDDLEUP = 0x0040;
		private const int MOUSEEVENTF_XDOWN = 0x0080;
		private const int MOUSEEVENTF_XUP = 0x0100;
		private const int MOUSEEVENTF_WHEEL = 0x0800;
		private const int MOUSEEVENTF_VIRTUALDESK = 0x4000;
		private const int MOUSEEVENTF_ABSOLUTE = 0x8000;

		[DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		private static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);
		[DllImport("user32")]
		private static extern int SetCursorPos(int x, int y);

		public static void MoveCursorTo(int x, int y)
		{
			SetCursorPos(x, y);
		}
		public enum ClickTypes
		{
			Left = 0,
			Right = 1,
			Double = 2,
		}
		/// <summary>
		/// Because no MOUSEEVENTF_MOVE or ABSOLUTE flag is set, the 0, 0 offsets do not move the
		/// pointer, and the click lands at the current cursor position.
		/// </summary>
		public static void Click(ClickTypes clickType)
		{
			Click(clickType, 0, 0);
		}
		/// <summary>
		/// The x and y values only travel with the button flags and do not position the click. Use
		/// MoveCursorTo to choose the point.
		/// </summary>
		public static void Click(ClickTypes clickType, int x, int y)
		{
			switch (clickType)
			{
				case ClickTypes.Left:
					mouse_event(MOUSEEVENTF_LEFTDOWN, x, y, 0, 0);
					mouse_event(MOUSEEVENTF_LEFTUP, x, y, 0, 0);
					break;
				case ClickTypes.Right:
					mouse_event(MOUSEEVENTF_RIGHTDOWN, x, y, 0, 0);
					mouse_event(MOUSEEVENTF_RIGHTUP, x, y, 0, 0);
					break;
				case ClickTypes.Double:
					mouse_event(MOUSEEVENTF_LEFTDOWN, x, y, 0, 0);
					mouse_event(MOUSEEVENTF_LEFTUP, x, y, 0, 0);
					// The short pause separates the two left clicks so they arrive as a
					// double-click within the system's double-click interval.
					Thread.Sleep(100);
					mouse_event(MOUSEEVENTF_LEFTDOWN, x, y, 0, 0);
					mouse_event(MOUSEEVENTF_LEFTUP, x, y, 0, 0);
					break;
				default:
					// Reached only for integer values cast to ClickTypes outside its three
					// members.
					throw new NotSupportedException();
			}
		}
	}
	/// <summary>
	/// Process-wide named timers keyed by id, where "" is the default id. Each id holds at most one
	/// timer.
	/// </summary>
	public static class Stopwatch
	{
		static object _lock = new();
		static Dictionary<string, System.Diagnostics.Stopwatch> stopwatches = new();
		public static void Start(string id = "")
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();
			lock (_lock)
			{
				// Assigning through the indexer restarts a timer already running under the same
				// id, instead of throwing as Add would.
				stopwatches[id] = sw;
			}
		}
		public static double Elapsed(string id = "")
		{
			if (!stopwatches.ContainsKey(id))
			{
				// An id that was never started, or was already finished, reports 0 ms.
				return 0;
			}
			System.Diagnostics.Stopwatch sw = null;
			lock (_lock)
			{
				sw = stopwatches[id];
			}
			if (sw == null)
			{
				return -1;
			}
			return sw.Elapsed.TotalMilliseconds;
		}
		/// <summary>
		/// Returns the elapsed milliseconds and forgets the id, so a second Finish on the same id
		/// returns 0.
		/// </summary>
		public static double Finish(string id = "")
		{
			System.Diagnostics.Stopwatch sw = null;
			lock (_lock)
			{
				if (!stopwatches.ContainsKey(id))
				{
					return 0;
				}
				sw = stopwatches[id];
				stopwatches.Remove(id);
			}
			if (sw == null)
			{
				return -1;
			}
			return sw.Elapsed.TotalMilliseconds;
		}
		/// <summary>
		/// Replaces "%1" in text with whole seconds plus three-digit milliseconds. At 65.042 s the
		/// result is "65s042ms". An unknown id gives "".
		/// </summary>
		public static string GetElapsedTime(string text = "%1", string id = "")
		{
			System.Diagnostics.Stopwatch sw = null;
			lock (_lock)
			{
				if (!stopwatches.ContainsKey(id))
				{
					return "";
				}
				sw = stopwatches[id];
			}
			if (sw == null)
			{
				return "Error locking stopwatches";
			}
			var span = sw.Elapsed;
			return text.Replace("%1", Math.Floor(span.TotalSeconds).ToString("####0") + "s" + span.Milliseconds.ToString("000") + "ms");
		}
		/// <summary>
		/// Same formatting as GetElapsedTime, but removes the timer afterwards like Finish.
		/// </summary>
		public static string GetFinishTime(string text = "%1", string id = "")
		{
			System.Diagnostics.Stopwatch sw = null;
			lock (_lock)
			{
				if (!stopwatches.ContainsKey(id))
				{
					return "";
				}
				sw = stopwatches[id];
				stopwatches.Remove(id);
			}
			if (sw == null)
			{
				return "Error locking stopwatches";
			}
			var span = sw.Elapsed;
			return text.Replace("%1", Math.Floor(span.TotalSeconds).ToString("####0") + "s" + span.Milliseconds.ToString("000") + "ms");
		}
	}
	public static class StringExtensions
	{
		/// <summary>
		/// Grows a prefix one character at a time until the strings differ. "abcx" and "abdy" give
		/// "ab".
		/// </summary>
		public static string FindIdenticalBeginning(this string strA, string strB)
		{
			var retVal = "";
			var length = 0;
			var tempString1 = "";
			var tempString2 = "";
			for (var i = 1; i <= Math.Min(strA.Length, strB.Length); i++)
			{
				tempString1 = strA.Substring(0, i);
				tempString2 = strB.Substring(0, i);
				if (tempString1 != tempString2)
				{
					break;
				}
				length = i;
			}
			// A shared prefix of a single character is discarded, so "ax" and "ay" give "".
			if (length > 1)
			{
				retVal = strA.Substring(0, length);
			}
			return retVal;
		}
		/// <summary>
		/// Folds the pairwise search across all arguments. One argument is returned unchanged. An
		/// empty array throws because strings[0] is read first.
		/// </summary>
		public static string FindIdenticalBeginning(params string[] strings)
		{
			string ret = strings[0];
			for (int i = 1; i < strings.Length; i++)
			{
				ret = FindIdenticalBeginning(ret, strings[i]);
				// Once the prefix is empty it cannot grow again, so the remaining strings are
				// skipped.
				if (ret == "")
				{
					break;
				}
			}
			return ret;
		}
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}
		public static bool IsNotNullOrEmpty(this string str)
		{
			return !string.IsNullOrEmpty(str);
		}


		/// <summary>
		/// Treats null, DBNull and "" as empty. A whitespace-only string and every other object
		/// count as non-empty.
		/// </summary>
		public static bool IsNullOrEmpty(this object obj)
		{
			if (obj == null)
			{
				return true;
			}
			if (obj is DBNull)
			{
				return true;
			}
			if (obj is string s)
			{
				if (s == "")
				{
					return true;
				}
			}
			return false;
		}
		public static string ToEmptyIfNull(this string str)
		{
			if (str == null)
			{
				return "";
			}
			return str;
		}
		/// <summary>
		/// Replaces each "{key}" with the value's text in argument order. If a value is null, the
		/// replacements made so far are kept and " ERROR" is appended.
		/// </summary>
		public static string Format(this string formatString, params KeyValuePair<string, object>[] values)
		{
			try
			{
				foreach (var i in values)
				{
					formatString = formatString.Replace("{" + i.Key + "}", i.Value.ToString());
				}
				return formatString;
			}
			catch (Exception ex)
			{
				return formatString + " ERROR";
			}
		}
		public static string Format(this string formatString, params object[] values)
		{
			try
			{
				// Mismatched placeholders or too few values make string.Format throw, and the
				// unformatted string with " ERROR" is returned.
				return string.Format(formatString, values);
			}
			catch (Exception ex)
			{
				return formatString + " ERROR";
			}
		}
		public enum enumAlignment
		{
			Left,
			Right,
			Center,
		}

		/// <summary>
		/// Cuts or pads str to length. Left and Center keep the start, and Right keeps the end.
		/// doNotTrim leaves long strings intact, and null is handled as "".
		/// </summary>
		public static string Trim(this string str, int length, enumAlignment align = enumAlignment.Left, string paddingCharacter = " ", bool doNotTrim = false)
		{
			if (str == null)
			{
				str = "";
			}
			if (str.Length > length && !doNotTrim)
			{
				switch (align)
				{
					case enumAlignment.Left:
						// Remove from right
						str = str.Substring(0, length);
						break;
					case enumAlignment.Right:
						// Remove from left
						str = str.Substring(str.Length - length, length);
						break;
					case enumAlignment.Center:
						// Remove from right
						str = str.Substring(0, length);
						break;
				}

			}
			else if (str.Length < length && paddingCharacter != null && paddingCharacter.Length > 0)
			{
				var toggler = 0;
				while (str.Length < length)
				{
					switch (align)
					{
						case enumAlignment.Left:
							str = str + paddingCharacter;
							break;
						case enumAlignment.Right:
							str = paddingCharacter + str;
							break;
						// Center padding starts on the right and then alternates. "ab" padded to 5
						// with "*" becomes "ab*", then "*ab*", then "*ab**". A multi-character
						// padding string can overshoot length.
						case enumAlignment.Center:
							// Add in interleaving from both sides
							if (toggler++ % 2 == 0)
							{
								str = str + paddingCharacter;
							}
							else
							{
								str = paddingCharacter + str;
							}
							break;
					}
				}
			}
			return str;
		}

		/// <summary>
		/// Uses decimal units of 1000. 1500 gives "1.50 KB" and 2,500,000 gives "2.50 MB". Exactly
		/// 1000 is not greater than 1, so it stays "1000 bytes". The decimal separator follows the
		/// current culture.
		/// </summary>
		public static string ToSizeString(this int bytes)
		{
			var f = bytes / 1000.0f;
			if (f > 1)
			{
				var ff = f / 1000.0f;
				if (ff > 1)
				{
					return ff.ToString("#0.00") + " MB";
				}
				else
				{
					return f.ToString("#0.00") + " KB";
				}
			}
			else
			{
				return bytes.ToString() + " bytes";
			}
		}

		public static string ToNormalCase(string text)
		{
			char[] chars = text.Trim().ToLower().ToCharArray();

			for (int i = 0; i < chars.Length; i++)
			{
				// After lowercasing, uppercases the first character and any character that follows
				// punctuation, a separator or a symbol. "hello WORLD-x" becomes "Hello World-X".
				if (i == 0 || char.IsPunctuation(chars[i - 1]) ||
					char.IsSeparator(chars[i - 1]) ||
					char.IsSymbol(chars[i - 1]))
				{
					chars[i] = char.ToUpper(chars[i]);
				}
			}
			return new string(chars);
		}
		public static string RemoveSpecialCharacters(this string str)
		{
			byte[] bytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(str);
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Edit distance with the adjacent-transposition rule: insertions, deletions, substitutions
		/// and swaps of neighbouring characters each cost one.
		/// </summary>
		public static int CalculateDamerauLevenshteinDistanceTo(this string sourceString, string targetString)
		{
			// A null or empty side makes the distance the other string's length.
			if (string.IsNullOrEmpty(sourceString))
			{
				if (!string.IsNullOrEmpty(targetString))
					return targetString.Length;
				return 0;
			}

			if (string.IsNullOrEmpty(targetString))
			{
				if (!string.IsNullOrEmpty(sourceString))
					return sourceString.Length;
				return 0;
			}

			var lengthSource = sourceString.Length;
			var lengthTarget = targetString.Length;
			var matrix = new int[lengthSource + 1, lengthTarget + 1];
			int cost;
			int costDelete;
			int costInsert;
			int costSubstitute;

			// initialize the top and left of the table to 0, 1, 2, ...
			for (var i = 0; i <= matrix.GetUpperBound(0); matrix[i, 0] = i++) ;
			for (var j = 0; j <= matrix.GetUpperBound(1); matrix[0, j] = j++) ;

			for (var i = 1; i <= matrix.GetUpperBound(0); i++)
			{
				for (var j = 1; j <= matrix.GetUpperBound(1); j++)
				{
					if (sourceString[i - 1] == targetString[j - 1]) cost = 0;
					else cost = 1;
					costDelete = matrix[i - 1, j] + 1;
					costInsert = matrix[i, j - 1] + 1;
					costSubstitute = matrix[i - 1, j - 1] + cost;
					matrix[i, j] = Math.Min(costDelete, Math.Min(costInsert, costSubstitute));
					// Lets a swap of two neighbouring characters count as one edit. For "ab" to
					// "ba", cell [2,2] takes matrix[0,0] + 1 = 1 instead of 2.
					if (i > 1 && j > 1 && sourceString[i - 1] == targetString[j - 2] && sourceString[i - 2] == targetString[j - 1])
						matrix[i, j] = Math.Min(matrix[i, j], matrix[i - 2, j - 2] + cost);
				}
			}

			return matrix[matrix.GetUpperBound(0), matrix.GetUpperBound(1)];
		}
		/// <summary>
		/// Splits at the first space only, so "a b c" gives lastname "a" and firstname "b c". With
		/// no space the whole string is the lastname.
		/// </summary>
		public static void ParseLastnameFirstname(string combinedString, out string lastname, out string firstname)
		{
			var indx = combinedString.IndexOf(" ");
			if (indx >= 0)
			{
				lastname = combinedString.Substring(0, indx);
				firstname = combinedString.Substring(indx + 1);
			}
			else
			{
				lastname = combinedString;
				firstname = "";
			}
		}
		/// <summary>
		/// With no space the whole string goes to lastname, not firstname.
		/// </summary>
		public static void ParseFirstnameLastname(string combinedString, out string firstname, out string lastname)
		{
			var indx = combinedString.IndexOf(" ");
			if (indx >= 0)
			{
				firstname = combinedString.Substring(0, indx);
				lastname = combinedString.Substring(indx + 1);
			}
			else
			{
				lastname = combinedString;
				firstname = "";
			}
		}
		/// <summary>
		/// The text before the comma is written to the firstname out parameter and the text after
		/// it to lastname, both trimmed. "X, Y" gives firstname "X" and lastname "Y". With no comma
		/// the untrimmed input becomes lastname.
		/// </summary>
		public static void ParseLastnameFirstnameWithComma(string combinedString, out string firstname, out string lastname)
		{
			var indx = combinedString.IndexOf(",");
			if (indx >= 0)
			{
				firstname = combinedString.Substring(0, indx).Trim();
				lastname = combinedString.Substring(indx + 1).Trim();
			}
			else
			{
				lastname = combinedString;
				firstname = "";
			}
		}


		/// <summary>
		/// Replace everything except alphanumeric characters, underscores and dots
		/// </summary>
		public static string ToAsciiString(this string str, string replacement = "_")
		{
			// Each run of other characters becomes a single replacement, so "a b--c" becomes
			// "a_b_c".
			return System.Text.RegularExpressions.Regex.Replace(str, @"[^a-zA-Z0-9_.]+", replacement, System.Text.RegularExpressions.RegexOptions.Compiled);
		}
		/// <summary>
		/// Fisher–Yates shuffle working from the end of the array. Null or "" gives "".
		/// </summary>
		public static string Shuffle(this string str)
		{
			if (str.IsNullOrEmpty())
			{
				return "";
			}
			char[] array = str.ToCharArray();
			System.Random rng = Random.Rnd;
			int n = array.Length;
			while (n > 1)
			{
				n--;
				// k ranges over 0..n inclusive, so a character may stay in place, which each
				// permutation needs in order to be reachable.
				int k = rng.Next(n + 1);
				char value = array[k];
				array[k] = array[n];
				array[n] = value;
			}
			return new string(array);
		}
		/// <summary>
		/// Overwrites characters in place and keeps the length. "abcdef" at index 2 with "XY" gives
		/// "abXYef". Substring throws if the replacement runs past the end.
		/// </summary>
		public static string Replace(this string originalString, int startIndex, string replaceString)
		{
			string ret = "";
			if (startIndex > 0)
			{
				ret += originalString.Substring(0, startIndex);
			}
			ret += replaceString;
			ret += originalString.Substring(startIndex + replaceString.Length);
			return ret;
		}
		/// <summary>
		/// Unparsable input returns 0, which looks the same as "0". ParseNullableInt returns null
		/// in that case.
		/// </summary>
		public static int ParseInt(this string str)
		{
			int ret;
			if (int.TryParse(str, out ret))
			{
				return ret;
			}
			return 0;
		}
		public static int? ParseNullableInt(this string str)
		{
			int ret;
			if (int.TryParse(str, out ret))
			{
				return ret;
			}
			return null;
		}
		public static string ToLatin(this string name)
		{
			if (name == null)
			{
				return name;
			}
			// ß becomes "ss" before the round trip through the code page.
			name = name.Replace("ß", "ss");
			byte[] bytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(name);
			return Encoding.UTF8.GetString(bytes);
		}
	}

	/// <summary>
	/// Field order and the eight 16-bit fields must stay as they are, because the struct is passed
	/// by reference to SetLocalTime and read in that layout.
	/// </summary>
	public struct SystemTime
	{
		const string SEP = ",";
		private static char[] SEP_ARR = new char[] { ',' };
		public short sYear, sMonth, sDayOfWeek, sDay, sHour, sMinute, sSecond, sMilliSeconds;
		[DllImport("kernel32.dll")] extern static bool SetLocalTime(ref SystemTime time);
		public static SystemTime Get()
		{
			return FromDateTime(DateTime.Now);
		}
		/// <summary>
		/// Keeps today's date and changes only the time of day. The result is the old time minus
		/// the new one, so moving from 10:00:05 to 10:00:00 returns +5 s.
		/// </summary>
		public static TimeSpan Set(DateTime time)
		{
			var st = SystemTime.Get();
			TimeSpan ret = new TimeSpan(0, st.sHour - time.Hour, st.sMinute - time.Minute, st.sSecond - time.Second, st.sMilliSeconds - time.Millisecond);
			st.sHour = (short)time.Hour;
			st.sMinute = (short)time.Minute;
			st.sSecond = (short)time.Second;
			st.sMilliSeconds = (short)time.Millisecond;
			// SetLocalTime reports failure as false, which is turned into an exception here.
			if (!SystemTime.Set(st))
			{
				throw new System.Security.SecurityException("You may not have sufficient rights to set the computer's clock.");
			}
			return ret;
		}
		/// <summary>
		/// Same steps as the DateTime overload, with milliseconds taken as Fractions divided by 10.
		/// </summary>
		public static TimeSpan Set(evdaro.Competition.Time time)
		{
			var st = SystemTime.Get();
			TimeSpan ret = new TimeSpan(0, st.sHour - time.Hours, st.sMinute - time.Minutes, st.sSecond - time.Seconds, st.sMilliSeconds - time.Fractions / 10);
			st.sHour = (short)time.Hours;
			st.sMinute = (short)time.Minutes;
			st.sSecond = (short)time.Seconds;
			st.sMilliSeconds = (short)(time.Fractions / 10);
			if (!SystemTime.Set(st))
			{
				throw new System.Security.SecurityException("You may not have sufficient rights to set the computer's clock.");
			}
			return ret;
		}
		public static TimeSpan Set(int hours, int minutes, int seconds, int milliseconds)
		{
			var st = SystemTime.Get();
			TimeSpan ret = new TimeSpan(0, st.sHour - hours, st.sMinute - minutes, st.sSecond - seconds, st.sMilliSeconds - milliseconds);
			st.sHour = (short)hours;
			st.sMinute = (short)minutes;
			st.sSecond = (short)seconds;
			st.sMilliSeconds = (short)milliseconds;
			if (!SystemTime.Set(st))
			{
				throw new System.Security.SecurityException("You may not have sufficient rights to set the computer's clock.");
			}
			return ret;
		}
		private static bool Set(SystemTime sysTime)
		{
			return SystemTime.SetLocalTime(ref sysTime);
		}
		private static SystemTime FromDateTime(DateTime time)
		{
			// Casting DayOfWeek gives Sunday = 0, matching the day-of-week numbering the native
			// struct expects.
			return new SystemTime
			{
				sDay = (short)time.Day,
				sDayOfWeek = (short)time.DayOfWeek,
				sHour = (short)time.Hour,
				sMonth = (short)time.Month,
				sYear = (short)time.Year,
				sMilliSeconds = (short)time.Millisecond,
				sSecond = (short)time.Second,
				sMinute = (short)time.Minute
			};
		}
	}

	public static class TaskExtensions
	{
		/// <summary>
		/// The element is disabled through its Dispatcher and re-enabled in finally, whether the
		/// task succeeds or fails. The caller created the task, so its work may already be running
		/// before the element is disabled. With a handler, the exception goes to the handler
		/// instead of being rethrown.
		/// </summary>
		public static async Task RunAsync(this Task task, FrameworkElement elementToDisable, Action<Exception> actionOnException = null, Action actionOnSuccess = null)
		{
			try
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = false);
				await task;
				if (actionOnSuccess != null)
				{
					actionOnSuccess(); // Done in main thread so security is granted
				}
			}
			catch (Exception ex)
			{
				if (actionOnException != null)
				{
					actionOnException(ex);
				}
				else
				{
					throw;
				}
			}
			finally
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = true);
			}
		}
		
		/// <summary>
		/// Returns the task's result. If a handler takes an exception, null is returned instead.
		/// </summary>
		public static async Task<T> RunAsync<T>(this Task<T> task, FrameworkElement elementToDisable, Action<Exception> actionOnException = null, Action<T> actionOnSuccess = null) where T : class
		{
			T ret = null;
			try
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = false);
				ret = await task;
				if (actionOnSuccess != null)
				{
					actionOnSuccess(ret); // Done in main thread so security is granted
				}
			}
			catch (Exception ex)
			{
				if (actionOnException != null)
				{
					actionOnException(ex);
				}
				else
				{
					throw;
				}
			}
			finally
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = true);
			}
			return ret;
		}

		/// <summary>
		/// Unlike the Task overloads, the work starts only after the element has been disabled,
		/// because action is invoked inside the try.
		/// </summary>
		public static async Task RunAsync(this Func<Task> action, FrameworkElement elementToDisable, Action<Exception> actionOnException = null)
		{
			try
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = false);
				await action();
			}
			catch (Exception ex)
			{
				if (actionOnException != null)
				{
					actionOnException(ex);
				}
				else
				{
					throw;
				}
			}
			finally
			{
				elementToDisable.Dispatcher.Invoke(() => elementToDisable.IsEnabled = true);
			}
		}
	}

}
