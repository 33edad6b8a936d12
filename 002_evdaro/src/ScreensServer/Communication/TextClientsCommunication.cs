/*
 * Server-side text protocol. Each received line holds commands separated by '\x04', and each
 * command holds fields separated by "Î". The first field, uppercased, selects a handler that
 * checks the field count and calls the render manager. Malformed input is logged as a warning, and
 * unknown commands are ignored. Processing is handed to renderManager.Invoke before the base line
 * handler runs.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using ScreensServer.Communication;
using ScreensServer.Presentation;
using evdaro.Communication;
using evdaro.Logging;

namespace ScreensServer.Communication 
{
	public class TextClientsCommunication: evdaro.Communication.Communication
	{
		IRenderManager renderManager;

		public TextClientsCommunication(IRenderManager renderManager, Dispatcher dispatcher, CommunicationSettings settings) : base(null, settings)
		{
			// Text clients send raw lines, so serialization is forced to None on the given
			// settings object.
			if (settings.SerializationMode != StreamSerializationModes.None)
				settings.SerializationMode = StreamSerializationModes.None;
			this.renderManager = renderManager;
		}
		
		protected override void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
		{
			base.OnClientConnectionStateChanged(sender, e);
			if (e.ConnectionState == enumConnectionState.Connected)
				renderManager.Log.Log(LogTypes.Information, $"New client connected: {e.Client.RemoteEndpoint}");
			else
				renderManager.Log.Log(LogTypes.Information, $"Client disconnected: {e.Client.RemoteEndpoint}");
		}

		protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
		{
			renderManager.Invoke(() => ProcessText(e.Line));
			base.OnLineReceived(sender, e);
		}

		void ProcessText(string text)
		{
			// A trailing '\x04' leaves an empty segment, which matches no command and is skipped.
			string[] deviceTexts = text.Split('\x04');

			foreach (var deviceText in deviceTexts)
			{
				string[] data = deviceText.Split(new string[] { "Î" }, StringSplitOptions.None);

				// Matching is case-insensitive, so "load" and "LOAD" behave the same.
				string command = data[0].ToUpper();
				
				switch (command)
				{
					case "-ALL":
						UnloadAll(data);
						break;
					case "LOAD":
						LoadLayout(data, isDesign: false);
						break;
					case "DESIGN":
						LoadLayout(data, isDesign: true);
						break;
					case "UNLOAD":
						Unload(data);
						break;
					case "SET":
						SetProperty(data);
						break;
					case "CALL":
						CallMethod(data);
						break;
					case "SAY":
						Say(data);
						break;
					default:
						break;
				}
			}
		}

		void UnloadAll(string[] texts)
		{
			renderManager.UnloadAllLayouts();
		}

		/// <summary>
		/// A present but empty name unloads every layout. An unknown name is only logged.
		/// </summary>
		void Unload(string[] texts)
		{
			if (texts.Length >= 2)
			{
				var layoutName = texts[1];
				if (!string.IsNullOrEmpty(layoutName))
				{
					if (!renderManager.UnloadLayout(layoutName))
						renderManager.Log.Log(LogTypes.Warning, "Tried to unload unknown layout: " + layoutName + "&Â1");
				}
				else
					renderManager.UnloadAllLayouts();
			}
			else
				renderManager.Log.Log(LogTypes.Warning, "Invalid Unload data received: " + texts[0]);
		}

		void SetProperty(string[] texts)
		{
			if (texts.Length >= 5)
			{
				var layout = texts[1];
				var elementName = texts[2];
				var propertyName = texts[3];
				// Fields after the fourth are joined again with the separator, so a value may
				// itself contain it: fields "a" and "b" become one value "a", separator, "b".
				var values = new string[texts.Length - 4];
				Array.Copy(texts, 4, values, 0, values.Length);
				renderManager.OnSetProperty(layout, elementName, propertyName, string.Join("Î", values));
			}
			else
				renderManager.Log.Log(LogTypes.Warning, "Invalid SetProperty data received: " + texts[0]);
		}
		
		void CallMethod(string[] texts)
		{
			if (texts.Length >= 5)
			{
				var layout = texts[1];
				var elementName = texts[2];
				var methodName = texts[3];
				var valuesJson = texts[4];
				// The fifth field must be a JSON string array. JSON "null" becomes an empty array,
				// and fields beyond the fifth are ignored.
				renderManager.OnCallMethod(layout, elementName, methodName, Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(valuesJson) ?? new string[0]);
			}
			else
				renderManager.Log.Log(LogTypes.Warning, "Invalid CallMethod data received: " + texts[0]);
		}

		void Say(string[] texts)
		{
			if (texts.Length >= 2)
			{
				var layoutName = texts[1];
				// SAY shows an already loaded layout, passing true as the second ShowLayout
				// argument.
				renderManager.ShowLayout(layoutName, true);
			}
			else
				renderManager.Log.Log(LogTypes.Warning, "Invalid Say data received: " + texts[0]);
		}

		void LoadLayout(string[] texts, bool isDesign) 
		{ 
			if (texts.Length >= 3)
			{
				var filename = texts[1];
				var layoutName = texts[2];
				// Any running sequence is stopped before loading. DESIGN differs from LOAD only in
				// showing the layout right away.
				renderManager.StopSequence();
				renderManager.LoadLayout(filename, layoutName);
				if (isDesign)
					renderManager.ShowLayout(layoutName, true);
			}
			else
				renderManager.Log.Log(LogTypes.Warning, "Invalid Load/Design data received: " + texts[0]);
		}
	}
}
