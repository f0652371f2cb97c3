using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sikaloops.GUI
{
    /// <summary>
    /// One track in the track view: a TrackControl row for each parameter, from Slice up to Max.
    /// </summary>
    public class TrackContainer : StackPanel
    {
        private TrackView view;

        public TrackView View { get { return view; } }

        /// <summary>
        /// The row that last had focus; focus given to the container goes on to it.
        /// </summary>
        public TrackControl ActiveParameter { get; set; }

        public TrackContainer(TrackView view, Track track, int beatWidth)
        {
            this.view = view;
            this.Focusable = true;
            this.FocusVisualStyle = null;
            this.Margin = new Thickness(0, 0, 0, 2);

            for (Track.Parameter p = Track.Parameter.Slice; p < Track.Parameter.Max; p++)
            {
                Children.Add(new TrackControl(this, track, p, beatWidth));
            }
            ActiveParameter = (TrackControl)Children[0];

            GotFocus += TrackContainer_GotFocus;
        }

        void TrackContainer_GotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == this)
                ActiveParameter.Focus();
            e.Handled = true;
        }

        public void CreateGridVisuals()
        {
            foreach (TrackControl tc in Children)
                tc.CreateGridVisuals();
        }

        public void CreateEventVisuals()
        {
            foreach (TrackControl tc in Children)
                tc.CreateEventVisuals();
        }

        public void SetActivityVisual(bool active)
        {
            Background = active ? Brushes.LightSteelBlue : Brushes.Silver;
        }

        /// <summary>
        /// Moves to the row above or below at the nearest column; past the first or last row the
        /// move goes on to the neighbouring track.
        /// </summary>
        public void MoveVertically(int delta, int x)
        {
            int row = Children.IndexOf(ActiveParameter) + delta;
            if (row < 0 || row >= Children.Count)
                view.MoveVertically(delta, x);
            else
                FocusRow(row, x);
        }

        /// <summary>
        /// Entered moving down, the first row takes focus, else the last.
        /// </summary>
        public void MoveInto(int cursorx, bool movingDown)
        {
            FocusRow(movingDown ? 0 : Children.Count - 1, cursorx);
        }

        private void FocusRow(int row, int x)
        {
            TrackControl tc = (TrackControl)Children[row];
            tc.Focus();
            tc.GoToNearestColumn(x);
        }
    }
}
