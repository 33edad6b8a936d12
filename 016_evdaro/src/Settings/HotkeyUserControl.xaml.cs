/*
 * Captures a key combination from a text box into a bindable Hotkey value. Each key press in the
 * box is swallowed: a bare Delete, Backspace or Escape clears the value, a lone modifier or
 * similar key is ignored, and any other key is stored together with the modifiers held at that
 * moment.
 */
using evdaro.Assorted;
using evdaro.Wpf;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace evdaro.Settings
{
    public partial class HotkeyUserControl
    {
        /// <summary>
        /// Binds two-way by default, so a captured combination flows back to the bound source
        /// without setting Mode in XAML; the default value is null, meaning no hotkey.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty = DependencyProperty.Register("Hotkey", typeof (Hotkey), typeof (HotkeyUserControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Hotkey Hotkey
        {
            get { return (Hotkey) GetValue(HotkeyProperty); }
            set { SetValue(HotkeyProperty, value); }
        }
        public HotkeyUserControl()
        {
            InitializeComponent();
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key as handled so the text box does not act on it as ordinary input.
            e.Handled = true;

            var modifiers = Keyboard.Modifiers;              //ModifierKeys without the Key
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+F arrives as System and is read back as F.
            var key = (e.Key == Key.System ? e.SystemKey : e.Key);   //The Key without the ModifierKeys

            if (modifiers == ModifierKeys.None && (key == Key.Delete || key == Key.Back || key == Key.Escape)) //Remove binding
            {
                Hotkey = null;
                return;
            }

            // Pressing Ctrl then S fires twice: the LeftCtrl press returns here, and the S press
            // gives Hotkey(S, Control).
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                case Key.Clear:
                case Key.OemClear:
                case Key.Apps:
                    //Not a valid hotkey (sole presses)
                    return;
            }

            Hotkey = new Hotkey(key, modifiers);
        }
    }

    public class Hotkey
    {
        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        public Hotkey(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public override string ToString()
        {
            // Modifiers print in the fixed order Ctrl, Shift, Alt, Win, e.g. Key.S with Shift and
            // Control gives "Ctrl+Shift+S".
            var s = new System.Text.StringBuilder();
            if (Modifiers.HasFlag(ModifierKeys.Control))
                s.Append("Ctrl+");
            if (Modifiers.HasFlag(ModifierKeys.Shift))
                s.Append("Shift+");
            if (Modifiers.HasFlag(ModifierKeys.Alt))
                s.Append("Alt+");
            if (Modifiers.HasFlag(ModifierKeys.Windows))
                s.Append("Win+");
            s.Append(Key);
            return s.ToString();
        }
    }
}
