/*
 * Hosts a layout's content panel for visual editing. The constructors get a DesignLayout, either
 * from a XAML file or by wrapping an existing Canvas, and make it the DataContext.
 * PrepareContentPanel and DecorateElements then make the panel visible and attach mouse handlers
 * to each Canvas child. Mouse down on a child selects it in Layout.SelectedElement and captures
 * the mouse. Later moves drag the child, or resize it while left Shift is held, until mouse up
 * clears selectedElement. Edits go through AddElement, RemoveElement and the up/down handlers,
 * which keep ContentPanel.Children and Layout.Elements in the same order and set Layout.HasChanges
 * for the closing prompt.
 */
namespace Screens.Designer.Layout {
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Documents;
	using System.Windows.Shapes;
	using evdaro.Assorted;
	using evdaro.Settings;
	using evdaro.Wpf;
	using System.Windows.Media.Effects;
	using System.Windows.Input;

	public partial class DesignWindow : Window {
		DesignLayout _layout;
		DesignLayout Layout { get { return this._layout; } set { this._layout = value; } }

		/// <summary>
		/// The panel whose children are edited: either XamlContent itself or the first Panel found
		/// in its visual tree, so it can be null when neither exists.
		/// </summary>
		Panel ContentPanel;
		/// <summary>
		/// The panel's visibility from before editing; WindowClosing puts it back, since
		/// PrepareContentPanel forces the panel visible.
		/// </summary>
		Visibility ContentPanelVisibility;
		/// <summary>
		/// Last pointer position, read with GetPosition(null); each drag step moves the element by
		/// the difference from here and then overwrites it.
		/// </summary>
		Point from;
		/// <summary>
		/// The element being dragged; it is non-null only between OnMouseDown and OnMouseUp.
		/// </summary>
		FrameworkElement selectedElement;

		public DesignWindow( string xamlfilename, WindowPositionSettings windowPosition = null ) : this( new DesignLayout( xamlfilename, 240, 80 ), windowPosition ) { }
		public DesignWindow( DesignLayout layout, WindowPositionSettings windowPosition = null) {

			InitializeComponent();

			this.Title = System.IO.Path.GetFileName( layout.Filename ) + " - Layout Designer";
			this.FilenameTextBlock.Text = layout.Filename;
			if( windowPosition != null ) new WindowPosition( windowPosition, this );

			this.Layout = layout;

			this.DataContext = this.Layout;

			// Falls back to a depth-first search of XamlContent's visual tree when the content is
			// not itself a Panel; a null result is tolerated by PrepareContentPanel.
			this.ContentPanel = this.Layout.XamlContent as Panel ?? FindVisualChild<Panel>( this.Layout.XamlContent );

			this.PrepareContentPanel();
			this.DecorateElements();

		}

		/// <summary>
		/// Edits a live panel without a file, so the menu and toolbar are hidden; any panel that is
		/// not a Canvas is rejected with NotSupportedException.
		/// </summary>
		public DesignWindow( Panel panel ) {
			
			InitializeComponent();

			this.Title = ( !String.IsNullOrWhiteSpace( panel.Name ) ? panel.Name : panel.GetType().Name ) + " - Layout Designer";
			this.Menu.Visibility = System.Windows.Visibility.Collapsed;
			this.ToolBar.Visibility = System.Windows.Visibility.Collapsed;
			this.ContentPanel = panel;

			if( panel is Canvas == false ) {
				throw new NotSupportedException();
			}

			this.Layout = new DesignLayout( (Canvas)panel );
			// DecorateElements re-reads XamlContent, so this assignment lets it find this same
			// panel again.
			this.Layout.XamlContent = this.ContentPanel;
			this.DataContext = this.Layout;

			this.PrepareContentPanel();
			this.DecorateElements();

		}

