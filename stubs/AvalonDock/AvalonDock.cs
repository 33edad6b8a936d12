// Stand-in for AvalonDock 1.x (namespace AvalonDock): panes are shown as tabs of one TabControl, and the
// layout file keeps the names of the docked panes, in order.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace AvalonDock
{
    public class DeserializationCallbackEventArgs : EventArgs
    {
        public DeserializationCallbackEventArgs(string name) { Name = name; }
        public string Name { get; }
        /// <summary>Set by the handler to the pane to restore under Name.</summary>
        public ManagedContent Content { get; set; }
    }

    public delegate void DeserializationCallbackHandler(object sender, DeserializationCallbackEventArgs e);

    public class ManagedContent : ContentControl, INotifyPropertyChanged
    {
        string title;

        public string Title { get => title; set { title = value; RaisePropertyChanged(nameof(Title)); } }
        public bool IsCloseable { get; set; } = true;
        internal DockingManager Manager { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<CancelEventArgs> Closing;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Raises Closing and takes the pane out of its manager; force closes even when a handler cancels.</summary>
        public void Close(bool force)
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel && !force) return;
            Manager?.Remove(this);
        }
    }

    public class DockableContent : ManagedContent
    {
        public bool HideOnClose { get; set; } = true;
        public void Show(DockingManager manager) => manager.Dock(this);
        public void ShowAsDocument(DockingManager manager) => manager.Dock(this);
    }

    public class DockingManager : ContentControl
    {
        readonly TabControl tabs = new TabControl();

        public DockingManager() { Content = tabs; }

        public DeserializationCallbackHandler DeserializationCallback { get; set; }

        public IEnumerable<DockableContent> DockableContents => tabs.Items.Cast<TabItem>().Select(t => t.Content).OfType<DockableContent>().ToList();

        internal void Dock(ManagedContent content)
        {
            var item = tabs.Items.Cast<TabItem>().FirstOrDefault(t => t.Content == content);
            if (item == null)
            {
                item = new TabItem { Content = content };
                item.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(ManagedContent.Title)) { Source = content });
                tabs.Items.Add(item);
                content.Manager = this;
            }
            tabs.SelectedItem = item;
        }

        internal void Remove(ManagedContent content)
        {
            var item = tabs.Items.Cast<TabItem>().FirstOrDefault(t => t.Content == content);
            if (item == null) return;
            item.Content = null;
            tabs.Items.Remove(item);
            content.Manager = null;
        }

        public void SaveLayout(string fileName) =>
            new XElement("DockingManager", DockableContents.Select(c => new XElement("DockableContent", new XAttribute("Name", c.Name)))).Save(fileName);

        /// <summary>Docks the panes named in the file: a pane already docked by that name is kept, others come from DeserializationCallback.</summary>
        public void RestoreLayout(string fileName)
        {
            foreach (var element in XDocument.Load(fileName).Root.Elements("DockableContent"))
            {
                string name = (string)element.Attribute("Name");
                var content = DockableContents.FirstOrDefault(c => c.Name == name);
                if (content == null)
                {
                    var e = new DeserializationCallbackEventArgs(name);
                    DeserializationCallback?.Invoke(this, e);
                    content = e.Content as DockableContent;
                }
                content?.Show(this);
            }
        }
    }
}
