/*
 * Keeps a pattern's tracks, its length in steps and which track is active, and raises events when
 * length, track count or active track change. The constructor stores the native pattern, derives
 * the step length from a tick count and adds four tracks. Each added track is also registered with
 * the native pattern and given 16 uniform slices and a 4-part grid. Setting NumTicks recomputes
 * the length, has every track adjust, then notifies listeners.
 */
using System.Collections.Generic;

namespace Sikaloops.GUI
{
    public class Pattern
    {
        public delegate void LengthChanged(Pattern p);
        public delegate void TrackCountChanged(Pattern p);
        public delegate void ActiveTrackChanged(Pattern p);
        public event LengthChanged LengthChangedEvent;
        public event TrackCountChanged TrackCountChangedEvent;
        public event ActiveTrackChanged ActiveTrackChangedEvent;

        public IList<Track> Tracks { get { return tracks; } }
        List<Track> tracks = new List<Track>();
        int activeTrackIndex;
        /// <summary>
        /// The setter does not bound the index, so callers must keep it within 0..Tracks.Count-1.
        /// </summary>
        public Track ActiveTrack { get { return tracks[activeTrackIndex]; } }
        public int ActiveTrackIndex
        {
            get { return activeTrackIndex; }
            set 
            {
                if (value != activeTrackIndex)
                {
                    activeTrackIndex = value;
                    if (ActiveTrackChangedEvent != null)
                        ActiveTrackChangedEvent(this);
                }
            }
        }
        INativePattern nativePattern;

        int length; // in steps
        public int Length { get { return length; } }
        int LengthFromNumTicks(int n)
        {
            // Integer division drops the remainder, so 66 ticks give 16 steps.
            return n / 4;
        }
        public int NumTicks
        {
            set
            {
                length = LengthFromNumTicks(value);
                for (int i = 0; i < tracks.Count; i++)
                {
                    // Runs after the length field is updated, so tracks see the new Length.
                    tracks[i].ChangeLength();
                }
                if (LengthChangedEvent != null)
                    LengthChangedEvent(this);
            }
        }

        public INativePattern NativePattern { get { return nativePattern; } }

        #region Constructors

        public Pattern(INativePattern np, int numticks)
        {
            nativePattern = np;
            length = LengthFromNumTicks(numticks);
            AddTrack();
            AddTrack();
            AddTrack();
            AddTrack();
            activeTrackIndex = 0;
        }

        #endregion

        void AddTrack()
        {
            Track track = new Track(this);
            tracks.Add(track);
            // Relies on nativePattern already being assigned, which the constructor does before
            // the first AddTrack.
            NativePattern.AddTrack();
            track.CreateUniformSlices(16);
            track.CreateUniformGrid(4);
            if (TrackCountChangedEvent != null)
                TrackCountChangedEvent(this);
        }

        public int GetTrackIndex(Track t)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i] == t)
                    return i;
            }

            // Returned when the track is not in this pattern.
            return -1;
        }
    }
}
