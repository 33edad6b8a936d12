using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// PropertyGrid editor for a Font value, opening a FontDialog.
    /// </summary>
    public class FontEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FontDialog dialog = new FontDialog())
            {
                if (value is Font)
                    dialog.Font = (Font)value;
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.Font;
            }
            return value;
        }
    }

    /// <summary>
    /// PropertyGrid editor for an image file name (string), opening an OpenFileDialog.
    /// </summary>
    public class ImageFileNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.emf;*.wmf|All files|*.*";
                dialog.FileName = value as string ?? "";
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.FileName;
            }
            return value;
        }
    }

    /// <summary>
    /// PropertyGrid editor for a directory path (string), opening a FolderBrowserDialog.
    /// </summary>
    public class PathEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = value as string ?? "";
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.SelectedPath;
            }
            return value;
        }
    }
}
