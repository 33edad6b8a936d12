/*
 * Pairs a display mode enum value with a name, taken from the device's mode description or, when
 * built from the enum alone, from the enum member name.
 */
using DeckLinkAPI;

namespace evdaro.CameraCapture.Blackmagic;

public class DecklinkDisplayMode
{
    string _displayName;
    _BMDDisplayMode _displayMode;

    public DecklinkDisplayMode(IDeckLinkDisplayMode displayMode)
    {
        displayMode.GetName(out var modeName);
        _displayName = modeName;
        _displayMode = displayMode.GetDisplayMode();
    }

    public DecklinkDisplayMode(_BMDDisplayMode displayMode)
    {
        _displayName = displayMode.ToString();
        _displayMode = displayMode;
    }

    public string DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    public _BMDDisplayMode DisplayMode
    {
        get => _displayMode;
        set => _displayMode = value;
    }
}
