/*
 * Holds the render server's configurable values: window placement and size, layout and style
 * files, communication ports, preview timing and video output options. The class is serializable,
 * and the TypeConverter lets a property grid expand it. Setting a property does not raise
 * PropertyChanged by itself; a caller must call OnPropertyChanged to notify bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using evdaro.Communication;
using evdaro.Settings;
using evdaro.UserInterface;
using Screens.Exchange;
using Screens.Exchange.UserControls;

namespace ScreensServer.Presentation
{
  [Serializable]
  [TypeConverter(typeof (ExpandableConverter<RenderManagerSettings>))]
  public class RenderManagerSettings : INotifyPropertyChanged
  {
    #region Construction

    #endregion

    #region Public properties

    public int RenderScreensTop { get; set; }

    public int RenderScreensLeft { get; set; }

    /// <summary>
    /// The default output window is 240 by 80 pixels until configured.
    /// </summary>
    public int RenderScreenWidth { get; set; } = 240;

    public int RenderScreenHeight { get; set; } = 80;

    public bool RenderScreenIsTopMost { get; set; }

    [Editor(typeof (XamlFilenameEditor), typeof (System.Drawing.Design.UITypeEditor))]
    public string StartupLayoutFileName { get; set; }

    [Editor(typeof (PathEditor), typeof (System.Drawing.Design.UITypeEditor))]
    public string WorkingDirectory { get; set; }

    /// <summary>
    /// Starts as an empty array rather than null, so it can be enumerated without a null check.
    /// </summary>
    public string[] BackgroundLayoutFilenames { get; set; } = new string[0];

    public string[] StyleFilenames { get; set; } = new string[0];

    /// <summary>
    /// Built from the separate width and height values each time it is read, so it always matches
    /// them.
    /// </summary>
    public Size RenderScreenSize => new Size(RenderScreenWidth, RenderScreenHeight);

    public Point RenderScreenLocation => new Point(RenderScreensLeft, RenderScreensTop);

    public int Brightness { get; set; } = 100;

    public bool ScaleLayouts { get; set; } = true;

    /// <summary>
    /// Packet clients connect on port 6610 by default, and text clients use 6611.
    /// </summary>
    public CommunicationSettings ScreensClientPort { get; set; } = CommunicationSettings.CreateTcpServer(6610, true);

    public int ShowDelay { get; set; } = 200;

    public bool UseTransition { get; set; }

    /// <summary>
    /// Milliseconds between preview broadcasts; RenderWindow sleeps at least 1000 ms, and a value
    /// of 0 or less stops the loop.
    /// </summary>
    public int PreviewInterval { get; set; } = 5000;

    public string BackgroundColor { get; set; } = "Black";

    public CommunicationSettings TextClientPort { get; set; } = CommunicationSettings.CreateTcpServer(6611, false);

    public bool DisableHighDpiScaling { get; set; } = true;

    public bool HideMouseCursor { get; set; }

    /// <summary>
    /// Shown before the output window's title.
    /// </summary>
    public string Description { get; set; } = "";

    public string FfmpegPath { get; set; }

    public bool IsNdi { get; set; }

    public string NdiName { get; set; } = "Screens";

    public int NdiFramerate { get; set; } = 25;

    /// <summary>
    /// Empty: the output window's size.
    /// </summary>
    public int? NdiWidth { get; set; }

    public int? NdiHeight { get; set; }

    public bool IsDecklink { get; set; }

    public int? DecklinkCardIndex { get; set; }

    public string DecklinkFormat { get; set; } = "HD1080i50";

    #endregion

    /// <summary>
    /// The event's backing field is excluded from serialization, so subscribed handlers are not
    /// stored with the settings.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Tells the bindings that a value changed; an empty name means all.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
