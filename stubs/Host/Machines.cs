// Stand-in for the host music program: a song and the machines whose GUIs the example opens.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using BuzzGUI.Common;
using BuzzGUI.Interfaces;

namespace Host
{
    class SongGraph : ISong, IMachineGraph, IBuzz
    {
        List<IMachine> machines = new List<IMachine>();

        public IEnumerable<IMachine> Machines { get { return machines; } }
        public IBuzz Buzz { get { return this; } }
        public ISong Song { get { return this; } }

        public event Action<IMachine> MachineAdded;
        public event Action<IMachine> MachineRemoved;

        public void Add(IMachine m)
        {
            machines.Add(m);
            if (MachineAdded != null) MachineAdded(m);
        }

        public void Remove(IMachine m)
        {
            machines.Remove(m);
            if (MachineRemoved != null) MachineRemoved(m);
        }
    }

    class Machine : IMachine, IMachineDLL, IMachineInfo
    {
        string name;
        protected SongGraph song;
        protected Stopwatch clock = Stopwatch.StartNew();

        public Machine(SongGraph song, string name, MachineType type, MachineInfoFlags flags)
        {
            this.song = song;
            this.name = name;
            Type = type;
            Flags = flags;
        }

        public string Name
        {
            get { return name; }
            set { name = value; PropertyChanged.Raise(this, "Name"); }
        }

        public IMachineDLL DLL { get { return this; } }
        public IMachineInfo Info { get { return this; } }
        public MachineType Type { get; private set; }
        public MachineInfoFlags Flags { get; private set; }
        public IMachineGraph Graph { get { return song; } }

        public virtual IParameter GetParameter(string name) { return null; }

        public virtual byte[] SendGUIMessage(byte[] message) { return null; }

        /// <summary>
        /// Builds a reply from what write puts in it.
        /// </summary>
        protected static byte[] Reply(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            write(new BinaryWriter(ms));
            return ms.ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Answers message 0 with an attenuation that follows a four-second cycle between 0 and 1.
    /// </summary>
    class LimiterMachine : Machine
    {
        public LimiterMachine(SongGraph song) : base(song, "Limiter", MachineType.Effect, 0) { }

        public override byte[] SendGUIMessage(byte[] message)
        {
            if (BitConverter.ToInt32(message, 0) != 0) return null;
            double a = 0.5 + 0.5 * Math.Cos(clock.Elapsed.TotalSeconds * Math.PI / 2);
            return Reply((bw) => bw.Write(a));
        }
    }

    class Parameter : IParameter
    {
        int value;
        Action<IParameter, int> valueChanged;

        public Parameter(string name, int value) { Name = name; this.value = value; }

        public string Name { get; private set; }

        /// <summary>
        /// The track argument is ignored here, so every track reads and writes one shared value,
        /// unlike the host, where each track of a track parameter keeps its own value.
        /// </summary>
        public int GetValue(int track) { return value; }

        public void SetValue(int track, int value)
        {
            this.value = value;
            if (valueChanged != null) valueChanged(this, track);
        }

        public void SubscribeEvents(int track, Action<IParameter, int> valueChanged, Action<IParameter, int> stateChanged)
        {
            this.valueChanged += valueChanged;
        }

        public void UnsubscribeEvents(int track, Action<IParameter, int> valueChanged, Action<IParameter, int> stateChanged)
        {
            this.valueChanged -= valueChanged;
        }
    }

    /// <summary>
    /// Steps through "Steps" steps, eight a second. Message 0 replies the target's name, 1 stores
    /// it, 2 replies the current step, 3 the notes that step plays (none on a rest or velocity 0).
    /// </summary>
    class ArpeggiatorMachine : Machine
    {
        Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        string target = "";

        public ArpeggiatorMachine(SongGraph song) : base(song, "Arpeggiator", MachineType.Generator, MachineInfoFlags.NO_OUTPUT)
        {
            parameters["Steps"] = new Parameter("Steps", 8);
            for (int i = 0; i < 32; i++)
            {
                string name = String.Format("V{0:D2}", i);
                parameters[name] = new Parameter(name, 100);
            }
        }

        public override IParameter GetParameter(string name) { return parameters[name]; }

        int Step { get { return (int)(clock.ElapsedMilliseconds / 125) % parameters["Steps"].GetValue(0); } }

        public override byte[] SendGUIMessage(byte[] message)
        {
            var br = new BinaryReader(new MemoryStream(message));
            switch (br.ReadInt32())
            {
                case 0:
                    return Reply((bw) => bw.WriteASCIIZString(target));
                case 1:
                    target = br.ReadASCIIZString();
                    return null;
                case 2:
                    return Reply((bw) => bw.Write(Step));
                case 3:
                    int step = Step;
                    int v = parameters[String.Format("V{0:D2}", step)].GetValue(0);
                    byte[] notes = v > 0 && v < 128 ? new byte[] { (byte)(48 + step % 4 * 4), 60 } : new byte[0];
                    return Reply((bw) => { bw.Write(notes.Length); bw.Write(notes); });
            }
            return null;
        }
    }
}
