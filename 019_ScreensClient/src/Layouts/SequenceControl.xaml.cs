using ScreensClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Screens.Exchange.Packets;
using System.Collections.ObjectModel;

namespace ScreensClient.Layouts
{
	/// <summary>
	/// Interaction logic for SequenceControl.xaml
	/// </summary>
	public partial class SequenceControl : UserControl
	{
		private App mApp;

		public SequenceControl()
		{
			this.InitializeComponent();

			this.mApp = App.Current as App;
		}

		public SequencePacket Sequence
		{
			get { return this.DataContext as SequencePacket; }
		}

		private void Preview( object sender, RoutedEventArgs e )
		{
			SequencePacket lSequence = this.Sequence;

			this.PreviewSequence( lSequence );
		}

		private void Delete( object sender, RoutedEventArgs e )
		{
			SequencePacket lSequence = this.Sequence;
			mApp.Settings.Sequences.Remove( lSequence );
		}

		private void PreviewSequence( SequencePacket pSequence )
		{
			// The preview gets a new packet, so filling in names and properties does not change
			// the edited sequence.
			SequencePacket lSequence = new SequencePacket();

			lSequence.SequenceName = pSequence.SequenceName;

			foreach ( SequenceLayout lLayout in pSequence.Layouts )
			{
				SequenceLayout lNewLayout = new SequenceLayout();

				lNewLayout.SecondsElapsed = lLayout.SecondsElapsed;
				lNewLayout.CountFinished = lLayout.CountFinished;
				lNewLayout.LayoutName = lLayout.LayoutName;

				// Each entry is resolved to a layout of the settings by its name, ignoring case. Entries with
				// no match are left out of the preview rather than sent without a name.
				LayoutPacket lPacket = this.mApp.Settings.Layouts.FirstOrDefault( e => String.Equals( e.LayoutName, lLayout.LayoutName, StringComparison.InvariantCultureIgnoreCase ) );
				if ( lPacket != null )
				{
					lNewLayout.Filename = lPacket.Filename;
					// The properties are copied into a new collection, so the preview does not share the
					// layout's collection.
					lNewLayout.Properties = new ObservableCollection<SetPropertyPacket>( lPacket.Properties );

					lSequence.Layouts.Add( lNewLayout );
				}
			}

			this.mApp.ScreenClient.Send( lSequence );
		}

		private void AddLayout( object sender, RoutedEventArgs e )
		{
			SequencePacket lSequence = this.Sequence;
			lSequence.Layouts.Add( new SequenceLayout() );
		}

		private void RemoveLayout( object sender, RoutedEventArgs e )
		{
			SequencePacket lSequence = this.Sequence;

			SequenceLayout lSource = ( sender as FrameworkElement ).DataContext as SequenceLayout;
			ObservableCollection<SequenceLayout> lLayouts = lSequence.Layouts;

			lLayouts.Remove( lSource );
		}
	}
}
