/*
 * Draws one stretch of a waveform from an array of per-point min/max values. Render builds a
 * filled outline and two stroked edge lines, rasterizes them into a cached bitmap, then draws that
 * bitmap into this visual at a size of mm.Length * sampleWidth by height. The fill comes from the
 * control's "FillBrush" resource, stretched over the full height. Clear empties the visual's
 * content but keeps the cached bitmap.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sikaloops.GUI
{
	public class SegmentVisual : DrawingVisual
	{
		public bool Allocated;
		public int SampleIndex;
		public SegmentVisual()
		{
		}
		RenderTargetBitmap rtb;
		public void Render(WaveformControl wfc, MinMaxCache.MinMax[] mm, int sampleWidth, int height)
		{
			// With a zero or negative height nothing is redrawn, and the previous content stays.
			if (height <= 0)
				return;
			CreatePiece(wfc, mm, sampleWidth, height);
			var dc = RenderOpen();
			dc.DrawImage(rtb, new Rect(0, 0, mm.Length * sampleWidth, height));
			dc.Close();
		}
		public void Clear()
		{
			var dc = RenderOpen();
			dc.Close();
		}

		void CreatePiece(WaveformControl wfc, MinMaxCache.MinMax[] points, int pw, int h)
		{
			// This is integer division, so a height of 101 puts the centre line at 50.
			double origin = h / 2;

			var dv = new DrawingVisual();
			var dc = dv.RenderOpen();

			// pf is the closed fill shape, while pfTop and pfBottom are open strokes along the
			// maxima and the minima.
			var pf = new PathFigure();
			var pfTop = new PathFigure();
			var pfBottom = new PathFigure();
			pf.StartPoint = new Point(0, origin);
			for (int i = 0; i < points.Length; i++)
			{
				// A normalized value of 1 maps to y 0 at the top; with h 100 and MaxNormalized
				// 0.5, y is 50 - 25 = 25.
				double yPoint = origin - points[i].MaxNormalized * origin;
				pf.Segments.Add(new LineSegment(new Point(pw * i, yPoint), true));
				if (i == 0)
					pfTop.StartPoint = new Point(0, yPoint);
				else
					pfTop.Segments.Add(new LineSegment(new Point(pw * i, yPoint), true));
			}

			// The fill drops back to the centre at the last point, then runs back along the minima
			// from right to left.
			pf.Segments.Add(new LineSegment(new Point(pw * (points.Length - 1), origin), true));

			for (int i = points.Length - 1; i >= 0; i--)
			{
				double yPoint = origin - points[i].MinNormalized * origin;
				pf.Segments.Add(new LineSegment(new Point(pw * i, yPoint), true));
				if (i == points.Length - 1)
					pfBottom.StartPoint = new Point(pw * i, yPoint);
				else
					pfBottom.Segments.Add(new LineSegment(new Point(pw * i, yPoint), true));
			}

			//Close the figure
			pf.Segments.Add(new LineSegment(new Point(0, origin), true));

			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.Figures.Add(pf);
			Brush b = wfc.FindResource("FillBrush") as Brush;
			// The resource is expected to be a LinearGradientBrush; the clone lets EndPoint follow
			// this height without changing the shared resource.
			LinearGradientBrush lb = b.Clone() as LinearGradientBrush;
			lb.EndPoint = new Point(0, h);
			dc.DrawGeometry(lb, null, pathGeometry);

			Pen pen = new Pen(Brushes.Black, 0.5);
			PathGeometry pathGeometryTop = new PathGeometry();
			pathGeometryTop.Figures.Add(pfTop);
			dc.DrawGeometry(null, pen, pathGeometryTop);

			PathGeometry pathGeometryBottom = new PathGeometry();
			pathGeometryBottom.Figures.Add(pfBottom);
			dc.DrawGeometry(null, pen, pathGeometryBottom);

			dc.Close();

			// The bitmap is made anew when the size changes; otherwise it is cleared and reused.
			if (rtb == null || rtb.PixelWidth != pw * points.Length || rtb.PixelHeight != h)
			{
				// The width is pw pixels per point, so 64 points at 2 pixels give 128 pixels; at
				// 96 DPI pixels equal device-independent units.
				rtb = new RenderTargetBitmap(pw * points.Length, h, 96, 96, PixelFormats.Pbgra32);
			}
			else
			{
				rtb.Clear();
			}
			rtb.Render(dv);
		}
	}
}