		// 作業スペースの準備
		void PrepareContentPanel() {

			// With no panel there is nothing to show or recolor.
			if( this.ContentPanel == null ) return;

			// 編集中は要素を表示する
			this.ContentPanelVisibility = this.ContentPanel.Visibility;
			if( this.ContentPanel.Visibility != Visibility.Visible ) this.ContentPanel.Visibility = Visibility.Visible;

			// Only a panel without its own background gets a darker work area: white gradient
			// stops become black at alpha 200, and transparent stops become opaque black.
			if( this.ContentPanel.Background == null ) {

				// 作業スペースの背景色を暗くする
				( from stop in this.GradientBrush.GradientStops where ( stop.Color == Colors.White ) select stop ).ToList().ForEach( stop => stop.Color = Color.FromArgb( 200, 0, 0, 0 ) );

				( from stop in this.GradientBrush.GradientStops where ( stop.Color == Colors.Transparent ) select stop ).ToList().ForEach( stop => stop.Color = Colors.Black );

			}

		}

		/// <summary>
		/// ContentPanel is resolved again from Layout.XamlContent on every call, so after Save
		/// reloads the layout, handlers go on whatever content XamlContent holds now. Only Canvas
		/// children are decorated, so dragging works only on a Canvas.
		/// </summary>
		private void DecorateElements() {

			this.ContentPanel = this.Layout.XamlContent as Panel;
			if( this.ContentPanel == null ) this.ContentPanel = FindVisualChild<Panel>( this.Layout.XamlContent );
			if( this.ContentPanel is Canvas == false ) return;

			// 初期化
			this.ContentPanel.IsMouseDirectlyOverChanged += this.OnContentPanelMouseDirectlyOverChanged;
			// Every child must be a FrameworkElement, otherwise the loop's cast throws.
			foreach( FrameworkElement element in ( this.ContentPanel as Canvas ).Children ) {
				// 装飾
				this.AddPanelContainer( element );
			}

		}

		private void WindowClosing( object sender, System.ComponentModel.CancelEventArgs e ) {

			// The prompt appears only for file layouts with unsaved changes. Cancel keeps the
			// window open; Yes reloads the layout, dropping the edits; No closes and keeps them in
			// memory.
			if( this.Layout.IsFileLayout && this.Layout.HasChanges ) {
				var answer = MessageBox.Show( "編集を止めて、保存せずにウィンドウを閉じますか？", "LayoutDesigner", MessageBoxButton.YesNoCancel, MessageBoxImage.Question );
				if( answer == MessageBoxResult.Cancel ) { e.Cancel = true; return; }
				if( answer == MessageBoxResult.Yes ) { this.ContentPanel.Visibility = this.ContentPanelVisibility; this.Layout.Reload(); }
			}

			// Reached on every path that does not cancel, so the panel always gets its pre-editing
			// visibility back.
			this.ContentPanel.Visibility = this.ContentPanelVisibility;

		}

		private void WindowClosed( object sender, EventArgs e ) {

			// 選択中のElementのPropertyGridが閉じなかったので
			this.ContentControl.Content = null;

			// Mirrors DecorateElements: only Canvas children had handlers attached, so only they
			// are detached.
			if( this.ContentPanel is Canvas ) {
				this.ContentPanel.IsMouseDirectlyOverChanged -= this.OnContentPanelMouseDirectlyOverChanged;
				foreach( FrameworkElement element in this.ContentPanel.Children.OfType<FrameworkElement>() ) {
					this.RemovePanelContainer( element );
				}
			}

		}

		private void MenuItemSaveAsClick( object sender, RoutedEventArgs e ) {
			var dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Filter = "XAMLファイル (*.xaml)|*.xaml";
			var result = dlg.ShowDialog();
			// ShowDialog returns a nullable bool; saving happens only when the user confirms a
			// file name.
			if( result == true ) this.Save( dlg.FileName );

		}

		private void MenuItemSaveClick( object sender, RoutedEventArgs e ) {
			this.Save( this.Layout.Filename );
		}

		/// <summary>
		/// After saving, the layout is reloaded from the file just written, and its new elements
		/// are decorated for editing.
		/// </summary>
		private void Save( string filename ) {
			// The name is assigned before Layout.Save so that the write goes to the chosen path.
			this.Layout.Filename = filename;
			this.Layout.Save();
			this.Layout.Reload();
			this.DecorateElements();
		}

		private void MenuItemSaveAndExitClick( object sender, RoutedEventArgs e ) {

			this.Save( this.Layout.Filename );
			this.Close();

		}

