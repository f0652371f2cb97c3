/*
 * Holds one track of a pattern: slice starts as fractions of the wave, a grid of times in beats,
 * and events keyed by time and parameter. Edits to slices, wave index and events go first to the
 * pattern's native counterpart, using an index looked up from the pattern each time, and then to
 * the matching managed event. Grid edits fire only the managed event. A static clipboard copies
 * slices between tracks.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Sikaloops.GUI
{
  public class Track
  {
    /// <summary>
    /// Orders by time, then parameter, so the sorted events map groups all parameters of one time
    /// together in ascending time.
    /// </summary>
    public struct EventKey : IComparable<EventKey>
    {
      public float Time;
      public Parameter Parameter;

      public EventKey(float t, Parameter p)
      {
        Time = t;
        Parameter = p;
      }

      public int CompareTo(EventKey other)
      {
        var c = Time.CompareTo(other.Time);
        if (c != 0)
          return c;

        return Parameter.CompareTo(other.Parameter);
      }
    }

    public struct Event
    {
      public int Slice;
      public int Velocity;

      public Event(int s, int v)
      {
        Slice = s;
        Velocity = v;
      }
    }

    public delegate void WaveChanged(Track t);
    public delegate void SlicesChanged(Track t);
    public delegate void GridChanged(Track t);
    public delegate void EventsChanged(Track t);

    public enum Parameter { Slice = 0, Pitch = 1, Level = 2, PhaseModulation = 3, Max = 4 }
    public enum SlicingModes { Uniform = 0, Automatic = 1, Manual = 2 }

    public event WaveChanged WaveChangedEvent;
    public event SlicesChanged SlicesChangedEvent;
    public event GridChanged GridChangedEvent;
    public event EventsChanged EventsChangedEvent;
    
    private Pattern pattern;
    private List<float> slices;
    private List<float> grid;
    private SortedDictionary<EventKey, Event> events = new SortedDictionary<EventKey, Event>();

    private int waveIndex = 1;
    private SlicingModes slicingMode;

    public Pattern Pattern { get { return pattern; } }
    public IList<float> Slices { get { return slices; } }
    public IList<float> Grid { get { return grid; } }
    /// <summary>
    /// Exposes the live map; editing it directly skips the native update and EventsChangedEvent.
    /// </summary>
    public SortedDictionary<EventKey, Event> Events { get { return events; } }
    public int WaveIndex
    {
      get { return waveIndex; }
      set { waveIndex = value; InvokeWaveChanged(); }
    }
    public int Index { get { return pattern.GetTrackIndex(this); } }
    public SlicingModes SlicingMode
    {
      get { return slicingMode; }
      set { slicingMode = value; InvokeSlicesChanged(); }
    }

    public Track(Pattern p)
    {
      this.pattern = p;
    }

    /// <summary>
    /// Slice starts are i/n, e.g. n=4 gives 0, 0.25, 0.5, 0.75; n=0 leaves an empty list. Setting
    /// the field, not the property, avoids a second notification.
    /// </summary>
    public void CreateUniformSlices(int n)
    {
      slicingMode = SlicingModes.Uniform;

      slices = new List<float>(n);
      for (int i = 0; i < n; i++)
      {
        slices.Add((float)i / n);
      }

      InvokeSlicesChanged();
    }

    /// <summary>
    /// Inserting before the first slice at or after pos keeps the list ascending; an equal value
    /// lands before the existing one.
    /// </summary>
    public void InsertSliceAt(float pos)
    {
      int i = 0;
      for (; i < slices.Count; i++)
      {
        if (slices[i] >= pos)
          break;
      }
      slices.Insert(i, pos);

      slicingMode = SlicingModes.Manual;
      InvokeSlicesChanged();
    }

    public void DeleteSlice(int index)
    {
      slices.RemoveAt(index);

      slicingMode = SlicingModes.Manual;
      InvokeSlicesChanged();
    }

    /// <summary>
    /// With beatsubdiv 4 and Length 2, n=8 and the points run 0, 0.25, and so on up to 1.75.
    /// </summary>
    public void CreateUniformGrid(int beatsubdiv)
    {
      int n = beatsubdiv * pattern.Length;

      grid = new List<float>(n);
      for (int i = 0; i < n; i++)
      {
        grid.Add((float)pattern.Length * i / n);
      }

      InvokeGridChanged();
    }

    public void SetBeatSubdivison(Parameter param, int beat, int subdiv)
    {
      // Runs on the old grid, whose exact times are the event keys to remove.
      ClearEventsOfBeat(param, beat);

      var newGrid = new List<float>();
      for (int i = 0; i < grid.Count; i++)
      {
        var t = (int)grid[i];
        // The beat's first point emits the new points, e.g. beat 1 with subdiv 3 gives 1, 1.333,
        // 1.667; subdiv 0 drops the beat.
        if (t == beat)
        {
          for (int j = 0; j < subdiv; j++)
          {
            newGrid.Add(t + (float)j / subdiv);
          }

          // Skips the beat's other old points, which sit next to each other only while the grid is
          // ascending.
          while (i < grid.Count - 1 && (int)grid[i + 1] == t)
            i++;
        }
        else
        {
          newGrid.Add(grid[i]);
        }
      }

      grid = newGrid;
      InvokeGridChanged();
    }

    /// <summary>
    /// Removes only keys that match a grid time exactly, and notifies even when nothing was
    /// removed.
    /// </summary>
    private void ClearEventsOfBeat(Parameter param, int beat)
    {
      for (int i = 0; i < grid.Count; i++)
      {
        int t = (int)grid[i];
        if (t == beat)
          events.Remove(new EventKey(grid[i], param));
      }

      InvokeEventsChanged();
    }

    public void SetEvent(Parameter param, float t, Event e)
    {
      events[new EventKey(t, param)] = e;

      InvokeEventsChanged();
    }

    public void ClearEvent(Parameter param, float t)
    {
      // Notifies only when a key actually existed.
      if (events.ContainsKey(new EventKey(t, param)))
      {
        events.Remove(new EventKey(t, param));
        InvokeEventsChanged();
      }
    }

    public void ChangeLength(Parameter param)
    {
      int i;
      for (i = 0; i < grid.Count; i++)
      {
        if ((int)grid[i] >= pattern.Length)
          events.Remove(new EventKey(grid[i], param));
      }

      int prev = -1;
      for (i = 0; i < grid.Count; i++)
      {
        int t = (int)grid[i];
        if (t >= pattern.Length)
        {
          // Cuts at the first out-of-range point, relying on ascending order.
          grid.RemoveRange(i, grid.Count - i);
          break;
        }
        prev = t;
      }

      // Growing from 2 to 3 beats: prev is 1, so beat 2 gets 2, 2.25, 2.5, 2.75; an empty grid is
      // refilled from beat 0.
      for (i = prev + 1; i < pattern.Length; i++)
      {
        for (int j = 0; j < 4; j++)
        {
          grid.Add(i + (float)j / 4);
        }
      }
    }

    public void ChangeLength()
    {
      for (Parameter p = Parameter.Slice; p < Parameter.Max; p++)
      {
        ChangeLength(p);
      }
    }

    private void InvokeSlicesChanged()
    {
      pattern.NativePattern.SetSlices(Index, slices);

      if (SlicesChangedEvent != null)
        SlicesChangedEvent(this);
    }

    private void InvokeWaveChanged()
    {
      pattern.NativePattern.SetWaveIndex(Index, waveIndex);

      if (WaveChangedEvent != null)
        WaveChangedEvent(this);
    }

    private void InvokeGridChanged()
    {
      if (GridChangedEvent != null)
        GridChangedEvent(this);
    }

    private void InvokeEventsChanged()
    {
      pattern.NativePattern.SetEvents(Index, events);

      if (EventsChangedEvent != null)
        EventsChangedEvent(this);
    }

    /// <summary>
    /// Shared by all tracks; null until the first copy.
    /// </summary>
    static List<float> clipboardSlices;
    static SlicingModes clipboardSlicingMode;

    public void CopySlices()
    {
      // Copies the list so later edits to this track leave the clipboard unchanged.
      clipboardSlices = new List<float>(slices);
      clipboardSlicingMode = slicingMode;
    }

    /// <summary>
    /// Call only when CanPasteSlices is true; each paste copies again so pasted tracks never share
    /// a list.
    /// </summary>
    public void PasteSlices()
    {
      slices = new List<float>(clipboardSlices);
      slicingMode = clipboardSlicingMode;

      InvokeSlicesChanged();
    }

    public bool CanPasteSlices { get { return clipboardSlices != null; } }
  }
}
