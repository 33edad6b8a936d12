/*
 * Lets the user edit a CommandBindingsContainer in place. Bindings are grouped per command into
 * Item rows, and each hotkey box, add button and delete button works directly on the container's
 * own CommandBinding objects and list. Key presses in a box are captured and turned into a
 * shortcut through CommandBinding.Parse, and closing the window saves the container to its
 * settings file.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.Settings
{
    /// <summary>
    /// Interaction logic for CommandBindingsWindow.xaml
    /// </summary>
    public partial class CommandBindingsWindow : Window
    {
        private  readonly CommandBindingsContainer _container;
        private ObservableCollection<Item> _bindings;

        public CommandBindingsWindow(CommandBindingsContainer container)
        {
            _container = container;
            Owner = Application.Current?.MainWindow;
            InitializeComponent();
            Refresh();
        }

        private void Refresh()
        {
            // Entries whose command is "None" are hidden, and the rest are sorted and grouped, so
            // a command with several shortcuts shows as one row. The rows hold the same
            // CommandBinding objects as the container, so edits need no copying back.
            _bindings = new ObservableCollection<Item>(
                _container.Bindings.Where(b=> b.Command != "None").OrderBy(c=> c.Command).GroupBy(c => c.Command)
                    .Select(b => new Item
                    {
                        Command = b.Key,
                        Bindings = new ObservableCollection<CommandBinding>(b.ToArray())
                    }));
            ItemsControl.ItemsSource = _bindings;
        }

        /// <summary>
        /// One row of the window: a command name and its bindings.
        /// </summary>
        private class Item
        {
            public string Command { get; set; }
            public ObservableCollection<CommandBinding> Bindings { get; set; } =
                new ObservableCollection<CommandBinding>();

        }

        private void SetShortcutButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as FrameworkElement;
            var selectedBinding = textBox.DataContext as CommandBinding;
            // Marking the event handled keeps the key press from reaching the box or other
            // handlers.
            e.Handled = true;

            var modifierKeys = Keyboard.Modifiers;

            Key realKey = e.Key == Key.System ? e.SystemKey : e.Key;


            // Delete, Backspace or Escape pressed without modifiers clears the shortcut; with a
            // modifier held, they are bound like any other key.
            if (modifierKeys == ModifierKeys.None)
            {
                if (realKey == Key.Delete || realKey == Key.Back || realKey == Key.Escape)
                {
                    selectedBinding.Parse(ModifierKeys.None, Key.None);
                    return;
                }
            }

            // A press of only a modifier or a similar key is ignored, so pressing Ctrl before S
            // stores nothing until S arrives with Ctrl held.
            if (realKey == Key.LeftCtrl || realKey == Key.RightCtrl ||
                realKey == Key.LeftAlt || realKey == Key.RightAlt ||
                realKey == Key.LeftShift || realKey == Key.RightShift ||
                realKey == Key.LWin || realKey == Key.RWin ||
                realKey == Key.Clear || realKey == Key.OemClear ||
                realKey == Key.Apps)
            {
                return;
            }

            selectedBinding.Parse(modifierKeys, realKey);
        }

        private void DeleteHotkeyButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var selectedBinding = button.DataContext as CommandBinding;
            // The last binding of a command is kept and only emptied, so the command stays listed.
            // Extra bindings are removed from both the container and the row.
            if (_container.Bindings.Count(b => b.Command == selectedBinding.Command) > 1)
            {
                _container.Bindings.Remove(selectedBinding);
                _bindings.FirstOrDefault(b => b.Bindings.Contains(selectedBinding)).Bindings.Remove(selectedBinding);
            }
            else
            {
                selectedBinding.KeyboardKeys = "";
            }
        }

        private void AddHotkeyButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var selectedCommand = button.DataContext as Item;
            // The new binding has no keys yet; it goes into the row for display and into the
            // container so that it is saved.
            var newBinding = new CommandBinding(selectedCommand.Command);
            selectedCommand.Bindings.Add(newBinding);
            _container.Bindings.Add(newBinding);

        }

        private void CommandBindingsWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Edits were applied to the container as they were made, so closing saves whatever was
            // changed.
            _container.Save();
        }
    }
}
