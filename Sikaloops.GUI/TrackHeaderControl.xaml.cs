/*
 * Draws a beat ruler: a white cell for each beat, a one-pixel black divider at its right edge and
 * the 1-based beat number inset four pixels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sikaloops.GUI
{
	public partial class TrackHeaderControl : UserControl
	{
		public TrackHeaderControl()
		{
			InitializeComponent();
		}
		public void CreateVisuals( int numbeats, int beatwidth )
		{
			// The extra pixel makes room for the last divider; 4 beats of 20 px give width 81,
			// with dividers at x 19, 39, 59 and 79.
			Width = numbeats * beatwidth + 1;
			canvas.Children.Clear();
			for( int i = 0 ; i < numbeats ; i++ )
			{
				Rectangle r	= new Rectangle();
				r.Width	= beatwidth - 1;
				// ActualHeight is read here, so calling this before layout gives rectangles of
				// height zero.
				r.Height = ActualHeight;
				r.Fill	= Brushes.White;
				Canvas.SetLeft( r, i * beatwidth );
				canvas.Children.Add( r );
			}
			for( int i = 0 ; i < numbeats ; i++ )
			{
				Rectangle r	= new Rectangle();
				r.Width = 1;
				r.Height = ActualHeight;
				r.Fill = Brushes.Black;
				Canvas.SetLeft( r, (i + 1) * beatwidth - 1 );
				canvas.Children.Add( r );

				TextBlock t	= new TextBlock();
				t.Text = (i + 1).ToString();
				t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				Canvas.SetLeft( t, i * beatwidth + 4 );
				canvas.Children.Add( t );
			}
		}
	}
}
