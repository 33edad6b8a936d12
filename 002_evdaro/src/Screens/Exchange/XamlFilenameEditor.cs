/*
 * Property-grid file picker limited to .xaml layout files.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Screens.Exchange
{
	public class XamlFilenameEditor : FileNameEditor
	{
		protected override void InitializeDialog(OpenFileDialog openFileDialog)
		{
			base.InitializeDialog(openFileDialog);
			openFileDialog.Filter = "Layout (*.xaml)|*.xaml";
		}
	}
}
