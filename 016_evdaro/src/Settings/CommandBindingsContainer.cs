/*
 * Holds the saved list of keyboard shortcuts and the binding type itself. A binding keeps its
 * shortcut as text in KeyboardKeys, which is the only part written to XML, next to parsed Key and
 * ModifierKeys values that are used for matching. The constructors and the internal
 * Parse(ModifierKeys, Key) build the text from enum values, while Parse(string) rebuilds the enum
 * values from the text. So after loading, Parse(string) has to run before Matches or
 * ReadableKeyboardKeys give useful results. Matches compares a key event with the parsed values
 * and with the keys held down at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using evdaro.Assorted;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Settings
{
    /// <summary>
    /// Settings file that holds every binding; several entries may share one Command, each giving
    /// another shortcut for it.
    /// </summary>
    public class CommandBindingsContainer : XMLSettings
    {

        /// <summary>
        /// Starts as an empty list, so a container created without loading never has null Bindings.
        /// </summary>
        public List<CommandBinding> Bindings { get; set; } = new List<CommandBinding>();
    }

    public class BindingsChangedEventArgs
    {
        public CommandBinding ChangedBinding { get; set; }
    }

    /// <summary>
    /// Defines a keyboard shortcut and the corresponding command
    /// </summary>
    public class CommandBinding : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field, so that setting KeyboardKeys raises PropertyChanged and a bound editor
        /// sees the new text.
        /// </summary>
        private string _keyboardKeys;

        /// <summary>
        /// The name of the command, eg. "Logging.Warning"
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// The number/character on the keyboard and a combination of modifier keys
        /// </summary>
        public string KeyboardKeys
        {
            get { return _keyboardKeys; }
            set
            {
                _keyboardKeys = value;
                OnPropertyChanged(nameof(KeyboardKeys));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandBinding() { }   //For serializer

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandBinding(object command, Key key)
        {
            // Only the command's ToString() text is stored, so later lookups compare commands as
            // strings.
            Command = command.ToString();
            Parse(ModifierKeys.None, key);
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public CommandBinding(object command, ModifierKeys modifierKeys, Key key)
        {
            Command = command.ToString();
            Parse(modifierKeys, key);
        }

        /// <summary>
        /// Builds KeyboardKeys from enum values: each set modifier flag in ascending value order
        /// (Alt, Control, Shift, Windows), then the key, joined by '+'. For example, Control|Shift
        /// with Key.S gives "Control+Shift+S". Key.None sets the text to null, while
        /// ParsedModifierKeys still takes the given value.
        /// </summary>
        internal void Parse(ModifierKeys modifierKeys, Key key)
        {
            ParsedModifierKeys = modifierKeys;
            ParsedKey = key;
            if (key != Key.None)
            {
                List<string> keyComponents = new List<string>();

                foreach (ModifierKeys modifierKey in Enum.GetValues(typeof(ModifierKeys)))
                {
                    // None is skipped because (x & None) == None is true for every x, so it would
                    // add "None" to every shortcut.
                    if (modifierKey != ModifierKeys.None && (modifierKeys & modifierKey) == modifierKey)
                    {
                        keyComponents.Add(modifierKey.ToString());
                    }
                }
                keyComponents.Add(key.ToString());

                this.KeyboardKeys = string.Join("+", keyComponents);
            }
            else
            {
                this.KeyboardKeys = null;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandBinding(object command)
        {
            // Creates a binding with no shortcut text; ParsedKey and ParsedModifierKeys keep their
            // defaults, Key.None and ModifierKeys.None.
            Command = command.ToString();
            KeyboardKeys = null;
        }

        /// <summary>
        /// Not serialized; after loading it is rebuilt from KeyboardKeys by Parse(string).
        /// </summary>
        [XmlIgnore]
        public Key ParsedKey { get; set; }

        [XmlIgnore]
        public ModifierKeys ParsedModifierKeys { get; set; }

        /// <summary>
        /// Initializes ParsedKey and ParsedModifierKeys based on KeyboardKeys. Must be called before usage.
        /// </summary>
        public void Parse(string keyboardKeys)
        {
            // Both parsed values are reset first, so a null string, or one with no recognized
            // part, leaves no key and no modifiers.
            KeyboardKeys = keyboardKeys;
            ParsedModifierKeys = ModifierKeys.None;
            ParsedKey = Key.None;

            if (KeyboardKeys != null)
            {

                // Comma, space, plus, minus and ampersand all separate parts, so "Control+S",
                // "Control-S" and "Control S" parse alike. The symbols themselves therefore cannot
                // name a key; key names such as Subtract or OemPlus do.
                string[] keyComponents = KeyboardKeys.Split(new string[] { ",", " ", "+", "-", "&" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var component in keyComponents)
                {
                    ModifierKeys modifierKey;
                    Key key;

                    // Each part is tried as a modifier first, then as a key, and parts that are
                    // neither are ignored. If several parts are keys, the last one wins. This
                    // TryParse overload is case-sensitive, and it also accepts numeric text, which
                    // is taken as ModifierKeys flags.
                    if (Enum.TryParse(component, out modifierKey))
                    {
                        ParsedModifierKeys = ParsedModifierKeys | modifierKey;
                    }
                    else if (Enum.TryParse(component, out key))
                    {
                        ParsedKey = key;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored text, which is null for a binding without a shortcut.
        /// </summary>
        public override string ToString()
        {
            return KeyboardKeys;
        }

        /// <summary>
        /// Display text built from the parsed values rather than from KeyboardKeys: short modifier
        /// names in flag order, then the key, joined by spaces. For example, Control|Shift with
        /// Key.Add reads "Ctrl Shift +", and a binding with no key ends in "None".
        /// </summary>
        public string ReadableKeyboardKeys
        {
            get
            {
                List<string> keyComponents = new List<string>();

                foreach (ModifierKeys modifierKey in Enum.GetValues(typeof(ModifierKeys)))
                {
                    if (modifierKey != ModifierKeys.None && (ParsedModifierKeys & modifierKey) == modifierKey)
                    {
                        keyComponents.Add(GetReadableModifierKey(modifierKey));
                    }
                }
                keyComponents.Add(GetReadableKey(ParsedKey));

                return string.Join(" ", keyComponents.Where(l => l != null));
            }
        }

        /// <summary>
        /// Key.Add and Key.Subtract show as bare symbols, OemPlus and OemMinus as "NUM+" and
        /// "NUM-"; any other key shows its enum name.
        /// </summary>
        private string GetReadableKey(Key parsedKey)
        {
            switch (parsedKey)
            {
                case Key.Subtract:
                    return "-";
                case Key.Add:
                    return "+";
                case Key.OemPlus:
                    return "NUM+";
                case Key.OemMinus:
                    return "NUM-";
                default:
                    return parsedKey.ToString();
            }
        }

        /// <summary>
        /// Expects a single flag and throws for any other value. ReadableKeyboardKeys only passes
        /// single values taken from Enum.GetValues.
        /// </summary>
        private string GetReadableModifierKey(ModifierKeys modifierKey)
        {
            switch (modifierKey)
            {
                case ModifierKeys.None:
                    return null;
                case ModifierKeys.Alt:
                    return "Alt";
                case ModifierKeys.Control:
                    return "Ctrl";
                case ModifierKeys.Shift:
                    return "Shift";
                case ModifierKeys.Windows:
                    return "Win";
                default:
                    throw new ArgumentOutOfRangeException(nameof(modifierKey), modifierKey, null);
            }
        }

        /// <summary>
        /// A binding matches when the key equals ParsedKey and Ctrl, Shift and Alt are each held
        /// exactly when the binding includes them. These keys are read from the keyboard's current
        /// state, not from the event. Windows is checked one way only: it must be held when bound
        /// and is ignored otherwise.
        /// </summary>
        internal bool Matches(KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so Alt
            // shortcuts need this substitution.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (ParsedKey != key)
            {
                return false;
            }

            var isCtrlDown = (ParsedModifierKeys & ModifierKeys.Control) == ModifierKeys.Control;
            if (isCtrlDown != (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                return false;
            }

            var isShiftDown = (ParsedModifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift;
            if (isShiftDown != (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                return false;
            }


            var isAltDown = (ParsedModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt;
            if (isAltDown != (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                return false;
            }

            var isWinDown = (ParsedModifierKeys & ModifierKeys.Windows) == ModifierKeys.Windows;
            if (isWinDown)
            {
                if (!(Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the key alone and ignores modifiers, so a Ctrl+S binding also matches plain S
        /// through this overload.
        /// </summary>
        public bool Matches(Key key)
        {
            return ParsedKey == key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
