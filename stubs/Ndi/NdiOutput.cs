// Stand-in for the NDI output library (evdaro.Ndi), which sends a WPF element as an NDI video
// source through the NDI runtime. The runtime is not to be had here: Start fails as it does on a
// machine without it, and the server goes on without this output.
using System;

namespace evdaro.Ndi
{
    public class NdiOutput
    {
        public NdiOutput(int framerate, string name, int width, int height, object element)
        {
            Framerate = framerate;
            Name = name;
            Width = width;
            Height = height;
        }

        public int Framerate { get; private set; }
        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Start()
        {
            throw new InvalidOperationException("The NDI runtime is not installed.");
        }

        public void Stop()
        {
        }
    }
}
