/*
 * Gives the host the arpeggiator's editor, building a new ArpeggiatorGUI on every call.
 */
using BuzzGUI.Interfaces;
using System.Windows.Controls;
using BuzzGUI.Common.InterfaceExtensions;
using BuzzGUI.Common;

namespace Arpeggiator.GUI
{
    public class MachineGUIFactory : IMachineGUIFactory
    {
        public IMachineGUI CreateGUI(IMachineGUIHost host)
        {
            return new ArpeggiatorGUI();
        }
    }
}
