/*
 * Target that Track pushes wave indexes, slice lists and event maps to, per track index.
 */
using System.Collections.Generic;

namespace Sikaloops.GUI
{
  public interface INativePattern
  {
    void AddTrack();
    void SetWaveIndex(int track, int index);
    void SetSlices(int track, IList<float> data);
    void SetEvents(int track, IDictionary<Track.EventKey, Track.Event> e);
  }
}
