using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sikaloops.GUI
{
	/// <summary>
	/// Draws the waveform, Length / SamplesPerPixel pixels wide, in segments of SegmentWidth
	/// columns. Only the segments inside the enclosing ScrollViewer's view are allocated.
	/// </summary>
	public class WaveformControl : FrameworkElement
	{
		const int SegmentWidth = 256;

		internal Editor editor;
		IWaveform waveform;
		MinMaxCache cache;
		int samplesPerPixel = 128;
		VisualCollection segments;

		public WaveformControl()
		{
			segments = new VisualCollection( this );
			Resources.MergedDictionaries.Add( SharedDictionaryManager.SharedDictionary );
			HorizontalAlignment = HorizontalAlignment.Left;
			ClipToBounds = true;
			Width = 0;

			SizeChanged		+= ( sender, e ) => Redraw();
			Loaded			+= WaveformControl_Loaded;
		}

		void WaveformControl_Loaded( object sender, RoutedEventArgs e )
		{
			ScrollViewer sv = Parent as ScrollViewer;
			if( sv == null ) return;
			sv.ScrollChanged -= sv_ScrollChanged;
			sv.ScrollChanged += sv_ScrollChanged;
			Redraw();
		}

		void sv_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			UpdateSegments();
		}

		public IWaveform Waveform
		{
			get { return waveform; }
			set
			{
				if( waveform != null )
				{
					cache.Dispose();
					waveform.OnLengthChanged		-= waveform_OnLengthChanged;
					waveform.OnRangeInvalidated		-= waveform_OnRangeInvalidated;
				}
				waveform = value;
				if( waveform != null )
				{
					// The cache subscribes first, so it has dropped its points before a redraw.
					cache = new MinMaxCache( waveform );
					waveform.OnLengthChanged		+= waveform_OnLengthChanged;
					waveform.OnRangeInvalidated		+= waveform_OnRangeInvalidated;
				}
				UpdateWidth();
				Redraw();
			}
		}

		/// <summary>
		/// A new length gives a new width, and the size change redraws.
		/// </summary>
		void waveform_OnLengthChanged()
		{
			UpdateWidth();
		}

		void waveform_OnRangeInvalidated( int i, int length )
		{
			Redraw();
		}

		public double ViewportHeight { get { return ActualHeight; } }

		public int SamplesPerPixel { get { return samplesPerPixel; } }

		public void AdjustZoom( bool zoomIn )
		{
			if( zoomIn )
				samplesPerPixel = Math.Max( 1, samplesPerPixel / 2 );
			else if( samplesPerPixel < 1 << 20 )
				samplesPerPixel *= 2;
			// A new zoom gives a new width, and the size change redraws at the new scroll offset.
			UpdateWidth();
		}

		void UpdateWidth()
		{
			Width = waveform != null ? (double)waveform.Length / samplesPerPixel : 0;
		}

		/// <summary>
		/// Drops every segment, so that new bitmaps are made at the current height and zoom.
		/// </summary>
		void Redraw()
		{
			segments.Clear();
			UpdateSegments();
		}

		/// <summary>
		/// Frees the segments that left the view and renders the ones that came into it.
		/// </summary>
		void UpdateSegments()
		{
			ScrollViewer sv = Parent as ScrollViewer;
			if( sv == null || waveform == null || waveform.Length == 0 )
				return;

			int first = (int)sv.HorizontalOffset / SegmentWidth;
			int last = ((int)Math.Ceiling( Math.Min( sv.HorizontalOffset + sv.ViewportWidth, Width ) ) - 1) / SegmentWidth;
			int segmentSamples = SegmentWidth * samplesPerPixel;

			foreach( SegmentVisual s in segments )
			{
				int i = s.SampleIndex / segmentSamples;
				if( s.Allocated && (i < first || i > last) )
				{
					s.Allocated = false;
					s.Clear();
				}
			}

			for( int i = first ; i <= last ; i++ )
			{
				SegmentVisual free = null;
				bool shown = false;
				foreach( SegmentVisual s in segments )
				{
					if( s.Allocated && s.SampleIndex == i * segmentSamples )
						shown = true;
					else if( !s.Allocated )
						free = s;
				}
				if( shown )
					continue;
				if( free == null )
				{
					free = new SegmentVisual();
					segments.Add( free );
				}

				MinMaxCache.MinMax[] points = cache.GetPoints( i * SegmentWidth, SegmentWidth, samplesPerPixel );
				// The last segment is padded to full width, so that a freed segment's bitmap is reused
				// at one size; the padding lies past the control's edge and is clipped.
				Array.Resize( ref points, SegmentWidth );
				free.Render( this, points, 1, (int)ViewportHeight );
				free.Offset = new Vector( i * SegmentWidth, 0 );
				free.SampleIndex = i * segmentSamples;
				free.Allocated = true;
			}
		}

		protected override int VisualChildrenCount { get { return segments.Count; } }

		protected override Visual GetVisualChild( int index )
		{
			return segments[ index ];
		}
	}
}
