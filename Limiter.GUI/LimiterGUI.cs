/*
 * Draws a gain-reduction meter for the attached machine. A GUI update timer and every resize call
 * UpdateMeter, which asks the machine for its attenuation by GUI message, converts it to decibels
 * clamped to -30..0 and widens the mask in proportion. Attenuation falls back to 1, which is 0 dB,
 * when no machine is set or the message exchange throws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using BuzzGUI.Interfaces;
using BuzzGUI.Common.InterfaceExtensions;
using BuzzGUI.Common;
using System;
using System.Security.Cryptography;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Linq;

namespace Limiter.GUI
{
    public partial class LimiterGUI : UserControl, IMachineGUI
    {
        IMachine machine;

        public LimiterGUI()
        {
            InitializeComponent();

            new MachineGUIUpdateTimer(this, UpdateMeter);

            this.SizeChanged += (sender, e) => { UpdateMeter(); };
        }

        void UpdateMeter()
        {
            double val = Math.Min(0, Math.Max(-30, Decibel.FromAmplitude(Attenuation)));
            // Maps -30..0 dB onto 0..meter width, so -15 dB gives half the width and 0 dB gives
            // the full width.
            double x = (val + 30) / 30 * meter.ActualWidth;

            mask.Width = x;
        }

        double Attenuation
        {
            get
            {
                if (machine == null)
                    return 1;

                try
                {
                    return machine.GUIMessageExchange<double>(0);
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        public IMachine Machine { get { return machine; } set { machine = value; } }
    }


}
