/*
 * Creates a new limiter meter control each time the host asks for a GUI.
 */
using BuzzGUI.Interfaces;

namespace Limiter.GUI
{
    public class MachineGUIFactory : IMachineGUIFactory
    {
        public IMachineGUI CreateGUI(IMachineGUIHost host)
        {
            return new LimiterGUI();
        }
    }
}
