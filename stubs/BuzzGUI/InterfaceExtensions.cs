// Stand-in for the host's GUI library (BuzzGUI.Common.InterfaceExtensions): only what the plug-ins call.
using System;
using BuzzGUI.Interfaces;

namespace BuzzGUI.Common.InterfaceExtensions
{
    public static class MachineExtensions
    {
        /// <summary>
        /// Sends the int message and reads a T (int or double) from the reply; throws when there is none.
        /// </summary>
        public static T GUIMessageExchange<T>(this IMachine machine, int message)
        {
            object result = null;
            new MachineGUIMessage()
            {
                Send = (bw) => bw.Write(message),
                Receive = (br) => result = typeof(T) == typeof(double) ? (object)br.ReadDouble() : br.ReadInt32(),
                Machine = machine
            };
            if (result == null) throw new InvalidOperationException("The machine gave no reply.");
            return (T)result;
        }
    }
}