		private void MenuItemAddTextBlockClick( object sender, RoutedEventArgs e ) {

			// TextBlockを用意して
			var textBlock = new TextBlock();
			// Like every added element, the text block lands at (0,0) through AddElement's default
			// position.
			textBlock.Width = 96d;
			textBlock.Height = 24d;
			textBlock.Foreground = new SolidColorBrush( Colors.White );
			textBlock.Text = "Text";

			// ウィンドウに渡す
			this.AddElement( textBlock );

		}

		/// <summary>
		/// Each call adds another subscription for every handler; RemovePanelContainer undoes
		/// exactly one call.
		/// </summary>
		private void AddPanelContainer( FrameworkElement element ) {

			// EventHandlerを登録して
			element.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
			element.MouseRightButtonDown += this.OnMouseRightButtonDown;
			element.MouseRightButtonUp += this.OnMouseRightButtonUp;
			element.MouseDown += this.OnMouseDown;
			element.MouseUp += this.OnMouseUp;
			element.PreviewMouseMove += this.OnMouseLeftButtonDraging;
			element.IsMouseDirectlyOverChanged += this.OnDependencyPropertyChanged;

		}

		private void RemovePanelContainer( FrameworkElement element ) {

			element.PreviewMouseLeftButtonDown -= this.OnPreviewMouseLeftButtonDown;
			element.MouseRightButtonDown -= this.OnMouseRightButtonDown;
			element.MouseRightButtonUp -= this.OnMouseRightButtonUp;
			element.MouseDown -= this.OnMouseDown;
			element.MouseUp -= this.OnMouseUp;
			element.PreviewMouseMove -= this.OnMouseLeftButtonDraging;
			element.IsMouseDirectlyOverChanged -= this.OnDependencyPropertyChanged;

		}

		private void OnDependencyPropertyChanged( object sender, DependencyPropertyChangedEventArgs e ) {

			var element = sender as FrameworkElement;

			// IsMouseDirectlyOver carries a bool, so the hover adorner is shown exactly while the
			// pointer is over this element itself.
			if( (bool)e.NewValue ) {
				element.AddAdorner( typeof( HoveredElementAdorner ) );
			} else {
				element.RemoveAdorner( typeof( HoveredElementAdorner ) );
			}

		}

		private void OnMouseRightButtonDown( object sender, MouseButtonEventArgs e ) {
		}

		private void OnMouseRightButtonUp( object sender, MouseButtonEventArgs e ) {
		}

		/// <summary>
		/// Handles any mouse button on a decorated element and starts a drag.
		/// </summary>
		private void OnMouseDown( object sender, MouseButtonEventArgs e ) {

			// 選択中の要素
			this.selectedElement = sender as FrameworkElement;

			// 選択した要素の情報を表示する
			var layout = this.Layout;
			// Finds the wrapper whose Element is the clicked control; it is null when the control
			// is not in Layout.Elements, which leaves nothing selected.
			var item = this.Layout.Elements.FirstOrDefault( x => x.Element == this.selectedElement );
			layout.SelectedElement = item;
			( this.ElementsTabItem.Parent as TabControl ).SelectedItem = this.ElementsTabItem;

			// Drag用に、初期位置のOffsetを切っておく
			this.from = e.GetPosition( null );
			// Capturing keeps move and up events coming to this element even when the pointer
			// leaves it during a fast drag.
			this.selectedElement.CaptureMouse();
			// シフトキーの押下に対応する
			this.Cursor = Keyboard.IsKeyDown( Key.LeftShift ) ? Cursors.SizeNWSE : Cursors.SizeAll;

		}

		/// <summary>
		/// Ends the drag started in OnMouseDown: releases capture, clears the drag target and
		/// restores the cursor.
		/// </summary>
		private void OnMouseUp( object sender, MouseButtonEventArgs e ) {

			( sender as FrameworkElement ).ReleaseMouseCapture();

			// 選択中の要素をリセットする
			this.selectedElement = null;

			this.Cursor = Cursors.Arrow;

		}

