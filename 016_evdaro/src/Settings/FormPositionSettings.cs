/*
 * Serializable holder of a form's bounds and window state, with persistence on by default; its
 * type converter lets property grids expand it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace evdaro.Settings
{
    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<FormPositionSettings>))]
    public class FormPositionSettings
    {
        public bool PositionPersistanceEnabled { get; set; }
        public Rectangle Rectangle { get; set; }
        public FormWindowState State { get; set; }

        public FormPositionSettings()
        {
            PositionPersistanceEnabled = true;
        }
    }
}
