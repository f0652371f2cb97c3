/*
 * In-memory test doubles for the GUI code. RecordingNativePattern appends each call's arguments to
 * public lists, so a test can read the last thing sent for a track. ArrayWaveform serves 16-bit
 * samples from an array that tests may edit directly; listeners learn of a change only when the
 * test calls InvalidateRange.
 */
using System.Collections.Generic;
using System.Linq;
using Sikaloops.GUI;

namespace Sikaloops.GUI.Tests
{
    /// <summary>
    /// Stands in for the native machine's pattern and records what the editor sends it.
    /// </summary>
    class RecordingNativePattern : INativePattern
    {
        public int TrackCount;
        public List<KeyValuePair<int, float[]>> Slices = new List<KeyValuePair<int, float[]>>();
        public List<KeyValuePair<int, int>> WaveIndexes = new List<KeyValuePair<int, int>>();
        public List<KeyValuePair<int, KeyValuePair<Track.EventKey, Track.Event>[]>> Events =
            new List<KeyValuePair<int, KeyValuePair<Track.EventKey, Track.Event>[]>>();

        public void AddTrack() { TrackCount++; }
        public void SetWaveIndex(int track, int index) { WaveIndexes.Add(new KeyValuePair<int, int>(track, index)); }
        /// <summary>
        /// ToArray copies the slice values, so the record keeps what was sent even if the caller's
        /// list changes afterwards.
        /// </summary>
        public void SetSlices(int track, IList<float> data) { Slices.Add(new KeyValuePair<int, float[]>(track, data.ToArray())); }

        public void SetEvents(int track, IDictionary<Track.EventKey, Track.Event> e)
        {
            // Snapshots the pairs in the dictionary's enumeration order, which is the order the
            // tests check for time ordering.
            Events.Add(new KeyValuePair<int, KeyValuePair<Track.EventKey, Track.Event>[]>(track, e.ToArray()));
        }
    }

    /// <summary>
    /// Stands in for a native wave: 16-bit samples held in an array.
    /// </summary>
    class ArrayWaveform : IWaveform
    {
        public short[] Samples;

        public ArrayWaveform(params short[] samples) { Samples = samples; }

        public string Name { get { return "test"; } }
        public int Length { get { return Samples.Length; } }
        public string WaveFormatString { get { return "16 bit"; } }

        public short[] GetSamples(int i, int length)
        {
            // Returns at most length samples from index i; a range running past the end gives a
            // shorter or empty array instead of throwing.
            return Samples.Skip(i).Take(length).ToArray();
        }

        /// <summary>
        /// Editing Samples alone notifies nobody, so a test calls this to make subscribers drop the
        /// range.
        /// </summary>
        public void InvalidateRange(int i, int length) { OnRangeInvalidated(i, length); }

        public event LengthChangedEventHandler OnLengthChanged;
        public event InvalidateRangeEventHandler OnRangeInvalidated;
    }
}
