/*
 * Shows a pattern's tracks as a vertical stack of TrackContainer controls under a shared beat
 * header, one container per track in track order, so a track index doubles as a child index.
 * Setting Pattern rebuilds every visual and then binds the pattern's active track. Setting Track
 * moves the change subscriptions from the old track to the new one, refreshes the highlighting and
 * focuses that track's container. Track events redraw only the affected container, while a pattern
 * length change rebuilds everything. Scroll offsets are kept to whole pixels, and the horizontal
 * offset is mirrored to the header.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sikaloops.GUI
{
    /// <summary>
    /// Interaction logic for TrackView.xaml
    /// </summary>
    public partial class TrackView : UserControl
    {
        /// <summary>
        /// Pixel width of one beat, 16 * 11 + 5 = 181. The header and every container get it, and
        /// it turns a play position in beats into pixels.
        /// </summary>
        private int beatWidth = 16 * 11 + 5;
        internal Editor editor;
        private Pattern pattern;
        private Track track;

        /// <summary>
        /// Casts the child at the given index, so trackStack must hold only TrackContainers in
        /// track order; an index past the end throws.
        /// </summary>
        private TrackContainer GetTrackContainer(int track)
        {
            return (TrackContainer)trackStack.Children[track];
        }

        internal void SetEditor(Editor e)
        {
            this.editor = e;
        }

        public Pattern Pattern
        {
            set
            {
                // The old pattern is unsubscribed before it is replaced, so its length changes no
                // longer rebuild this view.
                if (pattern != null)
                {
                    pattern.LengthChangedEvent -= new Pattern.LengthChanged(pattern_LengthChangedEvent);
                }
                pattern = value;
                trackSV.ScrollToHorizontalOffset(0);
                trackSV.ScrollToVerticalOffset(0);
                // This must run before Track is assigned, because the Track setter looks up
                // containers in trackStack by index.
                CreateVisuals();
                if (pattern != null)
                {
                    this.Track = pattern.ActiveTrack;
                    pattern.LengthChangedEvent += new Pattern.LengthChanged(pattern_LengthChangedEvent);
                }
                else
                {
                    this.Track = null;
                }
            }
        }

        void pattern_LengthChangedEvent(Pattern p)
        {
            CreateVisuals();
        }

        public Track Track
        {
            set
            {
                // Removal with a fresh delegate still works because delegates compare by target
                // and method.
                if (track != null)
                {
                    track.WaveChangedEvent -= new Track.WaveChanged(track_WaveChangedEvent);
                    track.SlicesChangedEvent -= new Track.SlicesChanged(track_SlicesChangedEvent);
                    track.GridChangedEvent -= new Track.GridChanged(track_GridChangedEvent);
                    track.EventsChangedEvent -= new Track.EventsChanged(track_EventsChangedEvent);
                }
                track = value;
                if (track != null)
                {
                    track.WaveChangedEvent += new Track.WaveChanged(track_WaveChangedEvent);
                    track.SlicesChangedEvent += new Track.SlicesChanged(track_SlicesChangedEvent);
                    track.GridChangedEvent += new Track.GridChanged(track_GridChangedEvent);
                    track.EventsChangedEvent += new Track.EventsChanged(track_EventsChangedEvent);

                    // Highlighting follows pattern.ActiveTrackIndex rather than the assigned
                    // track's index.
                    for (int t = 0; t < pattern.Tracks.Count; t++)
                    {
                        SetActivityVisual(t, t == pattern.ActiveTrackIndex);
                    }
                    GetTrackContainer(track.Index).Focus();
                }
            }
        }

        void track_EventsChangedEvent(Track t)
        {
            GetTrackContainer(t.Index).CreateEventVisuals();
        }

        /// <summary>
        /// Events are redrawn after the grid, presumably because they are laid out against it.
        /// </summary>
        void track_GridChangedEvent(Track t)
        {
            GetTrackContainer(t.Index).CreateGridVisuals();
            GetTrackContainer(t.Index).CreateEventVisuals();
        }

        void track_SlicesChangedEvent(Track t)
        {
        }

        void track_WaveChangedEvent(Track t)
        {
        }

        public TrackView()
        {
            this.InitializeComponent();
            trackSV.ScrollChanged += new ScrollChangedEventHandler(trackSV_ScrollChanged);
            this.GotFocus += new RoutedEventHandler(TrackView_GotFocus);
            this.SizeChanged += new SizeChangedEventHandler(TrackView_SizeChanged);
        }

        private void TrackView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            playPosRectangle.Height = this.ActualHeight;
        }

        /// <summary>
        /// A negative position hides the marker. Otherwise the left edge is truncated to a whole
        /// pixel; for example, p = 2.5 gives 2.5 * 181 = 452.5, so the marker is placed at 452.
        /// </summary>
        public void UpdatePlayPosition(float p)
        {
            if (p < 0)
            {
                this.playPosRectangle.Visibility = Visibility.Hidden;
            }
            else
            {
                this.playPosRectangle.Visibility = Visibility.Visible;
                int left = (int)(p * beatWidth);
                Canvas.SetLeft(this.playPosRectangle, left);
            }
        }

        /// <summary>
        /// Passes focus on to the active track's container. The Count check covers an empty stack,
        /// such as after a null pattern. Marking the event handled stops it from going further up
        /// the tree.
        /// </summary>
        void TrackView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (trackStack.Children.Count > 0)
            {
                trackStack.Children[pattern.ActiveTrackIndex].Focus();
            }
            e.Handled = true;
        }

        void trackSV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            int offsetX = (int)trackSV.HorizontalOffset;
            // A fractional offset such as 100.6 is snapped back to 100. That raises another
            // ScrollChanged with a whole value, and only that pass syncs the header.
            if (offsetX != trackSV.HorizontalOffset)
            {
                trackSV.ScrollToHorizontalOffset(offsetX);
            }
            else
            {
                trackHeaderSV.ScrollToHorizontalOffset(trackSV.HorizontalOffset);
            }
            int offsetY = (int)trackSV.VerticalOffset;
            if (offsetY != trackSV.VerticalOffset)
            {
                trackSV.ScrollToVerticalOffset(offsetY);
            }
        }

        //===============================================
        // Visuals
        //===============================================

        private void CreateVisuals()
        {
            // The header is rebuilt even without a pattern, with length 0.
            trackHeader.CreateVisuals(pattern != null ? pattern.Length : 0, beatWidth);

            trackStack.Children.Clear();
            if (pattern == null)
            {
                return;
            }
            for (int t = 0; t < pattern.Tracks.Count; t++)
            {
                TrackContainer tc = new TrackContainer(this, pattern.Tracks[t], beatWidth);
                trackStack.Children.Add(tc);
                // This runs right after Add, so GetTrackContainer(t) already finds the new child.
                SetActivityVisual(t, t == pattern.ActiveTrackIndex);
            }
        }

        private void SetActivityVisual(int track, bool active)
        {
            TrackContainer tc = GetTrackContainer(track);
            tc.SetActivityVisual(active);
        }

        //============================================
        // Manipulation
        //============================================

        public void MoveVertically(int delta, int cursorx)
        {
            // Clamps the target to the valid range. For example, with 3 tracks, active track 2 and
            // delta +5, min(max(7, 0), 2) gives 2, so nothing changes. With active track 0 and
            // delta -1, the result is 0.
            int newActivetrack = Math.Min(
                Math.Max(pattern.ActiveTrackIndex + delta, 0),
                pattern.Tracks.Count - 1);
            if (newActivetrack != pattern.ActiveTrackIndex)
            {
                pattern.ActiveTrackIndex = newActivetrack;
                TrackContainer tc = GetTrackContainer(newActivetrack);
                // The new container receives the cursor x and whether the move was downward.
                tc.MoveInto(cursorx, delta > 0);
            }
        }
    }
}
