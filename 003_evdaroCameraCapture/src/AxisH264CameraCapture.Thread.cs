using System;
using System.Threading;
using AxisMediaParserLib;
using AxisMediaViewerLib;

namespace evdaro.CameraCapture
{
    public partial class AxisH264CameraCapture
    {
        /// <summary>
        /// The capture thread: connects the parser to the camera, hands each sample to the viewer
        /// for decoding, and reconnects five seconds after a failure or after ten seconds without
        /// a decoded frame (axis_OnError stops the parser on network problems). Only a thread
        /// abort leaves the loop.
        /// </summary>
        private void OnCaptureThread()
        {
            while (true)
            {
                try
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

                    axisParser = new AxisMediaParser();
                    axisViewer = new AxisMediaViewer();
                    var parserEvents = (_IAxisMediaParserEvents_Event)axisParser;
                    parserEvents.OnVideoSample += axis_OnVideoSample;
                    parserEvents.OnError += axis_OnError;
                    ((_IAxisMediaViewerEvents_Event)axisViewer).OnDecodedImage += axisViewer_OnDecodedImage;

                    var url = new UriBuilder(Settings.Url);
                    if (!String.IsNullOrEmpty(Settings.Username))
                    {
                        url.UserName = Settings.Username;
                        url.Password = Settings.Password;
                    }
                    if (!axisParser.Connect(url.Uri.ToString()))
                        throw new Exception("Unable to connect to " + Settings.Url);
                    axisParser.Start();

                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });

                    int framesSeen = FramesReceived;
                    DateTime lastFrame = DateTime.Now;
                    while (true)
                    {
                        Thread.Sleep(1000);
                        width = axisViewer.get_DecodedWidth();
                        height = axisViewer.get_DecodedHeight();
                        if (FramesReceived != framesSeen)
                        {
                            framesSeen = FramesReceived;
                            lastFrame = DateTime.Now;
                        }
                        else if (DateTime.Now - lastFrame > TimeSpan.FromSeconds(10))
                        {
                            throw new Exception("No more frames from " + Settings.Host);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Rethrown after the finally block: the thread ends.
                }
                catch (Exception ex)
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                }
                finally
                {
                    try
                    {
                        axisParser?.Stop();
                        axisParser?.Disconnect();
                    }
                    catch (Exception)
                    {
                        // The parser may already be stopped.
                    }
                }
                Thread.Sleep(5000);
            }
        }
    }
}
