/*
 * Hosts a set of WindowBase panes on an AvalonDock surface and persists their arrangement to a
 * layout file. A Show overload first closes whatever is open (saving its layout), records the file
 * name, then restores the saved layout and adopts the restored contents into Panes. The type-based
 * overload then creates any listed pane the layout lacked. Pane lookup relies on each pane's Name,
 * which WindowBase defaults to its class name, so the layout callback and CheckPaneExists find
 * panes by type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AvalonDock;
using evdaro.ExceptionHandling;

namespace evdaro.Wpf;

public class DockingManager : AvalonDock.DockingManager
{
    /// <summary>
    /// Shared with WindowBase, so the manager and every pane built from WindowBase start with the
    /// same white background.
    /// </summary>
    public static Brush EmbeddedBackground = new SolidColorBrush(Colors.White);

    protected string serializationFilename;

    public List<WindowBase> Panes =
        new();

    public DockingManager()
    {
        Background = EmbeddedBackground;
    }

    protected void Show(string serializationFilename,
        DeserializationCallbackHandler deserializationCallback)
    {
        Close();

        this.serializationFilename = serializationFilename;
        DeserializationCallback = deserializationCallback;

        try
        {
            // A missing layout file is swallowed quietly and leaves Panes as Close left it, which
            // is empty.
            RestoreLayout(serializationFilename);
            Panes.AddRange(DockableContents.Cast<WindowBase>());
        }
        catch (FileNotFoundException)
        {
        }
        catch (Exception)
        {
        }
    }

    protected void Show(string serializationFilename,
        params Type[] types)
    {
        Close();

        this.serializationFilename = serializationFilename;
        // Rebuilds each saved entry by matching its name to a type's simple name. For example, an
        // entry named "LogWindow" gets a new instance of the type named LogWindow, and an entry
        // matching no type gets no content.
        DeserializationCallback = (sender,
            e) =>
        {
            foreach (var type in types)
                if (type.Name == e.Name)
                    e.Content = Activator.CreateInstance(type) as ManagedContent;
        };

        try
        {
            RestoreLayout(serializationFilename);
            Panes.AddRange(DockableContents.Cast<WindowBase>());
        }
        catch (FileNotFoundException)
        {
        }
        catch (Exception exception)
        {
            ExceptionHandlerVista.ShowException(exception, true);
        }

        // Runs even when restoring failed or found no file, so each requested type ends up with a
        // pane.
        foreach (var type in types) CheckPaneExists(type);
    }

    protected void Show(WindowBase window)
    {
        Close();
        Add(window);
    }

    public void Add(WindowBase window)
    {
        Panes.Add(window);
        window.ShowAsDocument(this);
    }

    public void Close()
    {
        // The layout is saved before the panes are closed and cleared, while they are still
        // docked.
        if (!string.IsNullOrEmpty(serializationFilename)) SaveLayout(serializationFilename);
        serializationFilename = null;
        foreach (var pane in Panes) pane.Close(true);
        Panes.Clear();
    }

    protected void CheckPaneExists(string persistenceName,
        Type type)
    {
        var pane = Panes.FirstOrDefault(p => p.Name == persistenceName);
        if (pane == null)
        {
            pane = Activator.CreateInstance(type) as WindowBase;
            pane.Name = persistenceName;
            Panes.Add(pane);
            pane.Show(this);
        }
    }

    protected delegate WindowBase CreateNewDelegate();

    protected void CheckPaneExists(string persistenceName,
        CreateNewDelegate createAction)
    {
        var pane = Panes.FirstOrDefault(p => p.Name == persistenceName);
        if (pane == null)
        {
            pane = createAction();
            pane.Name = persistenceName;
            Panes.Add(pane);
            pane.Show(this);
        }
    }

    protected void CheckPaneExists(Type type)
    {
        // Matches on the type name because WindowBase sets Name to its class name, so no rename is
        // needed here.
        var pane = Panes.FirstOrDefault(p => p.Name == type.Name);
        if (pane == null)
        {
            pane = Activator.CreateInstance(type) as WindowBase;
            Panes.Add(pane);
            pane.Show(this);
        }
    }

    public void SaveLayout()
    {
        // Throws after Close or Show(window), since both leave no file name set.
        if (string.IsNullOrEmpty(serializationFilename)) throw new ArgumentException();

        SaveLayout(serializationFilename);
    }
}
