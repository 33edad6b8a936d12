/*
 * Holds the connection settings for an H.264 camera and derives its RTSP address from the camera
 * type. AbsoluteUri builds the address from a fixed path for Axis, Hikvision and Reolink, and from
 * the RequestUri template for Other. Decoders lists the H.264 decoders that are available, as text
 * to display.
 */
using evdaro.Extensions;
using evdaro.Assorted;
using VisioForge.Core.MediaBlocks;

namespace evdaro.CameraCapture.H264;

[Serializable]
public class H264CameraSettings : ICameraCaptureSettings
{
    private TimeSpan? _latency = null;

    public H264CameraTypes Type { get; set; } = H264CameraTypes.Axis;
    public bool UseHttps { get; set; } = false;
    public string? Host { get; set; }
    public string? Password { get; set; }
    public string? Username { get; set; }
    public string? AxisStreamProfileName { get; set; }
    public int? AxisCameraNumber { get; set; }
    public bool CompatibilityMode { get; set; }


    public string? AbsoluteUri
    {
        get
        {
            switch( Type )
            {
                case H264CameraTypes.Axis:
                    var uri    = "rtsp://" + Host + ( Host?.Contains( ":" ) == true ? "" : ":554" ) + "/axis-media/media.amp";
                    var @params = new List<string>();
                    if( AxisStreamProfileName.IsNotNullOrEmpty() ) @params.Add( "streamprofile=" + System.Web.HttpUtility.UrlEncode( AxisStreamProfileName ) );
                    if( AxisCameraNumber is > 0 ) @params.Add( $"camera={AxisCameraNumber}" );
                    if( @params.Any() ) uri += "?" + string.Join( "&", @params );
                    return uri;
                case H264CameraTypes.Hikvision:
                    return "rtsp://" + Host + ( Host?.Contains( ":" ) == true ? "" : ":554" ) + "/Streaming/Channels/101";
                case H264CameraTypes.Reolink:
                    // Reolink puts the username and password in the URI itself and adds no port.
                    return $"rtsp://{Username}:{Password}@{Host}/Preview_01_main";
                case H264CameraTypes.Other:
                    return RequestUri.TryFormat( Host! );
                default:
                    // Any type not listed above throws when AbsoluteUri is read.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public string RequestUri { get; set; } = "rtsp://{0}:554/h264streamurl";


    public bool? UseGpu { get; set; }

    public TimeSpan? Latency
    {
        get => _latency;
        // A negative value becomes one second; null stays null, because comparing null with
        // TimeSpan.Zero is false.
        set => _latency = value < TimeSpan.Zero ? TimeSpan.FromSeconds( 1 ) : value;
    }

    public string? Decoders
    {
        get
        {
            try
            {
                var decoders =
                    MediaBlocksPipeline.GetHardwareDecoders( [ "H264", "HEVC", "H.264" ] ).Where( h => h.Item2.Contains( "decoder", StringComparison.CurrentCultureIgnoreCase ) );

                var softwareDecoders = MediaBlocksPipeline.GetSoftwareH264Decoders();

                return $"HW Decoders:\n{string.Join( "\n", decoders.Select( d => $"{d.Item2} ({d.Item1})" ) )}" +
                       $"\n\nSW Decoders: {string.Join( "\n", softwareDecoders.Select( d => $"{d.Item2} ({d.Item1})" ) )}";
            }
            catch( Exception e )
            {
                // Any error during the lookup is returned as its message, so reading the property
                // never throws.
                return e.Message;
            }
        }
    }

    public bool Audio { get; set; } = false;
}