		/// <summary>
		/// Runs for every preview move, but acts only during a drag with the left button held.
		/// </summary>
		private void OnMouseLeftButtonDraging( object sender, MouseEventArgs e ) {

			FrameworkElement element = this.selectedElement;
			if( element != null ) {

				if( e.LeftButton == MouseButtonState.Pressed ) {

					// 現在の位置、Drag元との差分を求めて、Elementも移動させる(シフトキーを押下するとサイズ変更になる)
					var to = e.GetPosition( null );
					// Example: from (100,50) and to (110,45) give delta (-10,5). Moving sets Left
					// +10 and Top -5, while resizing adds 10 to Width and takes 5 from Height.
					var delta = this.from - to;
					// Shift is read on every move, so the mode can switch in the middle of a drag
					// whatever cursor was set at mouse down.
					if( Keyboard.IsKeyDown( Key.LeftShift ) ) {
						// Size is clamped at zero so that shrinking past the edge never gives a
						// negative Width or Height.
						element.Width = Math.Max( 0d, element.Width - delta.X );
						element.Height = Math.Max( 0d, element.Height - delta.Y );
					} else if( this.ContentPanel is Canvas ) {
						Canvas.SetLeft( element, Canvas.GetLeft( element ) - delta.X );
						Canvas.SetTop( element, Canvas.GetTop( element ) - delta.Y );
						this.MarkAsModified();
					}

					// 初期位置を更新する
					this.from = to;

				}

			}

		}

		/// <summary>
		/// Marks the layout as modified as soon as a left press reaches a decorated element, before
		/// OnMouseDown runs.
		/// </summary>
		private void OnPreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {

			var frameworkElement = sender as FrameworkElement;
			this.UpdateSelectedElementIndex( frameworkElement );

		}

		/// <summary>
		/// Opens the button's context menu on a plain left click.
		/// </summary>
		private void OnAddButtonClick( object sender, RoutedEventArgs e ) {

			( sender as Button ).ContextMenu.IsOpen = true;

		}

		/// <summary>
		/// The first descendant of the given type, searched depth first; null when there is none.
		/// </summary>
		static T FindVisualChild<T>( DependencyObject parent ) where T : DependencyObject {
			// A null parent ends the loop at once and returns null. Each child is tested before
			// its subtree is searched, giving a depth-first pre-order match.
			for( int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount( parent ); i++ ) {
				var child = VisualTreeHelper.GetChild( parent, i );
				var found = child as T ?? FindVisualChild<T>( child );
				if( found != null ) return found;
			}
			return null;
		}

		private void OnContentPanelMouseDirectlyOverChanged( object sender, DependencyPropertyChangedEventArgs e ) {
		}

		/// <summary>
		/// HasChanges is set only here, and WindowClosing reads it to decide whether to prompt.
		/// </summary>
		private void MarkAsModified() {

			this.Layout.HasChanges = true;

		}

		/// <summary>
		/// The element is appended to both Children and Layout.Elements, so the two collections
		/// keep matching indices. The up/down handlers rely on this.
		/// </summary>
		private void AddElement( FrameworkElement element, int left = 0, int top = 0 ) {

			Canvas.SetLeft( element, left );
			Canvas.SetTop( element, top );
			this.AddPanelContainer( element );
			this.ContentPanel.Children.Add( element );
			var item = new ElementWrapper( element );
			this.Layout.Elements.Add( item );
			// The new element becomes the selection straight away.
			this.Layout.SelectedElement = item;
			this.MarkAsModified();
		}

		private void MenuItemAddImageClick( object sender, RoutedEventArgs e ) {

			var image = new System.Windows.Controls.Image();
			image.Width = 20;
			image.Height = 20;
			// Only this handler places its element away from the origin, at (10,10).
			this.AddElement( image, 10, 10 );

		}

		private void MenuItemAddTextElementClick( object sender, RoutedEventArgs e ) {

			var textBlock = new Screens.Exchange.UserControls.TextElement();
			textBlock.Width = 80d;
			textBlock.Height = 20d;
			textBlock.Foreground = new SolidColorBrush( Colors.White );
			textBlock.Text = "Text";

			this.AddElement( textBlock );

		}

