using System;

namespace evdaro.Application.Docking
{
    /// <summary>
    /// The docking area of a program's main window: evdaro's DockingManager, showing the program's
    /// panes (Docking.Window) by type and keeping their layout in a file.
    /// </summary>
    public class DockingManager : evdaro.Wpf.DockingManager
    {
        public new void Show(string serializationFilename, params Type[] types)
        {
            base.Show(serializationFilename, types);
        }
    }
}
