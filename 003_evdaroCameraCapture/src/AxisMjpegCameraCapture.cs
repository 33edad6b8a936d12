/*
 * Streams motion JPEG from a camera over HTTP and controls the camera through CGI requests. Start
 * launches a background thread that connects to Settings.Url and reads the multipart boundary from
 * the Content-Type. The thread then cuts each frame out of a shared 4 MiB buffer, from a JPEG
 * start marker to the next boundary, and hands it to OnBytesForFrameReceived with the clock time.
 * Any failure reports Disconnected and retries after ten seconds until Stop aborts the thread. The
 * other requests are built through CreateWebRequest, so they share its credentials, timeout and
 * proxy rules, and PropertyChanged is raised through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
	public class AxisMjpegCameraCapture : CameraCapture, INotifyPropertyChanged
	{
		private AxisMjpegCameraCaptureSettings settings;
		private Thread captureThread;
		public enum SerialNumberStates { Unknown, StartedQuery, QueryFailed, QuerySuceeded }
		public SerialNumberStates SerialNumberState = SerialNumberStates.Unknown;
		private String serialNumber;
		public AxisMjpegCameraCaptureSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}
		public AxisMjpegCameraCapture(ISynchronizeInvoke dispatcher, AxisMjpegCameraCaptureSettings settings)
			: base(dispatcher, settings)
		{
			Settings = settings;
		}
		public override string ToString()
		{
			return "AXIS MJPEG " + Settings.ToString();
		}
		/// <summary>
		/// Calls Stop first when a capture is running, so the old thread is aborted before a new
		/// one is created. Reports Connecting before the thread starts.
		/// </summary>
		public override void Start()
		{
			if (IsRunning)
				Stop();
			OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
			{
				ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting
			});
			captureThread = new Thread(CaptureFromNetStreamLoop);
			captureThread.CurrentUICulture = captureThread.CurrentCulture;
			captureThread.IsBackground = true;
			captureThread.Priority = ThreadPriority.Highest;
			captureThread.Name = "Image capture";
			captureThread.Start();
		}

		/// <summary>
		/// Aborts the thread, which the capture loop catches in order to return, and waits at most
		/// three seconds for it. It then clears captureThread, which is what makes IsRunning false.
		/// </summary>
		public override void Stop()
		{
			if (!IsRunning)
				return;
			captureThread.Abort();
			captureThread.Join(TimeSpan.FromSeconds(3));
			captureThread = null;
			OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
			{ ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
		}

		/// <summary>
		/// True from Start until Stop clears the field, including while the loop waits to
		/// reconnect.
		/// </summary>
		public override bool IsRunning
		{
			get { return (captureThread != null); }
		}

		private void CaptureFromNetStreamLoop()
		{
			// Frames are assembled in this 4 MiB (4194304-byte) buffer, read 1024 bytes at a time.
			// The buffer lives across reconnects, but its positions are reset for each connection.
			byte[] ImageBuffer = new byte[4194304];
			int initialImageBufferSize = 1024;
			byte[] JpegHeader = new byte[] { 0xff, 0xd8, 0xff };

			while (true)
			{
				try
				{
					OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
					{
						ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting
					});

					int read = 0;
					int used = 0;
					int imageStart = 0;
					int imageEnd = 0;
					// restart is the parser state: 1 while looking for the JPEG start marker, and
					// 2 while looking for the boundary that ends the frame. im keeps the frame's
					// start offset for the copy out.
					int restart = 1;
					int im = 0;

					// A new request is made on each pass of the outer loop, so a reconnect picks
					// up the current Settings.
					WebRequest streamRequest = CreateWebRequest(Settings.Url);
					using WebResponse streamResponse = streamRequest.GetResponse();

					string boundary = streamResponse.ContentType;

					// Only a multipart/x-mixed-replace response is accepted; anything else throws
					// and goes to the retry path.
					if (boundary.Split('/')[0] != "multipart" || !boundary.Contains("x-mixed-replace"))
						throw new Exception("not a multipart");

					// Takes the text after the first '=' that follows "boundary". For example,
					// multipart/x-mixed-replace; boundary="abc" gives abc once spaces and quotes
					// are trimmed.
					int idx = boundary.IndexOf("boundary", 0);
					if (idx != -1)
						idx = boundary.IndexOf("=", idx + 8);

					if (idx == -1)
						throw new Exception("no boundary specifier");

					boundary = boundary.Substring(idx + 1);
					boundary = boundary.Trim(new char[] { ' ', '"' });

					ASCIIEncoding appAscii = new ASCIIEncoding();
					byte[] boundaryBytes = appAscii.GetBytes(boundary);

					bool boundaryFound = false;

					using Stream stream = streamResponse.GetResponseStream();

					// A timeout of zero or less keeps the stream's default timeouts.
					if (Settings.TimeoutMilliseconds > 0)
					{
						stream.ReadTimeout = Settings.TimeoutMilliseconds;
						stream.WriteTimeout = Settings.TimeoutMilliseconds;
					}

					OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
					{
						ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected
					});

					while (true)
					{
						// Keeps room for a full 1024-byte read. Once read passes 4194304 - 1024 =
						// 4193280, all positions reset to zero and any partial frame is dropped.
						if (read > ImageBuffer.Length - initialImageBufferSize)
						{
							read = 0;
							used = 0;
							imageStart = 0;
						}
						int got = stream.Read(ImageBuffer, read, initialImageBufferSize);

						// Zero bytes means the server closed the stream. Throwing sends control to
						// the catch blocks, which report Disconnected and reconnect.
						if (got == 0)
							throw new Exception("No more bytes from stream");

						read += got;
						used += got;

						if (!boundaryFound)
						{
							// The boundary is located once per connection; until it appears,
							// reading simply continues.
							imageStart = ByteArrayHelper.Find(ImageBuffer, boundaryBytes, 0, used);
							if (imageStart == -1)
								continue; // Need to read some more

							// Prepends every byte between the previous CR or LF and the match. A
							// line such as --abc therefore makes later searches look for --abc
							// instead of abc.
							for (int x = imageStart - 1; x >= 0; --x)
							{
								char y = (char)ImageBuffer[x];
								if (y == 10 || y == 13)
									break;
								boundary = y + boundary;
							}
							boundaryBytes = appAscii.GetBytes(boundary);

							boundaryFound = true;
						}

						if (restart == 1)
						{
							// When no marker is found, only the last two bytes stay in the search
							// window, since the three-byte marker may be split across reads.
							im = ByteArrayHelper.Find(ImageBuffer, JpegHeader, imageStart, used);
							if (im != -1)
							{
								imageStart = im;
								used = read - imageStart;
								restart = 2;
							}
							else
							{
								// We may have some of the header, but not all. Preserve the tail.
								used = JpegHeader.Length - 1;
								imageStart = read - used;
							}
						}
						if (restart == 2)
						{
							// Waits until the window holds at least as many bytes as the boundary.
							if (used < boundaryBytes.Length)
								continue; // Need to read some more

							imageEnd = ByteArrayHelper.Find(ImageBuffer, boundaryBytes, imageStart, used);
							if (imageEnd != -1)
							{
								UpdateFramerate();

								Time shotTime = Clock.CurrentTime;

								// The frame runs from im up to the boundary, so it can end with
								// the bytes before the boundary line, such as a line break. The
								// MemoryStream wraps the shared buffer and is disposed as soon as
								// the handler returns, so handlers must copy whatever they keep.
								using (MemoryStream ms = new MemoryStream(ImageBuffer, im, imageEnd - im))
								{
									OnBytesForFrameReceived(ms, shotTime);
								}

								imageStart = imageEnd + boundaryBytes.Length;
								used = read - imageStart;

								// Moves the unread bytes after the boundary to the start of the
								// buffer, so the next frame search begins at offset zero.
								Array.Copy(ImageBuffer, imageStart, ImageBuffer, 0, used);

								read = used;
								imageStart = 0;
								restart = 1;
							}
							else
							{
								// We may have some of the boundary, but not all. Preserve the tail.
								used = boundaryBytes.Length - 1;
								imageStart = read - used;
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch (WebException ex)
				{
					// A 401 reply is reported with a localized hint to set up access credentials,
					// in place of the raw web error.
					if (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
						OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
						{
							ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
							Exception = new Exception(Localization.Localization.GetText("SetUpAccessCredentials"))
						});
					else
						OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
						{
							ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
							Exception = ex
						});
				}
				catch (Exception ex)
				{
					OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
					{
						ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
						Exception = ex
					});
				}
				// Every failure path except the abort waits ten seconds before the next connection
				// attempt.
				Thread.Sleep(10 * 1000);
			}
		}

		public string SerialNumber {
			get { return serialNumber; }
			set { serialNumber = value; }
		}

		public event EventHandler SerialNumberQueried;

		/// <summary>
		/// Raises SerialNumberQueried synchronously, on the dispatcher's thread when the caller is
		/// on another thread.
		/// </summary>
		public void OnSerialNumberQueried()
		{
			// Copy to a temporary variable to be thread-safe.
			EventHandler PropertyChanged = SerialNumberQueried;
			if (PropertyChanged == null)
				return;
			if (dispatcher != null && dispatcher.InvokeRequired)
				dispatcher.Invoke(PropertyChanged, new object[] { this, EventArgs.Empty });
			else
				PropertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Applies the settings to every camera request: the user agent when set, and the timeout
		/// when positive. Credentials are added only when both username and password are non-empty,
		/// and no proxy is used unless UseProxyFromBrowser is true.
		/// </summary>
		internal HttpWebRequest CreateWebRequest(String uri)
		{
			HttpWebRequest streamRequest = (HttpWebRequest)WebRequest.Create(uri);
			if (Settings.UserAgent != null)
				streamRequest.UserAgent = Settings.UserAgent;
			if (Settings.TimeoutMilliseconds > 0)
				streamRequest.Timeout = Settings.TimeoutMilliseconds;
			if (!String.IsNullOrEmpty(Settings.Username) && !String.IsNullOrEmpty(Settings.Password))
				streamRequest.Credentials = new NetworkCredential(Settings.Username, Settings.Password);
			if (!Settings.UseProxyFromBrowser)
				streamRequest.Proxy = null;
			return streamRequest;
		}

		private String GetCgiUrl(String localUri)
		{
			return "http://" + Settings.Host + "/axis-cgi/" + localUri;
		}

		private string GetCgiMotionControlUrl(string localUri)
		{
			return "http://" + Settings.Host + "/local/ting/" + localUri;
		}

		public void Restart()
		{
			String restartUrl = GetCgiUrl("param.cgi?action=update&restart.Restart=yes");
			HttpWebRequest request = CreateWebRequest(restartUrl);
			// Each response is closed, or the connections to the camera run out after two calls.
			using (var response = request.GetResponse() as HttpWebResponse)
				if (response.StatusCode != HttpStatusCode.OK)
					throw new WebException(response.StatusDescription);
		}

		internal void UpdateCameraTime(DateTime dt)
		{
			// Sends the fields of dt exactly as given, with no time-zone conversion and no zero
			// padding. A non-OK status throws.
			var date = "date.cgi?action=settime&hour=" + dt.Hour + "&minute=" + dt.Minute + "&second=" + dt.Second + "&year=" + dt.Year + "&month=" + dt.Month + "&day=" + dt.Day;
			var setTimeUrl = GetCgiUrl(date);
			var request = CreateWebRequest(setTimeUrl);
			using (var response = request.GetResponse() as HttpWebResponse)
				if (response.StatusCode != HttpStatusCode.OK)
					throw new WebException(response.StatusDescription);
		}

		/// <summary>
		/// Reads the WhiteBalance group and maps the camera's strings onto the known lists; the two
		/// exposure keys are also taken from this same reply. A value that matches no entry leaves
		/// the property null, and a missing key throws KeyNotFoundException from the indexer.
		/// </summary>
		internal void QueryCapabilities()
		{
			var dictionary = GetCameraSettings("WhiteBalance");

			CurrentWhiteBalance = WhiteBalance.Values.FirstOrDefault(x => x.Value == dictionary[WhiteBalance.Key]);
			CurrentMaxExposureTime = ExposureTime.Values.FirstOrDefault(x => x.Value == dictionary[ExposureTime.MaxExposureTime]);
			CurrentMinExposureTime = ExposureTime.Values.FirstOrDefault(x => x.Value == dictionary[ExposureTime.MinExposureTime]);
		}

		/// <summary>
		/// Fetches one setting group from the camera's wrapper and parses the body as one key=value
		/// pair per line.
		/// </summary>
		private Dictionary<string, string> GetCameraSettings(string groupname)
		{
			var url = GetCgiMotionControlUrl("CgiWrapper?request=get&group=" + groupname);
			var request = CreateWebRequest(url);
			string responsestring;
			using (var response = request.GetResponse() as HttpWebResponse)
			{
				if (response.StatusCode != HttpStatusCode.OK)
					throw new WebException(response.StatusDescription);
				StreamReader sr = new StreamReader(response.GetResponseStream());
				responsestring = sr.ReadToEnd();
			}

			Dictionary<string, string> params_dict = new Dictionary<string, string>();
			string[] rows = responsestring.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < rows.Length; i++)
			{
				// Only the text between the first and second '=' becomes the value. A line with no
				// '=' throws at parts[1], and a repeated key throws from Dictionary.Add.
				string[] parts = rows[i].Split(new string[] { "=" }, StringSplitOptions.None);
				params_dict.Add(parts[0], parts[1]);
			}
			return params_dict;
		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// When the dispatcher needs invoking, the event is posted asynchronously and the method
		/// returns; the loop body always returns, so it runs at most once. Otherwise the handlers
		/// run on the calling thread.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged == null)
				return;
			if (dispatcher != null)
			{
				while (dispatcher.InvokeRequired)
				{
					dispatcher.BeginInvoke((PropertyChangedEventHandler)PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
					return;
				}
			}
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		WhiteBalance currentWhitebalance;
		public WhiteBalance CurrentWhiteBalance
		{
			get { return currentWhitebalance; }
			set { currentWhitebalance = value; OnPropertyChanged("CurrentWhiteBalance"); }
		}
		ExposureTime currentMinExposureTime;
		public ExposureTime CurrentMinExposureTime
		{
			get { return currentMinExposureTime; }
			set { currentMinExposureTime = value; OnPropertyChanged("CurrentMinExposureTime"); }
		}

		ExposureTime currentMaxExposureTime;
		public ExposureTime CurrentMaxExposureTime
		{
			get { return currentMaxExposureTime; }
			set { currentMaxExposureTime = value; OnPropertyChanged("CurrentMaxExposureTime"); }
		}
		/// <summary>
		/// Reads white balance and exposure limits from the camera (the settings window's Read).
		/// </summary>
		public void Read()
		{
			QueryCapabilities();
		}

		/// <summary>
		/// Writes the chosen white balance and exposure limits to the camera (the settings window's
		/// Set).
		/// </summary>
		public void Set()
		{
			// Needs all three current values to be non-null, for example after Read found matches,
			// since each Value is read. The three writes go out one after another and stop at the
			// first failing request.
			ApplyWhiteBalance();
			UpdateCameraSettings(ExposureTime.MaxExposureTime, CurrentMaxExposureTime.Value);
			UpdateCameraSettings(ExposureTime.MinExposureTime, CurrentMinExposureTime.Value);
		}

		internal void ApplyWhiteBalance()
		{
			UpdateCameraSettings(WhiteBalance.Key, CurrentWhiteBalance.Value);
		}

		/// <summary>
		/// Sends key=value to the wrapper's set request, without URL-encoding either part. A non-OK
		/// status throws a WebException.
		/// </summary>
		private void UpdateCameraSettings(string key, string value)
		{
			String updateUrl = GetCgiMotionControlUrl("CgiWrapper?request=set&" + key + "=" + value);
			HttpWebRequest updateRequest = CreateWebRequest(updateUrl);
			using (var response = updateRequest.GetResponse() as HttpWebResponse)
			{
				if (response.StatusCode != HttpStatusCode.OK)
					throw new WebException(response.StatusDescription);
				StreamReader sr = new StreamReader(response.GetResponseStream());
				var result = sr.ReadToEnd();
			}
		}
	}
}
