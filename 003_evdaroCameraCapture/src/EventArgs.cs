/*
 * Carries data from CameraCapture to subscribers: time marks with channel and Flanke, captured
 * frames, connection states and sync times. A frame always holds a copy of its encoded bytes. Its
 * Bitmap, shared preview, framerate, sequence number and motion level are filled in by
 * CameraCapture according to its settings. Connection arguments report the state and, on failure,
 * the exception and whether it came from decoding frame bytes.
 */
using System;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Gibt die eingetroffenen Zeitmarken zurück
    /// </summary>
    public class TimeReceivedEventArgs : EventArgs
    {
        public String Channel { get; set; }

        public Boolean Flanke { get; set; }

        public evdaro.Competition.Time Timestamp { get; set; }
    }

    public class FrameCapturedEventArgs : EventArgs
    {
        private System.Drawing.Bitmap bitmap;
        private object bitmapsource; // object: the class loads without WPF (Mono)
        private int framerate;
        private float motionLevel;
        private byte[] bytes;
        private int sequenceNr;
        private evdaro.Competition.Time timeReceived;
        private evdaro.Competition.Time timestamp;
        private System.DateTime opticUnixTimestamp;


        /// <summary>
        /// Null unless GenerateBitmap or motion detection was enabled and decoding succeeded.
        /// </summary>
        public System.Drawing.Bitmap Bitmap
        {
            get
            {
                return this.bitmap;
            }
            set
            {
                this.bitmap = value;
            }
        }

        /// <summary>
        /// Cast from object on read. CameraCapture stores a frozen BitmapImage here that may come
        /// from an earlier frame, because previews are throttled.
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                return (BitmapSource)this.bitmapsource;
            }
            set
            {
                this.bitmapsource = value;
            }
        }

        /// <summary>
        /// Copied from CameraCapture.Framerate when the frame is dispatched.
        /// </summary>
        public int Framerate
        {
            get
            {
                return this.framerate;
            }
            set
            {
                this.framerate = value;
            }
        }

        /// <summary>
        /// Stays 0 when motion detection is off, when there is no Bitmap, or when the frame had no
        /// subscribers.
        /// </summary>
        public float MotionLevel
        {
            get
            {
                return this.motionLevel;
            }
            set
            {
                this.motionLevel = value;
            }
        }

        /// <summary>
        /// A full copy of the received stream's buffer, set even when decoding failed.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return this.bytes;
            }
            set
            {
                this.bytes = value;
            }
        }

        /// <summary>
        /// 0 means not yet numbered. OnFrameCaptured then replaces it with the next counter value.
        /// </summary>
        public int SequenceNr
        {
            get
            {
                return this.sequenceNr;
            }
            set
            {
                this.sequenceNr = value;
            }
        }

        public evdaro.Competition.Time TimeReceived
        {
            get
            {
                return this.timeReceived;
            }
            set
            {
                this.timeReceived = value;
            }
        }

        public evdaro.Competition.Time Timestamp
        {
            get
            {
                return this.timestamp;
            }
            set
            {
                this.timestamp = value;
            }
        }

        public DateTime OptiC3UnixTimestamp
        {
            get
            {
                return this.opticUnixTimestamp;
            }
            set
            {
                this.opticUnixTimestamp = value;
            }
        }
    }

    public class ConnectionStateChangedEventArgs : System.EventArgs
    {
        public ConnectionStates ConnectionState { get; set; }

        /// <summary>
        /// CameraCapture compares this by reference when it drops repeated states.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// True when the exception was thrown while decoding frame bytes, for either the preview or
        /// the Bitmap.
        /// </summary>
        public bool ExceptionOnParsingBytes { get; set; }

        public enum ConnectionStates
        {
            Connected,
            Connecting,
            /// <summary>
            /// Reported when decoding a frame fails. Connected is reported when a preview is built.
            /// </summary>
            Disconnected,
            Unknown
        }
    }

    public class CameraSyncChangedEventArgs : EventArgs
    {
        public evdaro.Competition.Time Time { get; set; }
    }
}
