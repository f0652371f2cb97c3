/*
 * Shows the active track's waveform with a slice overlay, a play line and an info line. Slices are
 * fractions from 0 to 1 of the wave length, multiplied by the waveform's pixel width to place
 * them. Mouse gestures on the overlay insert, delete, drag or play slices, and the wheel zooms.
 * Each change rebuilds the overlay through CreateSliceVisuals. SetEditor must run before Pattern
 * or Track is assigned, because those setters fetch the waveform through editor.cb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sikaloops.GUI
{
	public partial class WaveView : UserControl
	{
		internal Editor editor;
		Pattern pattern;
		Track track;
		public Pattern Pattern
		{
			set
			{
				pattern = value;
				if( pattern != null )
					Track = pattern.ActiveTrack;
				else
					Track = null;
			}
		}
		public Track Track
		{
			set
			{
				// Unsubscribing the old track first keeps its events from redrawing this view
				// after a switch.
				if( track != null )
				{
					track.WaveChangedEvent		-= track_WaveChangedEvent;
					track.SlicesChangedEvent	-= track_SlicesChangedEvent;
				}
				track = value;
				if( track != null )
				{
					Waveform = editor.cb.GetWaveform( track.WaveIndex );
					track.WaveChangedEvent		+= track_WaveChangedEvent;
					track.SlicesChangedEvent	+= track_SlicesChangedEvent;
				}
				else
					Waveform = null;
				// Runs even for a null track, so the old overlay is cleared.
				CreateSliceVisuals();
			}
		}
		void track_SlicesChangedEvent( Track t )
		{
			CreateSliceVisuals();
		}
		void track_WaveChangedEvent( Track t )
		{
			// Reads the field track, not the argument, so it follows whatever track is current.
			Waveform = editor.cb.GetWaveform( track.WaveIndex );
			CreateSliceVisuals();
		}

		public WaveView()
		{
			InitializeComponent();
			
			PreviewMouseLeftButtonDown			+= WaveView_PreviewMouseLeftButtonDown;
			PreviewMouseDoubleClick				+= WaveView_PreviewMouseDoubleClick;
			PreviewMouseWheel					+= WaveView_PreviewMouseWheel;

			sv.ScrollChanged					+= sv_ScrollChanged;

			waveformCtrl.SizeChanged			+= new SizeChangedEventHandler(waveformCtrl_SizeChanged);

			KeyDown								+= WaveView_KeyDown;
			GotFocus							+= WaveView_GotFocus;
			LostFocus							+= WaveView_LostFocus;
		}

		void WaveView_LostFocus( object sender, RoutedEventArgs e )
		{
		}

		void WaveView_GotFocus( object sender, RoutedEventArgs e )
		{
		}

		/// <summary>
		/// Keeps the play line and slice overlays at the viewport height, then rebuilds the slices
		/// for the new size.
		/// </summary>
		void waveformCtrl_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			playLine.Y2				=	waveformCtrl.ViewportHeight;
			foreach( FrameworkElement fe in sliceOverlay.Children )
			{
				if( fe is SliceVisual )
					(fe as SliceVisual).Height = waveformCtrl.ViewportHeight;
			}
			CreateSliceVisuals();
		}

		/// <summary>
		/// Shifts a canvas left by the scroll offset so its content lines up with the scrolled
		/// waveform. An existing TranslateTransform is reused rather than replaced.
		/// </summary>
		void ScrollOverlay( Canvas c )
		{
			if( !(c.RenderTransform is TranslateTransform) )
				c.RenderTransform = new TranslateTransform();
			(c.RenderTransform as TranslateTransform).X = -sv.HorizontalOffset;
		}

		void sv_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			ScrollOverlay( sliceOverlay );
			ScrollOverlay( overlay );
		}

		void WaveView_PreviewMouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
		}

		void WaveView_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			Focus();
		}
		internal void SetEditor( Editor e )
		{
			editor = e;
			waveformCtrl.editor = e;
		}

		/// <summary>
		/// MouseWheelDeltaForOneLine (120) is one standard wheel notch. Leftover deltas are kept, so
		/// finer wheels zoom once a full notch adds up.
		/// </summary>
		int mouseWheelAcc = 0;
		void WaveView_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
		{
			if( waveformCtrl == null ) return;

			// Three deltas of 40 add up to 120 and give one zoom-in, leaving 0. A single -240
			// gives two zoom-outs.
			mouseWheelAcc += e.Delta;
			while( mouseWheelAcc >= Mouse.MouseWheelDeltaForOneLine )
			{
				mouseWheelAcc -= Mouse.MouseWheelDeltaForOneLine;
				waveformCtrl.AdjustZoom( true );
				CreateSliceVisuals();
			}
			while( mouseWheelAcc <= -Mouse.MouseWheelDeltaForOneLine )
			{
				mouseWheelAcc += Mouse.MouseWheelDeltaForOneLine;
				waveformCtrl.AdjustZoom( false );
				CreateSliceVisuals();
			}
		}
		public int PlayPosition
		{
			set
			{
				if( value < 0 || waveformCtrl.Waveform == null )
					playLine.Visibility = Visibility.Hidden;
				else
				{
					playLine.Visibility = Visibility.Visible;
					// The value is a sample position, mapped to a pixel x by dividing by
					// SamplesPerPixel. A negative value hides the line.
					playLine.X1 = playLine.X2 = value / waveformCtrl.SamplesPerPixel;
				}
			}
		}
		public IWaveform Waveform
		{
			set
			{
				waveformCtrl.Waveform = value;
				if( value != null )
				{
					// An empty waveform blanks the text; a null one leaves the previous text in
					// place.
					if( value.Length == 0 )
						infoText.Text = "";
					else
						infoText.Text = string.Format(
						"{0}, {1} Samples", value.WaveFormatString, value.Length
						);
				}
			}
		}

		/// <summary>
		/// Each slice spans from its own start to the next slice's start, and the last one runs to
		/// the end. With Length 1000 and 10 samples per pixel, width is 100 px; slices [0, 0.5]
		/// give x=0,w=50 and x=50,w=50.
		/// </summary>
		void CreateSliceVisuals()
		{
			sliceOverlay.Children.Clear();
			if( waveformCtrl.Waveform == null ) return;

			double width	= ((double)waveformCtrl.Waveform.Length) / waveformCtrl.SamplesPerPixel;
			if( width == 0 ) return;

			IList<float> s	= track.Slices;
			for( int i = 0 ; i < s.Count ; i++ )
			{
				double x	= s[ i ] * width;
				double w;
				if( i < s.Count - 1 )
					w	= s[ i + 1 ] * width;
				else
					w	= width;
				SliceVisual slice	= new SliceVisual( this, i, x, w - x );
				sliceOverlay.Children.Add( slice );

				slice.BackgroundRectangle.MouseDown += SliceBackgroundRectangle_MouseDown;
			}
		}

		void SliceBackgroundRectangle_MouseDown( object sender, MouseButtonEventArgs e )
		{
			if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 )
			{
				Rectangle r	= sender as Rectangle;
				// The rectangle was added to a SliceVisual's Children, so its Parent is that
				// slice.
				SliceVisual slice	= r.Parent as SliceVisual;
				editor.cb.PlaySlice( track.Index, slice.Index );
			}
		}

		/// <summary>
		/// Holds one slice: an invisible hit rectangle, a draggable 3-px marker at the slice start
		/// and a letter label. It is not offset within the overlay, so positions relative to it are
		/// overlay pixels.
		/// </summary>
		class SliceVisual : Canvas
		{
			WaveView	wv;
			int index;
			public int Index { get { return index; } }
			Rectangle marker;
			TextBlock tb;
			Rectangle rect;

			/// <summary>
			/// Sets only the marker and hit rectangle heights. The null check covers a slice built
			/// without a marker.
			/// </summary>
			public double Height
			{
				set
				{
					if( marker != null )
					marker.Height = value;
					rect.Height = value;
				}
			}

			public Rectangle BackgroundRectangle
			{
				get
				{
					return rect;
				}
			}

			public SliceVisual( WaveView wv, int i, double x, double w )
			{
				this.wv	= wv;
				index	= i;
				double height = wv.waveformCtrl.ViewportHeight;

				rect = new Rectangle();
				rect.Width = w;
				rect.Height = height;
				rect.Fill = Brushes.Blue;
				// A zero-opacity fill stays invisible yet still takes mouse hits.
				rect.Opacity = 0;
				rect.MouseDown += rect_MouseDown;

				SetLeft( rect, x );
				Children.Add( rect );

				if( i > -1 )
				{
					marker = new Rectangle();
					marker.Height = height;
					marker.Width = 3;
					marker.Fill = Brushes.Black;
					marker.Opacity = 0.1;

					marker.Cursor = Cursors.SizeWE;

					SetLeft( marker, x );
					Children.Add( marker );
					marker.MouseLeftButtonDown += marker_MouseLeftButtonDown;
					marker.MouseLeftButtonUp += marker_MouseLeftButtonUp;
					marker.MouseMove += marker_MouseMove;
					marker.MouseDown += marker_MouseDown;
				}
				// Indices with no letter get no label. The letter is blank under 16 px so narrow
				// slices stay readable.
				if( i < Global.SliceLetters.Length )
				{
					tb = new TextBlock();
					tb.Text = w > 16 ? Global.SliceLetters[ i ].ToString() : "";
					SetLeft( tb, x + 4 );
					Children.Add( tb );
				}
			}

			private void rect_MouseDown( object sender, MouseButtonEventArgs e )
			{ 
				// A middle click or Ctrl+left click inserts a slice at the clicked fraction of the
				// width.
				if( e.ChangedButton == MouseButton.Middle || (e.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Control ))
				{
					double width = ((double)wv.waveformCtrl.Waveform.Length) / wv.waveformCtrl.SamplesPerPixel;
					double p = e.GetPosition( this ).X / width;
					// The cap matches the number of labels.
					if( wv.track.Slices.Count < Global.SliceLetters.Length )
						wv.track.InsertSliceAt( (float)p );
					e.Handled = true;
				}
			}
			void marker_MouseDown( object sender, MouseButtonEventArgs e )
			{
				if( e.ChangedButton == MouseButton.Middle || (e.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Control ))
				{
					// At least one slice always remains.
					if( wv.track.Slices.Count > 1 )
						wv.track.DeleteSlice( index );
					e.Handled = true;
				}
			}
			/// <summary>
			/// PositiveInfinity means no drag is in progress.
			/// </summary>
			double dragStart = double.PositiveInfinity;
			float dragStartSlicePos;
			void marker_MouseMove( object sender, MouseEventArgs e )
			{
				if( dragStart != double.PositiveInfinity )
				{
					double width = ((double)wv.waveformCtrl.Waveform.Length) / wv.waveformCtrl.SamplesPerPixel;
					// The pixel movement becomes a fraction of the width. At width 200, a 20 px
					// drag moves a 0.25 slice to 0.35, clamped below the next slice.
					double d = ( e.GetPosition( this ).X - dragStart ) / width;
					double p = dragStartSlicePos + d;

					// can't drag out of valid range
					p = Math.Max( p, index > 0 ? wv.track.Slices[ index - 1 ] : 0 );
					// Clamping between neighbours keeps the slice list in order.
					p = Math.Min( p, index < wv.track.Slices.Count - 1 ? wv.track.Slices[ index + 1 ] : 1 );
					wv.track.Slices[ index ] = (float)p;

					double x = p * width;
					SetLeft( rect, x );
					SetLeft( marker, x );
					SetLeft( tb, x + 4 );
					double w;
					if( index < wv.track.Slices.Count - 1 )
						w	= wv.track.Slices[ index + 1 ] * width;
					else
						w	= width;

					double sliceWidth = w - x;
					rect.Width = sliceWidth;
					tb.Text = sliceWidth > 16 ? Global.SliceLetters[ index ].ToString() : "";
				}
			}
			void marker_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
			{
				dragStart = double.PositiveInfinity;
				marker.ReleaseMouseCapture();
				// Any left release on the marker switches the track to manual slicing.
				wv.track.SlicingMode = Track.SlicingModes.Manual;
			}

			/// <summary>
			/// With a modifier, the click is left to marker_MouseDown for deletion. Capture keeps
			/// moves arriving after the pointer leaves the 3-px marker.
			/// </summary>
			void marker_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
			{
				if( Keyboard.Modifiers != ModifierKeys.None )
					return;
				marker.CaptureMouse();
				dragStart = e.GetPosition( this ).X;
				dragStartSlicePos = wv.track.Slices[ index ];
			}
		}

		void WaveView_KeyDown( object sender, KeyEventArgs e )
		{
			// Shift reaches a second bank: with N keys, Shift plus key k plays slice k+N. It must
			// be Shift alone; other modifiers play slice k.
			int i = Array.IndexOf( Global.SliceKeys, e.Key );
			if( i >= 0 )
			{
				int j;
				if( e.KeyboardDevice.Modifiers == ModifierKeys.Shift )
					j = i + Global.SliceKeys.Length;
				else
					j = i;
				editor.cb.PlaySlice( track.Index, j );
			}
		}
	}
}
