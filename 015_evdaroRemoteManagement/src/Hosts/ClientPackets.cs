using System;
using evdaro.Assorted;

// The packets between this program and the remote-client agent on a client PC. They travel as
// objects over an evdaro.Communication port in Binary mode, so both ends need this assembly.
namespace evdaro.Communication.Packets
{
    /// <summary>
    /// A click on the client's screen, at a fraction (0..1) of its width and height.
    /// </summary>
    [Serializable]
    public class RequestMouseOperation
    {
        public SimulateMouseKeyboard.ClickTypes ClickType { get; set; }
        public float PercentageX { get; set; }
        public float PercentageY { get; set; }
    }
}

namespace evdaro.Clients.Packets
{
    /// <summary>
    /// Asks the agent for its screen, fitted into Width by Height; it answers a ResponseScreenshot.
    /// </summary>
    [Serializable]
    public class RequestScreenshot
    {
        public int Width { get; set; } = 800;
        public int Height { get; set; } = 600;
    }

    /// <summary>
    /// The client's screen as a PNG file's bytes.
    /// </summary>
    [Serializable]
    public class ResponseScreenshot
    {
        public byte[] Image { get; set; }
    }

    /// <summary>
    /// Starts a program on the client.
    /// </summary>
    [Serializable]
    public class RequestProcessStart
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
    }

    /// <summary>
    /// Ends the client's processes of that name (without ".exe").
    /// </summary>
    [Serializable]
    public class RequestProcessStop
    {
        public string ProcessName { get; set; }
    }

    /// <summary>
    /// Shuts the client PC down, or restarts it.
    /// </summary>
    [Serializable]
    public class RequestShutdown
    {
        public bool Reboot { get; set; }
    }

    /// <summary>
    /// Runs a PowerShell script on the client.
    /// </summary>
    [Serializable]
    public class RequestScript
    {
        public string FileName { get; set; }
        public string Script { get; set; }
    }
}
