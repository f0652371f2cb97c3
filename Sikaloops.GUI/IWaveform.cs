/*
 * Waveform read access: name, length, format text and 16-bit sample ranges, plus events for length
 * changes and invalidated ranges.
 */
namespace Sikaloops.GUI
{
  public delegate void LengthChangedEventHandler();
  public delegate void InvalidateRangeEventHandler(int i, int length);

  public interface IWaveform
  {
    string Name { get; }
    int Length { get; }
    string WaveFormatString { get; }

    short[] GetSamples(int i, int length);

    event LengthChangedEventHandler OnLengthChanged;
    event InvalidateRangeEventHandler OnRangeInvalidated;
  }
}
