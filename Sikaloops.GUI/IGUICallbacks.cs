/*
 * Host operations the GUI calls: fetching waveforms, playing and stopping waves or slices, reading
 * play positions and selecting a wave.
 */
namespace Sikaloops.GUI
{
  public interface IGUICallbacks
  {
    void WriteDC(string text);
    IWaveform GetWaveform(int index);
    void PlayWave(int track, int index);
    void StopWave(int track, int index);
    int GetPlayPosition(int track, int index);
    void PlaySlice(int track, int sliceindex);
    float GetPlayPosition();
    bool GetPlayNotesState();
    void SelectWave(int index);
  }
}
