// Stand-in for the host's GUI library (BuzzGUI.Common): only what the plug-ins call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using BuzzGUI.Interfaces;

namespace BuzzGUI.Common
{
    /// <summary>
    /// Setting Machine writes the request with Send, sends it, and hands the reply to Receive.
    /// </summary>
    public class MachineGUIMessage
    {
        public Action<BinaryWriter> Send { get; set; }
        public Action<BinaryReader> Receive { get; set; }

        public IMachine Machine
        {
            set
            {
                var ms = new MemoryStream();
                Send(new BinaryWriter(ms));
                byte[] reply = value.SendGUIMessage(ms.ToArray());
                if (reply != null && Receive != null) Receive(new BinaryReader(new MemoryStream(reply)));
            }
        }
    }

    /// <summary>
    /// Calls the action on the UI thread every 20 ms while the element is loaded.
    /// </summary>
    public class MachineGUIUpdateTimer
    {
        public MachineGUIUpdateTimer(FrameworkElement element, Action action)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, element.Dispatcher) { Interval = TimeSpan.FromMilliseconds(20) };
            timer.Tick += (sender, e) => action();
            element.Loaded += (sender, e) => timer.Start();
            element.Unloaded += (sender, e) => timer.Stop();
        }
    }

    public static class Decibel
    {
        public static double FromAmplitude(double a) { return 20 * Math.Log10(a); }
    }

    public static class Extensions
    {
        public static void Raise(this PropertyChangedEventHandler handler, object sender, string name)
        {
            if (handler != null) handler(sender, new PropertyChangedEventArgs(name));
        }

        public static string ReadASCIIZString(this BinaryReader br)
        {
            var bytes = new List<byte>();
            for (byte b = br.ReadByte(); b != 0; b = br.ReadByte()) bytes.Add(b);
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        public static void WriteASCIIZString(this BinaryWriter bw, string s)
        {
            bw.Write(Encoding.ASCII.GetBytes(s));
            bw.Write((byte)0);
        }

        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> e)
        {
            return new ReadOnlyCollection<T>(e.ToList());
        }
    }
}