		private void MenuItemAddClockElementClick( object sender, RoutedEventArgs e ) {

			var clock = new Screens.Exchange.UserControls.ClockElement();

			clock.Width = 80d;
			clock.Height = 20d;
			clock.Foreground = new SolidColorBrush( Colors.White );
			this.AddElement( clock );

		}

		private void MenuItemAddSlideElementClick( object sender, RoutedEventArgs e ) {

			var subpanel = new Screens.Exchange.UserControls.SlideshowElement();
			subpanel.Width = 100d;
			subpanel.Height = 100d;

			this.AddElement( subpanel );

		}

		/// <summary>
		/// Acts on ElementsListBox's selection, not on selectedElement, which is null outside a
		/// drag.
		/// </summary>
		private void MenuItemDuplicateClick( object sender, RoutedEventArgs e ) {

			var current = this.ElementsListBox.SelectedItem as ElementWrapper;
			if( current != null ) this.UpdateSelectedElementIndex( current.Element );

		}

		private void UpdateSelectedElementIndex( FrameworkElement element ) {

			this.MarkAsModified();

		}

		private void MenuItemAddScrollingTextElementClick( object sender, RoutedEventArgs e ) {

			var scrollingText = new Screens.Exchange.UserControls.ScrollingTextElement();
			scrollingText.Width = 100d;
			scrollingText.Height = 20d;
			scrollingText.ScrollMode = Screens.Exchange.UserControls.ScrollingTextElement.ScrollModes.Horizontal;
			scrollingText.Text = "Text";
			scrollingText.Foreground = new SolidColorBrush( Colors.White );

			this.AddElement( scrollingText );

		}

		private void MenuItemAddTargetTimeElementClick( object sender, RoutedEventArgs e ) {

			var targetTime = new Screens.Exchange.UserControls.TargetTimeElement();
			targetTime.Width = 100d;
			targetTime.Height = 20d;
			// The target is set 80 seconds ahead of the moment the element is added.
			targetTime.TargetTime = DateTime.Now.AddSeconds( 80d );
			targetTime.Foreground = new SolidColorBrush( Colors.White );

			this.AddElement( targetTime );

		}

		private void MenuItemAddRectangleClick( object sender, RoutedEventArgs e ) {

			var rectangle = new Rectangle();
			rectangle.Width = 40d;
			rectangle.Height = 20d;
			rectangle.Fill = new SolidColorBrush( Colors.White );

			this.AddElement( rectangle );

		}

		private void MenuItemAddVideoElementClick( object sender, RoutedEventArgs e ) {

			var video = new Screens.Exchange.UserControls.VideoElement();
			video.Width = 40d;
			video.Height = 20d;

			this.AddElement( video );

		}

		private void MenuItemAddWebBrowserClick( object sender, RoutedEventArgs e ) {

			var browser = new WebBrowser();
			browser.Width = 40d;
			browser.Height = 20d;
			browser.Source = new Uri( "https://start.example/" );

			this.AddElement( browser );

		}

		private void MenuItemAddStopwatchElementClick( object sender, RoutedEventArgs e ) {

			var stopwatch = new Screens.Exchange.UserControls.StopwatchElement();
			stopwatch.Width = 40d;
			stopwatch.Height = 20d;

			this.AddElement( stopwatch );

		}

		private void MenuItemAddListElementClick( object sender, RoutedEventArgs e ) {

			var list = new Screens.Exchange.UserControls.List();
			// The width is a quarter of the layout's width.
			list.Width = this.Layout.Width / 4f;
			list.Height = 50d;
			// The item template is parsed at run time: a DataTemplate that shows each item as a
			// TextBlock bound to the item itself.
			list.ItemTemplate = (DataTemplate)System.Windows.Markup.XamlReader.Parse( "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"{Binding}\" /></DataTemplate>" );

			this.AddElement( list );

		}

		private void OnElementsListBoxItemMouseDoubleClick( object sender, MouseButtonEventArgs e ) {

			var current = this.ElementsListBox.SelectedItem as ElementWrapper;
			if( current != null ) this.UpdateSelectedElementIndex( current.Element );

		}

