// Stand-in for the host's native Sikaloops machine: waves from WAV files and a play position
// that advances with time, with no sound device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Sikaloops.GUI;

namespace Host
{
    /// <summary>
    /// A mono wave read from a 16-bit PCM WAV file (the first channel), or an empty slot.
    /// </summary>
    class WavWaveform : IWaveform
    {
        short[] samples = new short[0];

        public WavWaveform(int index, string path)
        {
            Name = String.Format("{0:D3} {1}", index, path != null ? Path.GetFileName(path) : "");
            WaveFormatString = "";
            SampleRate = 44100;
            if (path == null) return;

            var br = new BinaryReader(File.OpenRead(path));
            br.ReadBytes(12);
            int channels = 1;
            while (br.BaseStream.Position < br.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(br.ReadBytes(4));
                int size = br.ReadInt32();
                if (id == "fmt ")
                {
                    br.ReadInt16();
                    channels = br.ReadInt16();
                    SampleRate = br.ReadInt32();
                    br.ReadBytes(size - 8);
                    WaveFormatString = String.Format("{0} Hz, 16 bit, {1} ch", SampleRate, channels);
                }
                else if (id == "data")
                {
                    samples = new short[size / 2 / channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        samples[i] = br.ReadInt16();
                        br.ReadBytes(2 * (channels - 1));
                    }
                    break;
                }
                else
                    br.ReadBytes(size + (size & 1));
            }
            br.Close();
        }

        public string Name { get; private set; }
        public int Length { get { return samples.Length; } }
        public string WaveFormatString { get; private set; }
        public int SampleRate { get; private set; }

        public short[] GetSamples(int i, int length)
        {
            var s = new short[length];
            Array.Copy(samples, i, s, 0, length);
            return s;
        }

        public event LengthChangedEventHandler OnLengthChanged;
        public event InvalidateRangeEventHandler OnRangeInvalidated;
    }

    /// <summary>
    /// Keeps what the editor sends for each track.
    /// </summary>
    class NativePattern : INativePattern
    {
        public List<int> WaveIndex = new List<int>();
        public List<float[]> Slices = new List<float[]>();

        public void AddTrack()
        {
            WaveIndex.Add(1);
            Slices.Add(new float[0]);
        }

        public void SetWaveIndex(int track, int index) { WaveIndex[track] = index; }

        public void SetSlices(int track, IList<float> data)
        {
            Slices[track] = new float[data.Count];
            data.CopyTo(Slices[track], 0);
        }

        public void SetEvents(int track, IDictionary<Track.EventKey, Track.Event> e)
        {
            Console.WriteLine("Track {0}: {1} events", track, e.Count);
        }
    }

    /// <summary>
    /// The native machine's side of the editor: 200 wave slots, one playing wave a track, and a
    /// pattern that loops at 120 beats a minute.
    /// </summary>
    class NativeSikaloops : IGUICallbacks
    {
        class Voice { public int Wave; public int Start; public Stopwatch Clock; }

        public WavWaveform[] Waves = new WavWaveform[201];
        public NativePattern NativePattern = new NativePattern();
        public Pattern Pattern;
        public int SelectedWave = 1;
        Dictionary<int, Voice> voices = new Dictionary<int, Voice>();
        Stopwatch clock = Stopwatch.StartNew();

        public NativeSikaloops(string[] files)
        {
            for (int i = 1; i <= 200; i++)
                Waves[i] = new WavWaveform(i, i <= files.Length ? files[i - 1] : null);
        }

        public void WriteDC(string text) { Console.WriteLine(text); }

        public IWaveform GetWaveform(int index) { return Waves[index]; }

        public void PlayWave(int track, int index) { Start(track, index, 0); }

        public void StopWave(int track, int index)
        {
            if (voices.ContainsKey(track) && voices[track].Wave == index) voices.Remove(track);
        }

        public int GetPlayPosition(int track, int index)
        {
            Voice v;
            if (!voices.TryGetValue(track, out v) || v.Wave != index) return -1;
            int pos = v.Start + (int)(v.Clock.Elapsed.TotalSeconds * Waves[index].SampleRate);
            if (pos < Waves[index].Length) return pos;
            voices.Remove(track);
            return -1;
        }

        public void PlaySlice(int track, int sliceindex)
        {
            float[] slices = NativePattern.Slices[track];
            int wave = NativePattern.WaveIndex[track];
            if (sliceindex < slices.Length) Start(track, wave, (int)(slices[sliceindex] * Waves[wave].Length));
        }

        void Start(int track, int wave, int sample)
        {
            voices[track] = new Voice() { Wave = wave, Start = sample, Clock = Stopwatch.StartNew() };
        }

        public float GetPlayPosition()
        {
            return Pattern.Length > 0 ? (float)(clock.Elapsed.TotalSeconds * 2 % Pattern.Length) : -1;
        }

        public bool GetPlayNotesState() { return true; }

        public void SelectWave(int index) { SelectedWave = index; }
    }
}
