namespace evdaro.CameraCapture.File;

/// <summary>
/// Settings of the file-image camera: the folder whose pictures are played and the time between
/// two of them.
/// </summary>
[Serializable]
public class FileImageSettings : ICameraCaptureSettings
{
    public string? Folder { get; set; }

    public int IntervalMilliseconds { get; set; } = 200;
}

/// <summary>
/// A camera that plays the JPEG, PNG and BMP pictures of a folder in name order, over and over,
/// each as a frame.
/// </summary>
public class FileImageCapture : CameraCaptureBase
{
    private CancellationTokenSource? cancellation;

    public FileImageSettings FileImageSettings => (FileImageSettings)Settings;

    public FileImageCapture(FileImageSettings settings)
    {
        Settings = settings;
    }

    public override async Task StartAsync()
    {
        await StopAsync();
        var folder = FileImageSettings.Folder;
        var pictures = folder != null && System.IO.Directory.Exists(folder)
            ? System.IO.Directory.GetFiles(folder).Where(f => new[] { ".jpg", ".jpeg", ".png", ".bmp" }.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToList()
            : new List<string>();
        if (pictures.Count == 0)
        {
            OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Disconnected);
            return;
        }

        cancellation = new CancellationTokenSource();
        var token = cancellation.Token;
        OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Connected);
        await base.StartAsync();
        _ = Task.Run(async () =>
        {
            for (int i = 0; !token.IsCancellationRequested; i = (i + 1) % pictures.Count)
            {
                var frame = new ByteArrayCameraFrame(System.IO.File.ReadAllBytes(pictures[i])) { FrameNumber = ++TotalReceivedFramesCounter };
                OnFrameReceived(frame);
                try { await Task.Delay(FileImageSettings.IntervalMilliseconds, token); }
                catch (TaskCanceledException) { }
            }
        });
    }

    public override async Task StopAsync()
    {
        if (cancellation == null)
            return;
        cancellation.Cancel();
        cancellation = null;
        OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Disconnected);
        await base.StopAsync();
    }
}
