using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Assorted;
using System.Windows.Input;

namespace evdaro.Settings
{
    /// <summary>
    /// Handles the mapping from keyboard inputs to abstract commands
    /// </summary>
    public abstract class CommandBindings
    {
        /// <summary>
        /// Fires when the user changes the bindings
        /// </summary>
        public event EventHandler<BindingsChangedEventArgs> BindingsChanged;

        List<CommandBinding> _defaultBindings;
        List<CommandBinding> _allBindings;

        CommandBindingsContainer _bindingsContainer { get; set; }

        /// <summary>
        /// Loads the mapping of keyboard shortcuts
        /// </summary>
        protected void Initialize(string filename)
        {
            // Both lists come from the derived class. They are fetched first so that entries
            // missing from the file can be merged in below.
            _defaultBindings = GetDefaultBindings();
            _allBindings = GetAllBindings();

            try
            {
                // Any load failure is ignored. A file without bindings is treated as if it did not
                // exist.
                var container = XMLSettings.LoadFromFile<CommandBindingsContainer>(filename);
                if (container.Bindings != null && container.Bindings.Count > 0)
                {
                    _bindingsContainer = container;
                }
            }
            catch (Exception)
            {
            }

            if(_bindingsContainer == null || _bindingsContainer.Bindings.Count == 0)
            {
                // Uses the default list directly, without copying it, so the adds below also go
                // into _defaultBindings.
                _bindingsContainer = new CommandBindingsContainer { SettingsFilename = filename, Bindings = _defaultBindings };
            }


            //Add missing defaults
            foreach(var defaultBinding in _defaultBindings)
            {
                // Matching is by command name only. Any saved binding for a command keeps that
                // command's default from being added.
                if (!_bindingsContainer.Bindings.Any(b => b.Command == defaultBinding.Command))
                {
                    _bindingsContainer.Bindings.Add(defaultBinding);
                }
            }

            //Add all possible commands
            foreach (var binding in _allBindings)
            {
                // Commands without a default are added unbound, so the configuration window still
                // lists them.
                if (!_bindingsContainer.Bindings.Any(b => b.Command == binding.Command))
                {
                    _bindingsContainer.Bindings.Add(binding);
                }
            }

            //parse strings
            foreach (var binding in _bindingsContainer.Bindings)
            {
                // ParsedKey and ParsedModifierKeys are not serialized. Matches depends on them, so
                // they are rebuilt from the stored text here.
                binding.Parse(binding.KeyboardKeys);
            }

            //Reset to the defaults if no binding has any keys
            if(_bindingsContainer.Bindings.All(b => b.KeyboardKeys.IsNullOrEmpty()))
            {
                // A file in which no binding has keys is treated as unusable and replaced by the
                // defaults.
                _bindingsContainer.Bindings.Clear();
                foreach(var defaultBinding in _defaultBindings)
                {
                    _bindingsContainer.Bindings.Add(defaultBinding);
                }
            }
        }

        /// <summary>
        /// Fires the BindingsChanged event
        /// </summary>
        public void OnBindingsMightHaveChanged()
        {
            BindingsChanged?.Invoke(this, new BindingsChangedEventArgs());
        }

        protected abstract List<CommandBinding> GetDefaultBindings();
        protected abstract List<CommandBinding> GetAllBindings();

        /// <summary>
        /// Persists the command bindings to disk
        /// </summary>
        public void SaveBindings()
        {
            // Sorting by command, then by key text, gives the saved file a stable order. Null keys
            // sort as empty text.
            _bindingsContainer.Bindings = _bindingsContainer.Bindings.OrderBy(b => b.Command.ToString()).ThenBy(b => b.KeyboardKeys?.ToString() ??"").ToList();
            _bindingsContainer.Save();
        }

        /// <summary>
        /// Resolves a key to a command 
        /// </summary>
        public object GetCommand(KeyEventArgs e)
        {
            // When several bindings share a key combination, the first one in list order wins.
            var command = _bindingsContainer.Bindings.FirstOrDefault(b => b.Matches(e));


            return command?.Command;

        }

        protected object GetCommand(Key key)
        {
            // Compares only the key and ignores modifiers.
            var command = _bindingsContainer.Bindings.FirstOrDefault(b => b.Matches(key));

            return command?.Command;

        }

        /// <summary>
        /// Finds the first binding for a given command, preferring bindings with modifier keys
        /// </summary>
        /// <param name="command">The command</param>
        /// <returns>The commmand binding</returns>
        public CommandBinding GetCommand(string command)
        {
            // false sorts before true, so bindings with modifiers come first. Ties are broken by
            // the Key enum value.
            return _bindingsContainer.Bindings.Where(b => b.Command == command).OrderBy(o => o.ParsedModifierKeys == ModifierKeys.None).ThenBy(o => o.ParsedKey).FirstOrDefault();
        }

        /// <summary>
        /// Shows the window that allows configuration of keyboard bindings
        /// </summary>
        public void ShowWindow()
        {
            CommandBindingsWindow window = new CommandBindingsWindow(_bindingsContainer);
            window.ShowDialog();

            // Raised after every close of the dialog, whether or not anything was edited.
            OnBindingsMightHaveChanged();
        }

        /// <summary>
        /// Maps the bound command name to enum T. No binding, or a name that is not in T, returns
        /// defaultIfNull.
        /// </summary>
        public T GetCommand<T>(KeyEventArgs e, T defaultIfNull) where T:struct
        {
            var commandAsString = GetCommand(e)?.ToString() ?? "";
            if(Enum.TryParse(commandAsString, out T command))
            {
                return command;
            }
            return defaultIfNull;
        }
    }
}
