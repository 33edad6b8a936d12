/*
 * Builds the video source for an H.264 network camera from its H264CameraSettings.
 * GetVideoSourceBlock checks that a host or URI is present and parses AbsoluteUri into a Uri. It
 * then creates RTSP source settings and copies the stream's size and frame rate onto the capture
 * base. It also applies the GPU decoder choice, the latency and the compatibility mode before
 * wrapping everything in an RTSPSourceBlock. The class also opens the camera's web page and, for
 * Axis cameras only, reads the serial number through AxisDeviceCommunication.
 */
using evdaro.Extensions;
using evdaro.Assorted;
using evdaro.Logging;
using VisioForge.Core.MediaBlocks;
using VisioForge.Core.MediaBlocks.Sources;
using VisioForge.Core.Types;
using VisioForge.Core.Types.X.Sources;
using Logging = evdaro.Logging.Logging;

namespace evdaro.CameraCapture.H264;

public class H264Camera : VisioForgeCameraCaptureBase
{
    public H264CameraSettings H264CameraSettings => (H264CameraSettings)Settings;
    
    public H264Camera( H264CameraSettings settings )
    {
        this.Settings = settings;
    }
    
    internal override async Task<MediaBlock?> BuildVideoSourceBlockAsync( CameraCaptureBase captureBase, MediaBlocksPipeline pipeline )
    {
        return await GetVideoSourceBlock( captureBase, pipeline, Settings );
    }
    
    
    internal static async Task<MediaBlock?> GetVideoSourceBlock( CameraCaptureBase captureBase, MediaBlocksPipeline pipeline, ICameraCaptureSettings settings )
    {
        H264CameraSettings h264CameraSettings = (H264CameraSettings)settings;
        // && binds tighter than ||: an Other camera needs a non-empty AbsoluteUri, and every other
        // type needs a non-empty Host, because those types build their URI from Host.
        if( h264CameraSettings.Type == H264CameraTypes.Other && string.IsNullOrEmpty( h264CameraSettings.AbsoluteUri ) || h264CameraSettings.Type != H264CameraTypes.Other && h264CameraSettings.Host.IsNullOrEmpty() ) return null;

        Uri uri;
        try
        {
            // A malformed string makes the Uri constructor throw; the error is logged and null
            // returned instead of a block.
            uri = new Uri( h264CameraSettings.AbsoluteUri );
        }
        catch( Exception e )
        {
            Logging.Logging.DefaultLogging?.Log( $"Unable to create URI from {h264CameraSettings.AbsoluteUri}", e );
            return null;
        }

        RTSPSourceSettings src = await RTSPSourceSettings.CreateAsync( uri, h264CameraSettings.Username, h264CameraSettings.Password, h264CameraSettings.Audio, true );

        var mediaFileInfo = src.GetInfo();
        // Only the first video stream is read; if GetInfo returns null or finds no video stream,
        // the width, height and frame rate become null.
        captureBase.StreamWidth = mediaFileInfo?.VideoStreams.FirstOrDefault()?.Width;
        captureBase.StreamHeight = mediaFileInfo?.VideoStreams.FirstOrDefault()?.Height;
        captureBase.StreamFramerate = mediaFileInfo?.VideoStreams.FirstOrDefault()?.FrameRate;
        
        // UseGpu has three states: true picks a specific hardware decoder, false turns GPU
        // decoding off, and null turns it on without choosing a decoder.
        if( h264CameraSettings.UseGpu == true ) 
        {
            var decoders = MediaBlocksPipeline.GetHardwareDecoders( [ "H264", "HEVC", "H.264" ] )
                .Where( h => h.Item2.Contains( "decoder", StringComparison.CurrentCultureIgnoreCase ) );

            var softwareDecoders = MediaBlocksPipeline.GetSoftwareH264Decoders();

            // Preference order: NVIDIA with d3d12h264 in its name, any NVIDIA, AMD with d3d12h264,
            // any AMD, then the first listed hardware decoder.
            var decoder = decoders.FirstOrDefault( d => d.Item2.Contains( "nvidia", StringComparison.CurrentCultureIgnoreCase ) && d.Item1.Contains( "d3d12h264", StringComparison.CurrentCultureIgnoreCase ) );
            decoder ??= decoders.FirstOrDefault( d => d.Item2.Contains( "nvidia", StringComparison.CurrentCultureIgnoreCase ) );
            decoder ??= decoders.FirstOrDefault( d => d.Item2.Contains( "amd", StringComparison.CurrentCultureIgnoreCase ) && d.Item1.Contains( "d3d12h264", StringComparison.CurrentCultureIgnoreCase ) );
            decoder ??= decoders.FirstOrDefault( d => d.Item2.Contains( "amd", StringComparison.CurrentCultureIgnoreCase ) );
            decoder ??= decoders.FirstOrDefault();

            Logging.Logging.DefaultLogging?.LogLine( $"H.264 Decoder to use: {decoder?.Item2 ?? "None"}" +
                                        $"\tAvailable H.264 HW Decoders: {string.Join( ", ", decoders.Select( d => $"{d.Item2} ({d.Item1})" ) )}" +
                                        $"\tAvailable H.264 SW Decoders: {string.Join( ", ", softwareDecoders.Select( d => $"{d.Item2} ({d.Item1})" ) )}" +
                                        $"\tUse GPU: {(h264CameraSettings.UseGpu.HasValue ? $"{h264CameraSettings.UseGpu}" : "Auto")}" );

            src.UseGPUDecoder = true;
            // With no hardware decoders, decoder is null, so CustomVideoDecoder is left unset
            // while UseGPUDecoder stays true.
            if( decoders.Any() )
            {
                src.CustomVideoDecoder = decoder.Item1;
            }
        }
        else if( h264CameraSettings.UseGpu == false )
        {
            src.UseGPUDecoder = false;
        }
        else if( h264CameraSettings.UseGpu == null )
        {
            src.UseGPUDecoder = true;
        }

        // Latency is only overridden when configured; the settings setter has already turned a
        // negative value into one second.
        if( h264CameraSettings.Latency is not null )
        {
            src.Latency = h264CameraSettings.Latency.Value;
        }

        src.CompatibilityMode  = h264CameraSettings.CompatibilityMode;

        return new RTSPSourceBlock( src );
    }

    public void OpenBrowser()
    {
        $"http://{this.H264CameraSettings.Host}".StartProcess();
    }

    /// <summary>
    /// Only Axis cameras report a serial number; every other type returns null.
    /// </summary>
    public override async Task<string?> GetSerialnumberAsync()
    {
        if( this.H264CameraSettings.Type == H264CameraTypes.Axis )
        {
            return await new Axis.AxisDeviceCommunication( this.H264CameraSettings.Host, this.H264CameraSettings.Username, this.H264CameraSettings.Password ).GetSerialnumberAsync();
        }
        
        return null;
    }
}
