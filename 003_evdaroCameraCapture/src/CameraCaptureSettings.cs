/*
 * Holds the per-frame switches that CameraCapture reads: Bitmap decoding, WPF preview generation
 * and its minimum interval, and motion detection. It is marked Serializable.
 */
using System;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class CameraCaptureSettings
    {
        public bool GenerateBitmap { get; set; }

        public bool GenerateBitmapSource { get; set; }

        public bool EnableMotionDetection { get; set; }

        public double MotionDetectionTriggerLevel { get; set; }

        public double PreviewImageIntervalMilliseconds { get; set; }

        public bool FlipY { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Defaults build a preview at most every 100 ms and skip Bitmap decoding and motion
        /// detection.
        /// </summary>
        public CameraCaptureSettings()
        {
            this.GenerateBitmap = false;
            this.GenerateBitmapSource = true;
            this.EnableMotionDetection = false;

            this.MotionDetectionTriggerLevel = 0.5;
            this.FlipY = false;
            this.PreviewImageIntervalMilliseconds = 100;
        }
    }
}
