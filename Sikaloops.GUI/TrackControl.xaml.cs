/*
 * Draws and edits one parameter row of a track pattern as a strip of grid columns, one column per
 * entry of track.Grid (beat positions), each column spanning from its beat times beatWidth to the
 * next column's start or the pattern end. The constructor sizes the control and builds two canvas
 * layers: divider lines and the text of existing events. A cursor rectangle marks the selected
 * column, and cursorColumn and cursorBeat are updated together so the cursor can be put back on
 * the same beat after the grid is rebuilt. Keyboard and mouse handlers move the cursor, change
 * beat subdivisions, and set or clear events on the Track.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sikaloops.GUI
{
    /// <summary>
    /// Interaction logic for TrackControl.xaml
    /// </summary>
    public partial class TrackControl : UserControl
    {
        /// <summary>
        /// Up and Down keys are passed to this container, and focusing this control registers it
        /// there as the active parameter.
        /// </summary>
        private TrackContainer container;
        private TrackView view;
        private Track track;
        private Track.Parameter parameter;
        private int beatWidth;

        /// <summary>
        /// The position in this array gives the subdivision count minus one: D1 to D9 are 1 to 9
        /// and D0 is 10, or 11 to 20 with Shift held.
        /// </summary>
        private static readonly Key[] subdivKeys =
            new Key[] { Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9, Key.D0 };

        /// <summary>
        /// cursorColumn indexes track.Grid; cursorBeat is the whole beat that column lies in, kept
        /// so the cursor can be placed again after the grid changes.
        /// </summary>
        private int cursorColumn;
        private int cursorBeat;

        public TrackControl(TrackContainer tc, Track track, Track.Parameter param, int beatwidth)
        {
            InitializeComponent();

            this.DataContext = this;
            this.FocusVisualStyle = null;

            this.container = tc;
            this.view = tc.View;
            this.track = track;
            this.parameter = param;
            this.beatWidth = beatwidth;

            // Slice rows are taller because their events show a slice letter above the velocity.
            if (this.parameter == Track.Parameter.Slice)
                Height = 34;
            else
                Height = 24;

            Width = beatwidth * track.Pattern.Length;

            CreateGridVisuals();
            CreateEventVisuals();

            GotFocus += TrackControl_GotFocus;
            LostFocus += TrackControl_LostFocus;
            PreviewMouseDown += TrackControl_PreviewMouseDown;
            KeyDown += TrackControl_KeyDown;
        }

        /// <summary>
        /// Draws a 1-pixel black line one pixel left of each column's right edge. For example, with
        /// Grid [0, 0.5, 1], beatWidth 40 and a 2-beat pattern, lines sit at x = 19, 39 and 79.
        /// </summary>
        public void CreateGridVisuals()
        {
            backgroundCanvas.Children.Clear();
            
            int length = track.Pattern.Length;
            
            for (int i = 0; i < track.Grid.Count; i++)
            {
                int x;
                if (i < track.Grid.Count - 1)
                    x = (int)(track.Grid[i + 1] * beatWidth) - 1;
                else
                    x = length * beatWidth - 1;

                Rectangle line = new Rectangle();
                line.Width = 1;
                line.Height = Height;
                line.Fill = Brushes.Black;
                line.IsHitTestVisible = false;
                Canvas.SetLeft(line, x);

                backgroundCanvas.Children.Add(line);
            }

            // Column indices change when the grid is rebuilt, so the cursor goes back to the first
            // column of the beat it was on rather than to its old index.
            SetCursorColumn(FirstColumnOfBeat(cursorBeat));
        }

        /// <summary>
        /// Each column whose beat holds an event for this parameter gets two scaled text boxes, the
        /// slice letter in the top half and the velocity in the bottom half, each at most 16 pixels
        /// high.
        /// </summary>
        public void CreateEventVisuals()
        {
            eventCanvas.Children.Clear();

            for (int i = 0; i < track.Grid.Count; i++)
            {
                float beat = track.Grid[i];
                if (track.Events.ContainsKey(new Track.EventKey(beat, parameter)))
                {
                    Track.Event evnt = track.Events[new Track.EventKey(beat, parameter)];
                    
                    int x = GetColumnX(i);
                        
                    TextBlock text = new TextBlock();
                    // Slices 0-25 show a letter from the first half of SliceLetters and 26-51 one
                    // from the second half; any slice outside 0..51 throws here.
                    text.Text = Global.SliceLetters[evnt.Slice].ToString();
                    Viewbox box = new Viewbox();
                        box.Child = text;
                        box.Width = GetColumnWidth(i) - 2;
                        box.Height = Height/2;
                            box.Stretch = Stretch.Uniform;
                            box.MaxHeight = 16;
                        Canvas.SetLeft(box, x + 1);
                    eventCanvas.Children.Add(box);

                    text = new TextBlock();
                    text.Text = evnt.Velocity.ToString();
                    box = new Viewbox();
                        box.Child = text;
                        box.Width = GetColumnWidth(i) - 2;
                        box.Height = Height / 2;
                            box.Stretch = Stretch.Uniform;
                            box.MaxHeight = 16;
                        Canvas.SetLeft(box, x);
                        Canvas.SetTop(box, Height / 2);
                    eventCanvas.Children.Add(box);
                }
            }
        }

        /// <summary>
        /// Left pixel of a column, with the fraction dropped.
        /// </summary>
        private int GetColumnX(int column)
        {
            return (int)(track.Grid[column] * beatWidth);
        }

        /// <summary>
        /// Width is the next column's truncated left edge minus this one's, so rounding never
        /// leaves gaps; with Grid [0, 1/3, 2/3] and beatWidth 40 the first column spans 0 to 13.
        /// The last column runs to the pattern's end.
        /// </summary>
        private int GetColumnWidth(int column)
        {
            int x = (int)(track.Grid[column] * beatWidth);
            int right;
            if (column < track.Grid.Count - 1)
                right = (int)(track.Grid[column + 1] * beatWidth);
            else
                right = track.Pattern.Length * beatWidth;

            return right - x;
        }

        /// <summary>
        /// Returns the last column whose left edge is at or before x. An x left of the first column
        /// yields -1, which SetCursorColumn clamps to 0.
        /// </summary>
        private int GetColumnAt(int x)
        {
            for (int i = 0; i < track.Grid.Count; i++)
            {
                int left = (int)(track.Grid[i] * beatWidth);

                if (x < left)
                    return i - 1;
            }
            return track.Grid.Count - 1;
        }

        /// <summary>
        /// Compares x with each column's left edge; on equal distances the earlier column wins
        /// because the test is strictly less than.
        /// </summary>
        private int GetNearestColumn(int x)
        {
            int minDist = 99999;
            int nearest = 0;
            for (int i = 0; i < track.Grid.Count; i++)
            {
                int left = (int)(track.Grid[i] * beatWidth);
                int dist = Math.Abs(left - x);
                if (dist < minDist)
                {
                    minDist = dist;
                    nearest = i;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Matches the integer part of each grid beat, so a beat split in three returns the column
        /// at beat itself. Returns column 0 if no column falls in that beat.
        /// </summary>
        private int FirstColumnOfBeat(int beat)
        {
            for (int i = 0; i < track.Grid.Count; i++)
            {
                if ((int)track.Grid[i] == beat)
                    return i;
            }
            return 0;
        }

        private void SetCursorColumn(int column)
        {
            // Clamping lets callers step past either end; the cursor then stays on the first or
            // last column.
            column = Math.Max(column, 0);
            column = Math.Min(column, track.Grid.Count - 1);

            cursorColumn = column;
            cursorBeat = (int)track.Grid[column];

            int left = (int)(track.Grid[column] * beatWidth);
            Canvas.SetLeft(cursor, left);
            cursor.Height = Height;
            cursor.Width = GetColumnWidth(column);

            // Asks any enclosing scroll viewer to show the cursor column.
            this.BringIntoView(new Rect(left, 0, cursor.Width, cursor.Height));
        }

        public void GoToNearestColumn(int x)
        {
            SetCursorColumn(GetNearestColumn(x));
        }


        void TrackControl_KeyDown(object sender, KeyEventArgs e)
        {
            
            ModifierKeys mods = e.KeyboardDevice.Modifiers;

            if (mods == ModifierKeys.None)
            {
                if (e.Key == Key.Right)
                {
                    SetCursorColumn(cursorColumn + 1);
                    e.Handled = true;
                }
                else if (e.Key == Key.Left)
                {
                    SetCursorColumn(cursorColumn - 1);
                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    // The cursor column's left pixel is passed on, not its index.
                    container.MoveVertically(-1, GetColumnX(cursorColumn));
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    container.MoveVertically(1, GetColumnX(cursorColumn));
                    e.Handled = true;
                }
                else if (e.Key == Key.OemPeriod)
                {
                    ClearEvent();
                    SetCursorColumn(cursorColumn+1);
                    e.Handled = true;
                }
                else if (e.Key == Key.Tab)
                {
                    // Tab jumps to the start of the next beat, wrapping from the last beat to beat
                    // 0; Shift+Tab below does the reverse.
                    SetCursorColumn(FirstColumnOfBeat((cursorBeat < track.Pattern.Length-1) ? cursorBeat+1 : 0));
                    e.Handled = true;
                }
                else if (e.Key == Key.Home)
                {
                    SetCursorColumn(0);
                    e.Handled = true;
                }
                else if (e.Key == Key.End)
                {
                    SetCursorColumn(track.Grid.Count - 1);
                    e.Handled = true;
                }
            }
            if (mods == ModifierKeys.Shift && e.Key == Key.Tab)
            {
                SetCursorColumn(FirstColumnOfBeat((cursorBeat > 0) ? cursorBeat - 1 : track.Pattern.Length-1));
                e.Handled = true;
            }
            // Only the Control bit is tested, so other modifiers held with Control still change
            // the subdivision.
            if ((mods & ModifierKeys.Control) != 0)
            {
                int index = Array.IndexOf(subdivKeys, e.Key);
                if (index >= 0)
                {
                    if ((mods & ModifierKeys.Shift) != 0)
                        index += 10;

                    // Subdivides the whole beat under the cursor; Ctrl+3 gives 3 columns and
                    // Ctrl+Shift+0 gives 20.
                    track.SetBeatSubdivison(parameter, (int)track.Grid[cursorColumn], index + 1);
                    e.Handled = true;
                }
            }

            // Slice entry runs only on Slice rows; Shift picks slices from a second bank offset by
            // the key count, so the third key gives slice 2, or 2 plus the key count with Shift.
            if ((mods == ModifierKeys.None) ||
                mods == ModifierKeys.Shift)
            {
                if (parameter == Track.Parameter.Slice)
                {
                    int index = Array.IndexOf(Global.SliceKeys, e.Key);
                    if (index >= 0)
                    {
                        int slice;
                        if (mods == ModifierKeys.Shift)
                            slice = index + Global.SliceKeys.Length;
                        else
                            slice = index;

                        AddSliceEvent(slice);
                        SetCursorColumn(cursorColumn + 1);

                        // When note playback is switched on, the entered slice is also played for
                        // audition.
                        if (view.editor.cb.GetPlayNotesState())
                            view.editor.cb.PlaySlice(track.Index, slice);

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// New slice events always get velocity 127 at the cursor column's beat.
        /// </summary>
        private void AddSliceEvent(int slice)
        {
            float beat = track.Grid[cursorColumn];
            track.SetEvent(parameter, beat, new Track.Event(slice, 127));
        }

        private void ClearEvent()
        {
            float beat = track.Grid[cursorColumn];
            track.ClearEvent(parameter, beat);
        }

        /// <summary>
        /// Focus comes before moving the cursor, so GotFocus shows the cursor and registers this
        /// row before the column is set. Marking the event handled keeps child elements from
        /// receiving the press.
        /// </summary>
        void TrackControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            track.Pattern.ActiveTrackIndex = track.Index;
            
            Focus();
            SetCursorColumn(GetColumnAt((int)e.GetPosition(this).X));
        
            e.Handled = true;
        }

        void TrackControl_LostFocus(object sender, RoutedEventArgs e)
        {
            cursor.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        void TrackControl_GotFocus(object sender, RoutedEventArgs e)
        {
            cursor.Visibility = Visibility.Visible;
            container.ActiveParameter = this;
            e.Handled = true;
        }


        void CopySlices(object sender, RoutedEventArgs e)
        {
            track.CopySlices();
        }

        void PasteSlices(object sender, RoutedEventArgs e)
        {
            track.PasteSlices();
        }

        /// <summary>
        /// Paste is enabled only when the track reports it has slices to paste.
        /// </summary>
        void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            pasteSlicesMenuItem.IsEnabled = track.CanPasteSlices;
        }
    }
}
