/*
 * Edits one layout bound through the DataContext: its file, its name and a list of property
 * settings. Preview connects the app's screen client. With a file name, it loads that layout,
 * applies each property and shows it. Without one, it sends each property straight to the client
 * with no layout. When opened, the drop-downs for file, element and property names are filled from
 * the client's render layouts on disk, narrowed first by the bound file and then by the row's
 * element name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Screens.Exchange.Packets;
using Screens;
using Screens.Exchange;

namespace ScreensClient.Layouts
{
	/// <summary>
	/// Interaction logic for LayoutControl.xaml
	/// </summary>
	public partial class LayoutControl : UserControl
	{
		/// <summary>
		/// Taken once in the constructor; it gives the handlers access to the settings lists and
		/// the screen client.
		/// </summary>
		private App mApp;

		public LayoutControl()
		{
			this.InitializeComponent();

			this.mApp = App.Current as App;
		}

		public LayoutPacket Layout
		{
			// Returns null when the DataContext is not a LayoutPacket.
			get { return this.DataContext as LayoutPacket; }
		}

		private void Preview( object sender, RoutedEventArgs e )
		{
			LayoutPacket lLayout = this.Layout;

			// The file name goes in as the name and LayoutName as the title, so an empty file name
			// takes the branch that sets properties without loading a layout.
			this.ShowLayout( lLayout.Filename, lLayout.LayoutName );
		}

		private void Delete( object sender, RoutedEventArgs e )
		{
			LayoutPacket lLayout = this.Layout;
			mApp.Settings.Layouts.Remove( lLayout );
		}

		private void ShowLayout( string name, string title = null )
		{
			LayoutPacket lLayout = this.Layout;

			// Connect runs before either branch, so both paths send through a connected client.
			mApp.ScreenClient.Connect();

			if ( !String.IsNullOrEmpty( name ) )
			{
				// A null title becomes an empty string before LoadLayout.
				ScreensClientLayout lScreensClientLayout = mApp.ScreenClient.LoadLayout( name, title ?? String.Empty );

				foreach ( SetPropertyPacket lProperty in lLayout.Properties )
				{
					// Properties are applied in collection order before Show, so the layout
					// appears with them already set.
					lScreensClientLayout.SetProperty( lProperty.ElementName, lProperty.PropertyName, lProperty.Value );
				}

				lScreensClientLayout.Show();
			}
			else
			{
				foreach ( SetPropertyPacket lProperty in lLayout.Properties )
				{
					mApp.ScreenClient.SetProperty( null, lProperty.ElementName, lProperty.PropertyName, lProperty.Value );
				}
			}
		}

		private void LayoutName_DropDownOpened( object sender, EventArgs e )
		{
			ComboBox lComboBox = sender as ComboBox;
			// The typed text is saved before the items are rebuilt and put back afterwards, so
			// opening the list keeps the current entry.
			string lName = lComboBox.Text;

			lComboBox.Items.Clear();

			foreach ( RenderLayoutOnDisk lRenderLayout in mApp.ScreenClient.AvailableRenderLayous.Layouts )
			{
				lComboBox.Items.Add( lRenderLayout.Filename );
			}

			lComboBox.Text = lName;
		}

		private void AddProperty( object sender, RoutedEventArgs e )
		{
			LayoutPacket lLayout = this.Layout;

			SetPropertyPacket lProperty = new SetPropertyPacket();

			lLayout.Properties.Add( lProperty );
		}

		private void RemoveProperty( object sender, RoutedEventArgs e )
		{
			LayoutPacket lLayout = this.Layout;

			SetPropertyPacket lProperty = ( sender as FrameworkElement ).DataContext as SetPropertyPacket;

			lLayout.Properties.Remove( lProperty );
		}

		private void ElementName_DropDownOpened( object sender, EventArgs e )
		{
			ComboBox lComboBox = sender as ComboBox;
			string lName = lComboBox.Text;

			// File names match ignoring case; with no match the list keeps its old items.
			RenderLayoutOnDisk lRenderLayout = mApp.ScreenClient.AvailableRenderLayous.Layouts.FirstOrDefault( e2 => String.Equals( e2.Filename, this.Layout.Filename, StringComparison.InvariantCultureIgnoreCase ) );
			if ( lRenderLayout == null ) return;

			lComboBox.Items.Clear();

			foreach ( RenderLayoutOnDiskElement lElement in lRenderLayout.Elements )
			{
				lComboBox.Items.Add( lElement.ElementName );
			}

			lComboBox.Text = lName;
		}

		private void PropertyName_DropDownOpened( object sender, EventArgs e )
		{
			LayoutControl that = this;

			ComboBox lComboBox = sender as ComboBox;
			SetPropertyPacket lSelected = lComboBox.DataContext as SetPropertyPacket;
			string name = lComboBox.Text;

			RenderLayoutOnDisk lRenderLayout = mApp.ScreenClient.AvailableRenderLayous.Layouts.FirstOrDefault( e2 => String.Equals( e2.Filename, that.Layout.Filename, StringComparison.InvariantCultureIgnoreCase ) );
			if ( lRenderLayout == null ) return;

			// Element names match case-sensitively, unlike the file names above.
			RenderLayoutOnDiskElement lElement = lRenderLayout.Elements.FirstOrDefault( e2 => String.Equals( e2.ElementName, lSelected.ElementName ) );
			if ( lElement == null ) return;

			lComboBox.Items.Clear();

			foreach ( RenderLayoutOnDiskProperty lProperty in lElement.Properties )
			{
				string lName = lProperty.PropertyName;

				lComboBox.Items.Add( lName );

				// A matching entry is selected; if none matches, the typed text is restored at the
				// end instead.
				if ( String.Equals( lName, name ) )
				{
					lComboBox.SelectedItem = lName;
				}
			}

			if ( lComboBox.SelectedItem == null )
			{
				lComboBox.Text = name;
			}
		}

		private void Refresh( object sender, RoutedEventArgs e )
		{
			LayoutPacket lLayout = this.Layout;
		}

		private void File_DragOver( object sender, DragEventArgs e )
		{
			UpdateDragEffects( e );
		}

		private void UpdateDragEffects( DragEventArgs e )
		{
			// Only file drops are accepted; for other data the effect is set to none.
			if ( !e.Data.GetDataPresent( DataFormats.FileDrop ) )
			{
				e.Effects = DragDropEffects.None;
			}
			else
			{
				e.Handled = true;
			}
		}

		private void File_Drop( object sender, DragEventArgs e )
		{
			TextBox lName = sender as TextBox;
			if ( !e.Data.GetDataPresent( DataFormats.FileDrop ) ) return;

			string[] lFiles = e.Data.GetData( DataFormats.FileDrop ) as string[];

			// One file fills the box with its path. With two files, say a and b, the array serves
			// as the format arguments and gives "Use b Instead of a_".
			if ( lFiles.Length == 1 )
			{
				lName.Text = lFiles[0];
			}
			else if ( lFiles.Length > 1 )
			{
				lName.Text = String.Format( "Use {1} Instead of {0}_", lFiles );
			}
		}

		private void File_DragEnter( object sender, DragEventArgs e )
		{
			UpdateDragEffects( e );
		}
	}
}
