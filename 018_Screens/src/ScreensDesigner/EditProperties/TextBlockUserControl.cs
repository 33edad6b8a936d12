/*
 * Code-behind whose constructor only loads the control's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace ScreensDesigner.EditProperties
{
    /// <summary>
    /// Interaction logic for TextBlockUserControl.xaml
    /// </summary>
    public partial class TextBlockUserControl : UserControl
    {
        public TextBlockUserControl()
        {
            InitializeComponent();
        }
    }
}
