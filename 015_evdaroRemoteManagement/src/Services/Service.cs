/*
 * Service is a bindable item that sits in a ServicesGroup and mirrors one ServiceSettings entry,
 * so the live tree and the saved settings tree must be changed together. Subclasses hook in
 * through Initialize, which the constructor calls, and Shutdown, which Dispose runs at most once.
 * Its state is exposed through properties whose setters raise change notifications for WPF
 * bindings. Remove detaches the service from both trees, disposes it and tells
 * Program.ServicesDispatcher to raise Changed.
 */
using evdaro.Application;
using evdaro.Settings;
using evdaro.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evdaro.RemoteManagement.Services
{
    public class Service : BindableBase, IDisposable
    {
        private bool isAlive;
        private object tooltipElement;

        public ServicesGroup Parent { get; set; }
        public ServiceSettings Settings { get; set; }

        /// <summary>
        /// Initialize is virtual and called here, so an override runs before the derived class's
        /// own constructor body, while fields the derived constructor sets are still unset.
        /// </summary>
        public Service(ServicesGroup parent, ServiceSettings settings)
        {
            Parent = parent;
            Settings = settings;
            Initialize();
        }

        /// <summary>
        /// Detaches in the same order as ServicesGroup.Add does: settings list, then live
        /// collection, then dispose, then notify. Parent must be non-null, or this throws before
        /// anything is removed.
        /// </summary>
        public virtual void Remove()
        {
            Parent.Settings.Services.Remove(Settings);
            Parent.Services.Remove(this);
            Dispose();

            Program.ServicesDispatcher.OnChanged();
        }

        internal virtual void Initialize()
        {

        }

        #region Events
        public event EventHandler StateChanged;
        #endregion

        #region Properties
        public bool IsAlive
        {
            get
            {
                return isAlive;
            }

            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                isAlive = value;
                OnPropertyChanged(nameof(IsAlive));
            }
        }

        private string statusText = "";
        public string StatusText
        {
            get
            {
                return statusText;
            }

            set
            {
                statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        private bool isGoodCondition = true;
        public bool IsGoodCondition
        {
            get
            {
                return isGoodCondition;
            }

            set
            {
                isGoodCondition = value;
                OnPropertyChanged(nameof(IsGoodCondition));
            }
        }

        private string infoText = "";
        public string InfoText
        {
            get
            {
                return infoText;
            }

            set
            {
                infoText = value;
                OnPropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// Stored as object and cast back on read, so only a FrameworkElement or null may be
        /// stored.
        /// </summary>
        public FrameworkElement TooltipElement
        {
            get
            {
                return (FrameworkElement)tooltipElement;
            }

            set
            {
                tooltipElement = value;
                OnPropertyChanged(nameof(TooltipElement));
            }
        }
        #endregion

        #region Methods
        private bool isDisposed;

        /// <summary>
        /// The flag makes repeat calls harmless: Shutdown runs only on the first one.
        /// </summary>
        public virtual void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;
                Shutdown();
            }
        }

        internal virtual void Shutdown()
        {

        }

        #region Icon
        /// <summary>
        /// Builds a new image from a pack URI on every read. A subclass UpsUsb that keeps the
        /// default HostType resolves to ".../Assets/UpsUsb.ico".
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/evdaro.NetworkOverview;component/Assets/" + HostType + ".ico");
            }
        }

        public virtual string HostType => GetType().Name;
        #endregion


        internal virtual void ChangeContextMenu(ContextMenu contextMenu)
        {
        }

        /// <summary>
        /// Clears nothing itself; it only raises change notifications by name, so bindings to
        /// StatisticsText and StatisticsDetailsText read those values again.
        /// </summary>
        internal void ResetStatistics()
        {
            OnPropertyChanged("StatisticsText");
            OnPropertyChanged("StatisticsDetailsText");
        }
        #endregion
    }

    [TypeConverter(typeof(ExpandableConverter<ServiceSettings>))]
    public class ServiceSettings : BindableBase
    {
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                // An empty property name tells WPF that every property changed, so Description,
                // which is derived from Name, refreshes too.
                OnPropertyChanged("");
            }
        }
        private string name = "";

        public ServiceSettings()
        {
        }

        public virtual string Description => Name;
    }
}
