/*
 * Plays back a competition's recorded frames by moving
 * CameraManager.Competition.SelectedFrameMarker forward on a background thread. Play creates the
 * thread only once; after that, Pause and Play just switch PlayMode. The loop reads PlayMode on
 * each pass, so callers on other threads steer playback through that shared field. Stop ends the
 * thread and clears it, so a later Play starts a new thread. Each step waits for the real time gap
 * between the current frame and the next one, capped at one second.
 */
using System;
using System.Linq;
using evdaro.Assorted;
using System.Threading;

namespace IDCam.Library
{
    public class Player
    {
        public enum PlayModes { Stopped, Playing, Paused };

        PlayModes playMode;

        public PlayModes PlayMode
        {
            get { return playMode; }
            // PlayModeChanged is raised on every set, even when the value stays the same.
            set 
            {
                playMode = value;
                Events.OnEvent(PlayModeChanged, this);
            }
        }

        public event EventHandler PlayModeChanged;

        CameraManager cameraManager;
        Thread playThread;

        public Player(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
        }

        public void Play()
        {
            if (playThread == null)
            {
                playThread = new Thread(OnPlay);
                playThread.IsBackground = true;
                playThread.Start();
            }

            PlayMode = PlayModes.Playing;
        }

        public void Pause()
        {
            // With no thread running there is nothing to pause, so the mode stays as it was.
            if (playThread != null)
            {
                PlayMode = PlayModes.Paused;
            }
        }

        void OnPlay()
        {
            while (true)
            {
                if (PlayMode == PlayModes.Playing)
                { 
                    var startFrameMarker = cameraManager.Competition.SelectedFrameMarker;

                    // With no frame selected, playback starts from the first frame.
                    if (startFrameMarker == null)
                    {
                        startFrameMarker = cameraManager.Competition.Frames.FirstOrDefault();
                    }

                    if (startFrameMarker != null)
                    {
                        var index = cameraManager.Competition.Frames.IndexOf(startFrameMarker);

                        if (index < cameraManager.Competition.Frames.Count - 1)
                        {
                            var endFrameMarker = cameraManager.Competition.Frames[index + 1];

                            // Gaps are truncated to whole milliseconds; for example, 10.000 s to
                            // 10.040 s gives 40 ms, and a 2.5 s gap is capped to 1000 ms.
                            var delay = (int)endFrameMarker.Timestamp.Subtract(startFrameMarker.Timestamp).TotalMilliseconds;
                            if (delay > 1000)
                            {
                                delay = 1000;
                            }

                            Thread.Sleep(delay);
                            // The selection changes after the wait, so the current frame stays
                            // shown for its own duration.
                            cameraManager.Competition.SelectedFrameMarker = endFrameMarker;
                        }
                        else
                        {
                            // At the last frame the loop keeps polling every 100 ms and does not
                            // leave the Playing mode, so frames added later go on playing.
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Stop()
        {
            if (playThread != null)
            {
                playThread.Abort();
                playThread = null;
            }

            PlayMode = PlayModes.Stopped;
        }
    }
}
