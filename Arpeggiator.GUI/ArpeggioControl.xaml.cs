/*
 * Draws one toggle button per step and velocity bars whose heights are the velocities, and reports
 * each change through ValueChanged with the step index and the new value. Velocities run 0–127,
 * and 128 marks a rest that widens the previous bar instead of getting its own. Changing the step
 * count, or moving a step into or out of a rest, rebuilds every visual; other changes resize one
 * bar only. Drags and button clicks only set bar heights, and the bar's SizeChanged handler writes
 * the value and raises the event.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using BuzzGUI.Common;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;




namespace Arpeggiator.GUI 
{
    public partial class ArpeggioControl : UserControl, INotifyPropertyChanged
    {
        private const int MaxSteps = 32;

        public ReadOnlyCollection<int> Values
        {
            get { return values.ToReadOnlyCollection(); }
        }

        public event Action<int, int> ValueChanged;

        public void SetVelocity(int index, int value)
        {
            // Unchanged values return early, which also stops a value reported through
            // ValueChanged from rebuilding when it is fed back in.
            if (value == values[index]) return;

            // Entering or leaving a rest changes which steps own bar columns, so only a full
            // rebuild gives the right layout.
            if (values[index] == 128 || value == 128)
            {
                values[index] = value;
                CreateVisuals();
            }
            else
            {
                values[index] = value;
                if (rects[index] != null) rects[index].Height = value;
            }
        }

        int stepCount;
        public int StepCount
        {
            set
            {
                // Only a real change rebuilds. The constructor's 4 differs from the initial 0, so
                // it builds the first layout.
                if (value == stepCount) return;
                stepCount = value;
                CreateVisuals();
            }
        }

        public int PlayPosition
        {
            set
            {
                // Any value outside 0–31, such as -1, leaves every bar Snow.
                for (int i = 0; i < MaxSteps; i++)
                {
                    if (rects[i] != null) rects[i].Fill = value == i ? Brushes.Orange : Brushes.Snow;
                }
            }
        }

        int[] values = new int[MaxSteps];
        int[] oldValues = new int[MaxSteps];

        Rectangle[] rects = new Rectangle[MaxSteps];
        System.Windows.Controls.Primitives.ToggleButton[] buttons = new System.Windows.Controls.Primitives.ToggleButton[MaxSteps];

        public ArpeggioControl()
        {
            InitializeComponent();

            StepCount = 4;
        }

        void CreateVisuals()
        {
            velgrid.ColumnDefinitions.Clear();
            velgrid.Children.Clear();
            buttonGrid.ColumnDefinitions.Clear();
            buttonGrid.Children.Clear();

            // j counts bar columns, which can be fewer than steps because rests share the column
            // of the bar before them.
            int j = 0;

            for (int n = 0; n < stepCount; n++)
            {
                // A copy is needed because the handlers capture i, and a for loop's variable is
                // shared by every pass.
                int i = n;
                bool rest = values[i] == 128;

                Rectangle rect = null;
                if (!rest)
                {

                    int span = 1;
                    // Each following rest widens this bar. For example, values 100,128,128,50 give
                    // step 0 a 3-star column and step 3 a 1-star column.
                    for (int k = i + 1; k < stepCount; k++)
                    {
                        if (values[k] != 128) break;
                        span++;
                    }

                    velgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(span, GridUnitType.Star) });

                    Rectangle barBackground = new Rectangle() { Fill = Brushes.Gray, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 0) };
                    Grid.SetColumn(barBackground, j);
                    velgrid.Children.Add(barBackground);
                    // Bar height in pixels equals velocity. With a 129-pixel grid and 1-pixel top
                    // and bottom margins, the maximum is 127. The bar ignores hits, so the mouse
                    // reaches barBackground behind it.
                    rect = new Rectangle() { Fill = Brushes.Snow, Margin = new Thickness(0, 1, 2, 1), VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Height = values[i], IsHitTestVisible = false, RadiusX = 3, RadiusY = 3 };
                    rects[i] = rect;
                    Grid.SetColumn(rect, j);
                    velgrid.Children.Add(rect);

                    double originalHeight = 0;
                    Dragger dragger = new Dragger();
                    dragger.Gesture = new DragMouseGesture() { Button = MouseButton.Left };
                    dragger.Mode = DraggerMode.Local;
                    dragger.Element = barBackground;
                    // Pressing sets the height from where the press lands; Y 27 gives 100, for
                    // example. Dragging then subtracts p.Y from that start, and both clamp to
                    // 0–127.
                    dragger.BeginDrag = (p, alt, cc) =>
                    {
                        rect.Height = Math.Min(127, Math.Max(0, 127 - p.Y));
                        originalHeight = rect.Height;
                    };

                    dragger.Drag = (p) => rect.Height = Math.Min(127, Math.Max(0, originalHeight- p.Y));
                }

                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // Buttons keep one column per step, unlike bars, and a rest's 128 counts as
                // checked.
                System.Windows.Controls.Primitives.ToggleButton button = new System.Windows.Controls.Primitives.ToggleButton() { Content = i.ToString(), FontSize = 8, ClickMode = ClickMode.Press, Focusable = false, IsChecked = (values[i] > 0) };
                buttons[i] = button;
                Grid.SetColumn(button, i);
                buttonGrid.Children.Add(button);

                button.Click += (sender, e) =>
                {
                    // Checking restores the height saved at the last uncheck, or 127 if there is
                    // none; unchecking saves the value and drops the height to 0. Both reach
                    // ValueChanged through SizeChanged.
                    if (rect != null)
                    {
                        if (button.IsChecked.Value)
                        {
                            rect.Height = oldValues[i] > 0 ? oldValues[i] : 127;
                        }
                        else
                        {
                            oldValues[i] = values[i];
                            rect.Height = 0;
                        }
                    }
                    else
                    {
                        // A rest step has no bar, so clicking turns it into a silent step of
                        // velocity 0 with a bar of its own.
                        values[i] = 0;
                        if (ValueChanged != null) ValueChanged(i, values[i]);
                        CreateVisuals();
                    }
                };

                button.MouseDoubleClick += (sender, e) =>
                {
                    // A double-click never makes step 0 a rest, since no bar comes before it to
                    // widen.
                    if (i > 0)
                    {
                        values[i] = 128;
                        if (ValueChanged != null) ValueChanged(i, values[i]);
                        CreateVisuals();
                    }
                    
                };

                if (!rest)
                {
                    rect.SizeChanged += (sender, e) =>
                                        {
                                            // Rounding turns the drawn height back into an integer
                                            // velocity, and the event fires only when that integer
                                            // differs.
                                            button.IsChecked = e.NewSize.Height > 0;
                                            int nv = (int)Math.Round(e.NewSize.Height);
                                            if (nv != values[i])
                                            {
                                                values[i] = nv;
                                                if (ValueChanged != null) ValueChanged(i, nv);
                                            }
                                        };
                    j++;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
