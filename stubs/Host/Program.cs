// Stand-in for the host music program: opens each GUI the way the host does, one tab a part, with
// a few controls for what the host itself would change.
using System;
using System.Windows;
using System.Windows.Controls;
using BuzzGUI.Interfaces;
using Microsoft.Win32;
using Sikaloops.GUI;

namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var tabs = new TabControl();
            var song = new SongGraph();

            IMachineGUI limiter = new Limiter.GUI.MachineGUIFactory().CreateGUI(null);
            limiter.Machine = new LimiterMachine(song);
            tabs.Items.Add(new TabItem() { Header = "Limiter", Content = limiter });

            song.Add(new Machine(song, "Master", MachineType.Master, 0));
            var arp = new ArpeggiatorMachine(song);
            song.Add(arp);
            song.Add(new Machine(song, "Generator 2", MachineType.Generator, 0));
            song.Add(new Machine(song, "Generator 1", MachineType.Generator, 0));
            IMachineGUI arpGUI = new Arpeggiator.GUI.MachineGUIFactory().CreateGUI(null);
            arpGUI.Machine = arp;
            // The host sends the parameters' current values to the new panel.
            arp.GetParameter("Steps").SetValue(0, 8);
            for (int i = 0; i < 32; i++) arp.GetParameter(String.Format("V{0:D2}", i)).SetValue(0, 100);

            var steps = new Slider() { Minimum = 1, Maximum = 32, Value = 8, Width = 150, IsSnapToTickEnabled = true };
            steps.ValueChanged += (sender, e) => arp.GetParameter("Steps").SetValue(0, (int)e.NewValue);
            int generators = 2;
            Machine last = null;
            tabs.Items.Add(Tab("Arpeggiator", (UIElement)arpGUI, new Label() { Content = "Steps" }, steps,
                Button("Add generator", () => song.Add(last = new Machine(song, "Generator " + ++generators, MachineType.Generator, 0))),
                Button("Rename it", () => { if (last != null) last.Name = "Renamed " + last.Name; }),
                Button("Remove it", () => { if (last != null) song.Remove(last); last = null; })));

            var native = new NativeSikaloops(args);
            var editor = new Editor(native);
            native.Pattern = new Pattern(native.NativePattern, 64);
            editor.Pattern = native.Pattern;
            var ticks = new Slider() { Minimum = 4, Maximum = 256, Value = 64, Width = 150, TickFrequency = 4, IsSnapToTickEnabled = true };
            ticks.ValueChanged += (sender, e) => native.Pattern.NumTicks = (int)e.NewValue;
            tabs.Items.Add(Tab("Sikaloops", editor, new Label() { Content = "Ticks" }, ticks,
                Button("Load WAV into the selected slot", () =>
                {
                    var dialog = new OpenFileDialog() { Filter = "WAV files|*.wav" };
                    if (dialog.ShowDialog() != true) return;
                    int slot = native.SelectedWave;
                    native.Waves[slot] = new WavWaveform(slot, dialog.FileName);
                    editor.WaveChanged(slot);
                    editor.SelectWaveFromHost(slot);
                })));

            var window = new Window() { Title = "Machine GUIs", Width = 1000, Height = 700, Content = tabs };
            window.Closed += (sender, e) => editor.MachineDestructor();
            new Application().Run(window);
        }

        static TabItem Tab(string header, UIElement gui, params UIElement[] tools)
        {
            var bar = new StackPanel() { Orientation = Orientation.Horizontal };
            foreach (UIElement tool in tools) bar.Children.Add(tool);
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(gui);
            return new TabItem() { Header = header, Content = panel };
        }

        static Button Button(string text, Action click)
        {
            var button = new Button() { Content = text, Margin = new Thickness(4, 0, 0, 0) };
            button.Click += (sender, e) => click();
            return button;
        }
    }
}
