/*
 * Holds the MJPEG camera connection settings and derives the stream URL from the camera type: Axis
 * and Hikvision get fixed paths on Host, while Other passes RequestUri and Host to TryFormat.
 */
using evdaro.Extensions;
using evdaro.Assorted;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Web;

namespace evdaro.CameraCapture.Mjpeg
{
    [Serializable]
    public class MjpegCameraSettings : ICameraCaptureSettings
    {
        /// <summary>
        /// Selects which branch of AbsoluteUri builds the stream address.
        /// </summary>
        public MjpegCameraTypes Type { get; set; }
        public string? Host { get; set; }
        public string? RequestUri { get; set; }
        public string? Password { get; set; }
        public string? Username { get; set; }
        public string? AxisStreamProfileName { get; set; }
        public int? AxisCameraNumber { get; set; }

        public string AbsoluteUri
        {
            get
            {
                switch (Type)
                {
                    case MjpegCameraTypes.Axis:
                        // For example, profile "low res" and camera 2 append
                        // ?streamprofile=low+res&camera=2; with neither set, no query is added.
                        var url = "http://" + Host + "/axis-cgi/mjpg/video.cgi";
                        var urlParameters = new List<string>();
                        if (AxisStreamProfileName.IsNotNullOrEmpty())
                        {
                            urlParameters.Add("streamprofile=" + HttpUtility.UrlEncode(AxisStreamProfileName));
                        }
                        // A null camera number compares false here, so it is left out, just like
                        // zero or a negative number.
                        if (AxisCameraNumber > 0)
                        {
                            urlParameters.Add($"camera={AxisCameraNumber}");
                        }
                        if (urlParameters.Any()) url = url + "?" + string.Join("&", urlParameters);
                        return url;
                    case MjpegCameraTypes.Hikvision:
                        return "http://" + Host + "/ISAPI/Streaming/channels/102/httpPreview";
                    case MjpegCameraTypes.Other:
                        return this.RequestUri.TryFormat(this.Host);
                }
                // Reached for any type value that has no case above.
                throw new NotImplementedException();
            }
        }
    }
}
