/*
 * Hosts the arpeggiator's editor. It ties a step-velocity control to the machine's Steps and
 * V00–V31 parameters in both directions and keeps a name-sorted list of song machines that give
 * output, for picking a target. While the control is visible it polls the machine every 20 ms for
 * the play step and the held notes. Setting Machine wires every subscription and fills the list,
 * and UpdateGUI does nothing before that. Message codes 0 and 1 read and write the target by name,
 * 2 returns the play step and 3 returns the held notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BuzzGUI.Interfaces;
using System.ComponentModel;
using BuzzGUI.Common;
using System.Windows.Threading;
using BuzzGUI.Common.InterfaceExtensions;
using System.Windows;
using System.Windows.Media;

namespace Arpeggiator.GUI
{
    public partial class ArpeggiatorGUI : UserControl, IMachineGUI, INotifyPropertyChanged
    {
        const int velocity = 100;

        DispatcherTimer timer;
        PianoKeyboard targetKeyboard;
        IMachine machine;
        List<MachineVM> machineList = new List<MachineVM>();
        MachineVM targetMachine;

        public ArpeggiatorGUI()
        {
            InitializeComponent();
            
            // Polling runs only while the control is shown. Hiding stops the timer and drops it,
            // so the next show builds a fresh one through SetTimer rather than stacking ticks.
            IsVisibleChanged += (sender, e) =>
                           {
                               if (IsVisible && timer == null) SetTimer();
                               else if (!IsVisible && timer != null)
                               {
                                   timer.Stop();
                                   timer = null;
                               }
                           };


            targetKeyboard = new PianoKeyboard(this, 4, Colors.Red) { HorizontalAlignment=System.Windows.HorizontalAlignment.Left };
            SizeChanged += (sender, e) => { targetkbsv.Width = e.NewSize.Width; };
            targetkbsv.Content = targetKeyboard;


            // An edit in the step control writes parameter V plus the two-digit step on track 0;
            // step 7 writes V07, for example. Any echo back through VelocityValueChanged stops at
            // SetVelocity's equal-value check, because the control stores the value before it
            // raises this event.
            arpControl.ValueChanged += (index,value) =>
                {
                    machine.GetParameter(String.Format("V{0:D2}", index)).SetValue(0, value);
                };

            DataContext = this;
        }

        void UpdateGUI()
        {
            if (Machine == null) return;

            arpControl.PlayPosition = Machine.GUIMessageExchange<int>(2);

            new MachineGUIMessage()
            {
                Send = (bw) => bw.Write(3),
                Receive = (br) =>
                {
                    // The reply to code 3 is a count followed by that many note bytes. A byte can
                    // reach 255, hence 256 slots, but only notes 0–127 are shown, and every key
                    // not listed is released so stale keys clear.
                    int ct = br.ReadInt32();
                    bool[] noteOn = new bool[256];
                    for (int t = 0; t < ct; t++)
                    {
                        noteOn[br.ReadByte()] = true;
                    }

                    for (int t = 0; t < 128; t++)
                    {
                        if (noteOn[t]) targetKeyboard.PianoKeyDown(t);
                        else targetKeyboard.PianoKeyUp(t);
                    }
                },
                Machine = machine
            };


        }

        void SetTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(20);
            timer.Tick += (sender, e) => UpdateGUI();
            timer.Start();
        }


        IEnumerable<IParameter> VelocityParameters
        {
            get
            {
                // D2 pads to two digits, so indices 0–31 give V00 through V31.
                for (int i = 0; i < 32; i++) yield return machine.GetParameter(String.Format("V{0:D2}",i));
            }
        }

        #region Properties

        public IMachine Machine
        {
            get { return machine; }
            set
            {
                // Detach everything tied to the old machine before the swap, so its song and
                // parameter events stop reaching this control and the list drops that song's
                // machines.
                if (machine != null)
                {
                    machine.Graph.Buzz.Song.MachineAdded -= Song_MachineAdded;
                    machine.Graph.Buzz.Song.MachineRemoved -= Song_MachineRemoved;

                    machine.GetParameter("Steps").UnsubscribeEvents(0, StepsValueChanged, null);

                    foreach (IParameter p in VelocityParameters) p.UnsubscribeEvents(0, VelocityValueChanged, null);

                    foreach (var m in machineList) m.Machine.PropertyChanged -= MachinePropertyChanged;
                    machineList.Clear();
                    targetMachine = null;
                    PropertyChanged.Raise(this, "MachineList");
                }

                machine = value;

                if (machine != null)
                {
                    machine.Graph.Buzz.Song.MachineAdded += Song_MachineAdded;
                    machine.Graph.Buzz.Song.MachineRemoved += Song_MachineRemoved;

                    machine.GetParameter("Steps").SubscribeEvents(0, StepsValueChanged, null);

                    foreach (IParameter p in VelocityParameters) p.SubscribeEvents(0, VelocityValueChanged, null);

                    // Replays the machines already in the song through the add handler, so the
                    // list starts with the same filtering as later additions.
                    foreach (var m in machine.Graph.Buzz.Song.Machines) Song_MachineAdded(m);
                }
            }
        }

        void StepsValueChanged(IParameter param, int track)
        {
            arpControl.StepCount = param.GetValue(track);
        }

        void VelocityValueChanged(IParameter param, int track)
        {
            arpControl.SetVelocity(Int32.Parse(param.Name.Substring(1)), param.GetValue(track));
        }

        void Song_MachineAdded(IMachine m)
        {
            // The master and machines flagged NO_OUTPUT can't be targets, so they are neither
            // listed nor watched.
            if (m.DLL.Info.Type == MachineType.Master || (m.DLL.Info.Flags & MachineInfoFlags.NO_OUTPUT) == MachineInfoFlags.NO_OUTPUT) return;
            m.PropertyChanged += MachinePropertyChanged;
            machineList.Add(new MachineVM(m));
            PropertyChanged.Raise(this, "MachineList");
        }

        void Song_MachineRemoved(IMachine m)
        {
            // Unhooks first. A machine that was filtered out has no entry, so the lookup finds
            // nothing and no list change is raised.
            m.PropertyChanged -= MachinePropertyChanged;
            MachineVM mm = machineList.FirstOrDefault(x => x.Machine == m);
            if (mm == null) return;
            machineList.Remove(mm);
            PropertyChanged.Raise(this, "MachineList");
        }

        void MachinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every watched machine has an entry, because subscribing and listing happen together,
            // so the lookup by reference finds it.
            if (e.PropertyName == "Name")
            {
                var m = machineList.First(x => x.Machine == sender as IMachine);
                PropertyChanged.Raise(m, "Name");
            }
        }

        /// <summary>
        /// Sorted anew on each read, so raising MachineList after a rename or change is enough to
        /// refresh the order.
        /// </summary>
        public IEnumerable<MachineVM> MachineList { get { return machineList.OrderBy(m => m.Machine.Name); } }

        public MachineVM TargetMachine
        {
            get
            {
                // The target lives in the machine. With none cached, code 0 asks for its name and
                // the entry is matched by name; if no listed machine has that name, the cache
                // stays null and the next read asks again.
                if (targetMachine == null)
                {
                    new MachineGUIMessage()
                    {
                        Send = (bw) => bw.Write(0),
                        Receive = (br) =>
                        {
                            String name = br.ReadASCIIZString();
                            targetMachine = machineList.Where(m => m.Machine.Name == name).FirstOrDefault();
                        },
                        Machine = machine
                    };
                }

                return targetMachine;
            }
            set
            {
                targetMachine = value;
                // Code 1 sends the chosen machine's name as a zero-terminated ASCII string.
                new MachineGUIMessage() { Send = (bw) =>
                    {
                        bw.Write(1);
                        bw.WriteASCIIZString(targetMachine.Machine.Name);
                    },
                    Machine = machine
                };
                
                PropertyChanged.Raise(this, "TargetMachine");
            }
        }

        #endregion


        /// <summary>
        /// Wraps a song machine for binding; Name reads through to the machine each time.
        /// </summary>
        public class MachineVM : INotifyPropertyChanged
        {
            public IMachine Machine { get; set; }
            public MachineVM(IMachine m) { Machine = m; }
            public string Name { get { return Machine.Name; } }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
