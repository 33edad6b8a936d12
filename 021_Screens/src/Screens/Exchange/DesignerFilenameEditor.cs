/*
 * Sets the file picker's filter so it lists only files whose names end in "Designer.exe".
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Screens.Exchange
{
  public class DesignerFilenameEditor : FileNameEditor
  {
    protected override void InitializeDialog(OpenFileDialog openFileDialog)
    {
      base.InitializeDialog(openFileDialog);

      openFileDialog.Filter = "Designer (*Designer.exe)|*Designer.exe";
    }
  }
}