		private void MenuItemDeleteClick( object sender, RoutedEventArgs e ) {

			var current = this.ElementsListBox.SelectedItem as ElementWrapper;
			if( current != null ) this.RemoveElement( current );

		}

		private void OnDeleteElementByPressingDeleteKey( object sender, KeyEventArgs e ) {

			var current = this.ElementsListBox.SelectedItem as ElementWrapper;
			// Only the Delete key removes an element, and only while an item is selected in the
			// list.
			if( current != null && e.Key == Key.Delete ) this.RemoveElement( current );

		}

		/// <summary>
		/// Removes the element from both the canvas and Layout.Elements, so their indices stay
		/// aligned.
		/// </summary>
		private void RemoveElement( ElementWrapper item ) {

			var element = item.Element;
			this.ContentPanel.Children.Remove( element );
			this.Layout.Elements.Remove( item );
			this.MarkAsModified();

		}

		private void OnGridLineVisibilityChanged( object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e ) {

			this.UpdateGridLineVisibilityBy( "Background", e.NewValue );

		}

		/// <summary>
		/// Sets the property by reflection, so any content type with a property of this name works.
		/// A null color sets a null brush, and an exception from the setter, such as a type
		/// mismatch, is ignored.
		/// </summary>
		private void UpdateGridLineVisibilityBy( String propertyName, Nullable<Color> mediaColor ) {

			var element = this.Layout.XamlContent;
			if( element != null ) {
				var brush = mediaColor == null ? null : new SolidColorBrush( mediaColor.Value );
				var pi = element.GetType().GetProperty( propertyName );
				if( pi != null ) try { pi.SetValue( element, brush ); }catch( Exception ) { }
			}

		}

		private void MenuItemUpElementsListBoxClick( object sender, RoutedEventArgs e ) {

			var currrnt = this.ElementsListBox.SelectedItem as ElementWrapper;
			if( currrnt != null ) {
				// The index from Children is reused in Layout.Elements, which assumes both hold
				// the same order. Example: index 2 moves to 1 in both; index 0 stays where it is.
				var index = this.ContentPanel.Children.IndexOf( currrnt.Element );
				if( index > 0 ) {
					this.ContentPanel.Children.RemoveAt( index );
					this.ContentPanel.Children.Insert( index - 1, currrnt.Element );
					this.Layout.Elements.Remove( currrnt );
					this.Layout.Elements.Insert( index - 1, currrnt );
				}
			}

		}

		private void MenuItemDownElementsListBoxClick( object sender, RoutedEventArgs e ) {

			var currrnt = this.ElementsListBox.SelectedItem as ElementWrapper;
			if( currrnt != null ) {
				var index = this.ContentPanel.Children.IndexOf( currrnt.Element );
				// Example: in five children, index 2 moves to 3, while the last, index 4, stays.
				if( index < this.ContentPanel.Children.Count - 1 ) {
					this.ContentPanel.Children.RemoveAt( index );
					this.ContentPanel.Children.Insert( index + 1, currrnt.Element );
					this.Layout.Elements.Remove( currrnt );
					this.Layout.Elements.Insert( index + 1, currrnt );
				}
			}

		}

		private void MenuItemMakeGridLineVisibilityClick( object sender, RoutedEventArgs e ) {

			// Turns the grid background gray; nothing here switches it back.
			this.DesignGrid.Background = new SolidColorBrush( Colors.Gray );

		}

		/// <summary>
		/// Adds an ImageElement of 40 by 20 at the origin.
		/// </summary>
		private void MenuItemAddImage_Click( object sender, RoutedEventArgs e ) {

			var image = new Screens.Exchange.UserControls.ImageElement();
			image.Width = 40;
			image.Height = 20;
			this.AddElement( image );

		}

    /// <summary>
    /// Adds an AnimatedGifElement of 40 by 20 at the origin through AddElement.
    /// </summary>
    private void MenuItemAddAnimatedGifClick( object sender, RoutedEventArgs e ) {
  
		var image = new Screens.Exchange.UserControls.AnimatedGifElement();
		image.Width = 40;
		image.Height = 20;
		this.AddElement( image );

    }

  }
}
