/*
 * Exercises Pattern and Track through RecordingNativePattern, checking both the editor-side state
 * (tracks, grid points, events, slices) and the calls each edit forwards to the native side with
 * its track index. A pattern's tick count sets its length at four ticks per beat, and each track's
 * grid holds one point per tick until a beat is subdivided differently.
 */
using System.Collections.Generic;
using System.Linq;
using Sikaloops.GUI;
using Xunit;

namespace Sikaloops.GUI.Tests
{
    public class PatternTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// recorder.
        /// </summary>
        RecordingNativePattern np = new RecordingNativePattern();

        /// <summary>
        /// Event times on one parameter, letting a test show that edits to one parameter leave
        /// another's events alone.
        /// </summary>
        static float[] Times(Track t, Track.Parameter p)
        {
            return t.Events.Keys.Where(k => k.Parameter == p).Select(k => k.Time).ToArray();
        }

        [Fact]
        public void NewPatternHasFourTracksOfSixteenUniformSlices()
        {
            var p = new Pattern(np, 64);

            Assert.Equal(4, p.Tracks.Count);
            Assert.Equal(4, np.TrackCount);
            Assert.Equal(16, p.Length);
            Assert.Equal(new[] { 0, 1, 2, 3 }, np.Slices.Select(s => s.Key));
            Assert.All(np.Slices, s => Assert.Equal(Enumerable.Range(0, 16).Select(i => i / 16f), s.Value));
            // 64 ticks give 64 grid points a quarter beat apart, so points 8 to 11 are beat 2 and
            // its quarters.
            Assert.Equal(64, p.Tracks[3].Grid.Count);
            Assert.Equal(new[] { 2f, 2.25f, 2.5f, 2.75f }, p.Tracks[3].Grid.Skip(8).Take(4));
        }

        [Fact]
        public void SliceEventsAreKeptInTimeOrderAndSentToTheNativePattern()
        {
            var p = new Pattern(np, 64);
            var t = p.Tracks[2];

            t.SetEvent(Track.Parameter.Slice, 3f, new Track.Event(5, 127));
            t.SetEvent(Track.Parameter.Slice, 1f, new Track.Event(7, 127));
            var sent = np.Events.Last();
            Assert.Equal(2, sent.Key);
            // Added at 3 then 1, the events arrive at the native side sorted as 1, 3.
            Assert.Equal(new[] { 1f, 3f }, sent.Value.Select(e => e.Key.Time));
            Assert.Equal(7, sent.Value[0].Value.Slice);

            t.ClearEvent(Track.Parameter.Slice, 1f);
            Assert.Equal(new[] { 3f }, np.Events.Last().Value.Select(e => e.Key.Time));

            int calls = np.Events.Count;
            // No event sits at time 2, so nothing is sent.
            t.ClearEvent(Track.Parameter.Slice, 2f);
            Assert.Equal(calls, np.Events.Count);
        }

        [Fact]
        public void SubdividingABeatReplacesItsPointsAndClearsOnlyItsEventsOfThatParameter()
        {
            var p = new Pattern(np, 16);
            var t = p.Tracks[0];
            t.SetEvent(Track.Parameter.Slice, 1.25f, new Track.Event(1, 127));
            t.SetEvent(Track.Parameter.Pitch, 1.25f, new Track.Event(2, 127));
            t.SetEvent(Track.Parameter.Slice, 2f, new Track.Event(3, 127));

            // Beat 1 into three parts: its points 1.25, 1.5 and 1.75 become 1+1/3 and 1+2/3, and
            // the Slice event at 1.25 is dropped while the Pitch event there and the Slice event
            // at 2 stay.
            t.SetBeatSubdivison(Track.Parameter.Slice, 1, 3);

            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f, 1 + 1 / 3f, 1 + 2 / 3f, 2f, 2.25f, 2.5f, 2.75f, 3f, 3.25f, 3.5f, 3.75f }, t.Grid);
            Assert.Equal(new[] { 2f }, Times(t, Track.Parameter.Slice));
            Assert.Equal(new[] { 1.25f }, Times(t, Track.Parameter.Pitch));

            // A subdivision of 0 removes every point of beat 1, including 1 itself.
            t.SetBeatSubdivison(Track.Parameter.Slice, 1, 0);
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 2f, 2.25f, 2.5f, 2.75f, 3f, 3.25f, 3.5f, 3.75f }, t.Grid);
        }

        [Fact]
        public void NewLengthRegridsEveryTrackBeforeListenersRun()
        {
            var p = new Pattern(np, 64);
            var t = p.Tracks[1];
            t.SetEvent(Track.Parameter.Slice, 1.5f, new Track.Event(1, 127));
            t.SetEvent(Track.Parameter.Slice, 9f, new Track.Event(2, 127));
            int gridAtEvent = -1;
            // Reads the grid from inside the handler to prove the regrid has already happened when
            // listeners run.
            p.LengthChangedEvent += (pat) => gridAtEvent = pat.Tracks[3].Grid.Count;

            // 32 ticks are 8 beats, so the grid ends at 7.75 and the event at 9 is dropped.
            p.NumTicks = 32;
            Assert.Equal(8, p.Length);
            Assert.Equal(32, gridAtEvent);
            Assert.Equal(7.75f, t.Grid.Last());
            Assert.Equal(new[] { 1.5f }, Times(t, Track.Parameter.Slice));

            p.NumTicks = 40;
            Assert.Equal(40, t.Grid.Count);
            // Growing to 40 ticks adds quarter-beat points again from 8 onward.
            Assert.Equal(new[] { 8f, 8.25f, 8.5f, 8.75f, 9f }, t.Grid.Skip(32).Take(5));
        }

        [Fact]
        public void SlicesAndWavesAreEditedAndSentWithTheTrackIndex()
        {
            var p = new Pattern(np, 64);
            var t = p.Tracks[1];

            // Among the 16 uniform slices, 0.3 falls between 0.25 at index 4 and 0.3125, so it
            // lands at index 5.
            t.InsertSliceAt(0.3f);
            Assert.Equal(17, t.Slices.Count);
            Assert.Equal(0.3f, t.Slices[5]);
            Assert.Equal(Track.SlicingModes.Manual, t.SlicingMode);
            Assert.Equal(1, np.Slices.Last().Key);
            Assert.Equal(t.Slices, np.Slices.Last().Value);

            t.DeleteSlice(0);
            Assert.Equal(0.0625f, t.Slices[0]);

            // The copy holds 16 slices, taken after deleting the first and before 0.9 is inserted,
            // so the paste gives 16.
            t.CopySlices();
            t.InsertSliceAt(0.9f);
            var other = p.Tracks[3];
            other.PasteSlices();
            Assert.True(other.CanPasteSlices);
            Assert.Equal(16, other.Slices.Count);
            Assert.Equal(Track.SlicingModes.Manual, other.SlicingMode);
            Assert.Equal(3, np.Slices.Last().Key);

            other.WaveIndex = 7;
            Assert.Equal(new KeyValuePair<int, int>(3, 7), np.WaveIndexes.Last());
        }

        [Fact]
        public void ActiveTrackChangeIsRaisedOnlyOnAChange()
        {
            var p = new Pattern(np, 64);
            int raised = 0;
            p.ActiveTrackChangedEvent += (pat) => raised++;

            // The active track starts at 0, so setting 0 again raises nothing.
            p.ActiveTrackIndex = 0;
            Assert.Equal(0, raised);
            p.ActiveTrackIndex = 2;
            Assert.Equal(1, raised);
            Assert.Same(p.Tracks[2], p.ActiveTrack);
        }
    }
}
