// Stand-in for the host's GUI library (BuzzGUI.Interfaces): only what the plug-ins call.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BuzzGUI.Interfaces
{
    public enum MachineType { Master, Generator, Effect }

    [Flags]
    public enum MachineInfoFlags { NO_OUTPUT = 1 }

    public interface IMachineGUIHost
    {
    }

    public interface IMachineGUIFactory
    {
        IMachineGUI CreateGUI(IMachineGUIHost host);
    }

    public interface IMachineGUI
    {
        IMachine Machine { get; set; }
    }

    public interface IMachine : INotifyPropertyChanged
    {
        string Name { get; }
        IMachineDLL DLL { get; }
        IMachineGraph Graph { get; }
        IParameter GetParameter(string name);

        /// <summary>
        /// Hands the request bytes to the machine and returns its reply, or null when it gives none.
        /// </summary>
        byte[] SendGUIMessage(byte[] message);
    }

    public interface IMachineDLL
    {
        IMachineInfo Info { get; }
    }

    public interface IMachineInfo
    {
        MachineType Type { get; }
        MachineInfoFlags Flags { get; }
    }

    public interface IMachineGraph
    {
        IBuzz Buzz { get; }
    }

    public interface IBuzz
    {
        ISong Song { get; }
    }

    public interface ISong
    {
        IEnumerable<IMachine> Machines { get; }
        event Action<IMachine> MachineAdded;
        event Action<IMachine> MachineRemoved;
    }

    public interface IParameter
    {
        string Name { get; }
        int GetValue(int track);
        void SetValue(int track, int value);
        void SubscribeEvents(int track, Action<IParameter, int> valueChanged, Action<IParameter, int> stateChanged);
        void UnsubscribeEvents(int track, Action<IParameter, int> valueChanged, Action<IParameter, int> stateChanged);
    }
}
