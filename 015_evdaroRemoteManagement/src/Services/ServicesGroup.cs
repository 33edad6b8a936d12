/*
 * ServicesGroup is a tree of groups and services that mirrors a ServicesGroupSettings tree one
 * node for one node. The constructor builds it recursively from the settings. Add and Remove
 * change the settings lists and the live collections in step, then notify
 * Program.ServicesDispatcher. Dispose and ResetStatistics recurse over child groups and services.
 */
using evdaro.Application;
using evdaro.Assorted;
using evdaro.Settings;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace evdaro.RemoteManagement.Services
{
    public class ServicesGroup : IDisposable
    {
        private bool isDisposed;
        public ServicesGroup Parent { get; set; }
        public ServicesGroupSettings Settings { get; set; }
        public ObservableCollection<ServicesGroup> Groups { get; set; }
        public ObservableCollection<Service> Services { get; set; }
        public ServicesGroup(ServicesGroup parent, ServicesGroupSettings settings)
        {
            Parent = parent;
            Settings = settings;

            Services = new ObservableCollection<Service>();
            // Picks the concrete Service by settings type, testing UpsSettings before
            // UpsUsbSettings. Any other type throws NotSupportedException and stops the whole tree
            // from being built.
            foreach (var s in settings.Services)
            {
                Service service;
                if (s is UpsSettings)
                    service = new UpsSerial(this, s as UpsSettings);
                else if (s is UpsUsbSettings)
                    service = new UpsUsb(this, s as UpsUsbSettings);
                else
                    throw new NotSupportedException();                
                Services.Add(service);
            }

            Groups = new ObservableCollection<ServicesGroup>();
            // Child groups are built after this group's services, each with this group as parent.
            foreach (var g in settings.Groups)
            {
                var group = new ServicesGroup(this, g);
                Groups.Add(group);
            }
        }

        public void Add(Service service)
        {
            // Detaches the service from its current group first, so adding never leaves it listed
            // in two groups; it is not disposed, so it keeps running in its new group.
            service.Parent.Settings.Services.Remove(service.Settings);
            service.Parent.Services.Remove(service);

            // Appended at the end of both lists, so their order stays the same.
            Settings.Services.Add(service.Settings);
            Services.Add(service);
            service.Parent = this;

            Program.ServicesDispatcher.OnChanged();
        }

        /// <summary>
        /// group.Remove detaches the group from its old parent and raises Changed itself, so one
        /// move raises Changed twice.
        /// </summary>
        internal void Add(ServicesGroup group)
        {
            group.Remove();

            Settings.Groups.Add(group.Settings);
            Groups.Add(group);
            group.Parent = this;

            Program.ServicesDispatcher.OnChanged();
        }

        /// <summary>
        /// Detaches without disposing, so the group and its services keep running. Parent is left
        /// pointing at the old group until Add sets it again.
        /// </summary>
        internal void Remove()
        {
            if (Parent != null)
            {
                Parent.Settings.Groups.Remove(Settings);
                Parent.Groups.Remove(this);
            }

            Program.ServicesDispatcher.OnChanged();
        }

        /// <summary>
        /// Runs once: child groups are disposed depth-first, then this group's services.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;

                foreach (var group in Groups)
                    group.Dispose();
                foreach (var host in Services)
                    host.Dispose();
            }
        }

        internal void ResetStatistics()
        {
            foreach (var group in Groups)
                group.ResetStatistics();
            foreach (var host in Services)
                host.ResetStatistics();
        }
    }

    [TypeConverter(typeof(ExpandableConverter<ServicesGroupSettings>))]
    public class ServicesGroupSettings
    {
        public string Name { get; set; }
        public System.Collections.Generic.List<ServicesGroupSettings> Groups { get; set; }

        /// <summary>
        /// Declares both element types to XmlSerializer so the derived settings in Services can be
        /// written and read back. These are the same two types the ServicesGroup constructor maps.
        /// </summary>
        [XmlArrayItem(typeof(UpsSettings))]
        [XmlArrayItem(typeof(UpsUsbSettings))]
        public System.Collections.Generic.List<ServiceSettings> Services { get; set; }

        /// <summary>
        /// Both lists start empty and non-null, so the constructor loops in ServicesGroup never see
        /// null for a default-constructed instance.
        /// </summary>
        public ServicesGroupSettings()
        {
            Name = "";
            Groups = new System.Collections.Generic.List<ServicesGroupSettings>();
            Services = new System.Collections.Generic.List<ServiceSettings>();
        }
    }
}
