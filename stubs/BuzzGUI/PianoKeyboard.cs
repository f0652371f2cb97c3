// Stand-in for the host's GUI library (BuzzGUI.Common.PianoKeyboard): a plain drawn keyboard.
using System.Windows;
using System.Windows.Media;

namespace BuzzGUI.Common
{
    /// <summary>
    /// Draws the 128 MIDI notes as a piano keyboard, filling each key that is down with the given
    /// colour. keyWidth is the width of a white key in pixels.
    /// </summary>
    public class PianoKeyboard : FrameworkElement
    {
        static readonly int[] whiteIndex = { 0, -1, 1, -1, 2, 3, -1, 4, -1, 5, -1, 6 };
        const int KeyHeight = 32;

        readonly bool[] down = new bool[128];
        readonly int keyWidth;
        readonly Brush downBrush;

        public PianoKeyboard(FrameworkElement owner, int keyWidth, Color downColor)
        {
            this.keyWidth = keyWidth;
            downBrush = new SolidColorBrush(downColor);
            Width = 75 * keyWidth;
            Height = KeyHeight;
        }

        public void PianoKeyDown(int note) { SetKey(note, true); }
        public void PianoKeyUp(int note) { SetKey(note, false); }

        void SetKey(int note, bool isDown)
        {
            if (down[note] == isDown) return;
            down[note] = isDown;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Black, 1);
            for (int n = 0; n < 128; n++)
            {
                int w = whiteIndex[n % 12];
                if (w >= 0)
                    dc.DrawRectangle(down[n] ? downBrush : Brushes.White, pen, new Rect(((n / 12) * 7 + w) * keyWidth, 0, keyWidth, KeyHeight));
            }
            for (int n = 0; n < 128; n++)
            {
                if (whiteIndex[n % 12] < 0)
                {
                    // A black key sits across the edge after the white key below it.
                    double x = ((n / 12) * 7 + whiteIndex[n % 12 - 1] + 1) * keyWidth - keyWidth / 3.0;
                    dc.DrawRectangle(down[n] ? downBrush : Brushes.Black, pen, new Rect(x, 0, keyWidth * 2 / 3.0, KeyHeight * 0.6));
                }
            }
        }
    }
}
