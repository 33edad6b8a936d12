/*
 * Shows a status image in the place of a busy indicator. ShowBusyIcon loads the rotating image and
 * makes the control visible, and HideIcon collapses it. The other Show methods only swap the
 * image, so they rely on the control already being visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuariRex
{
	public partial class ProcessingIconControl : UserControl
	{
		public ProcessingIconControl()
		{
			InitializeComponent();
		}
		
		internal void ShowBusyIcon()
		{
			ImageControl.Source = ImageLoader.LoadBitmapImage (new Uri ("Resources/RotationButton.gif", UriKind.Relative));
			Visibility = System.Windows.Visibility.Visible;
		}
		
		internal void HideIcon()
		{
			Visibility = System.Windows.Visibility.Collapsed;
		}
		
		internal void ShowOkIcon()
		{
			ImageControl.Source = ImageLoader.LoadBitmapImage (new Uri ("Resources/OkButton.png", UriKind.Relative));
		}

		internal void ShowWarningIcon()
		{
			ImageControl.Source = ImageLoader.LoadBitmapImage (new Uri ("Resources/Error.png", UriKind.Relative));
		}		
		
		internal void ShowErrorIcon()
		{
			ImageControl.Source = ImageLoader.LoadBitmapImage (new Uri ("Resources/Help.png", UriKind.Relative));
		}
	}
}
