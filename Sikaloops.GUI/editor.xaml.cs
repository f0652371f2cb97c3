/*
 * Hosts the wave list, the waveform view and the track view for editing a pattern's active track,
 * and passes user actions to the host through IGUICallbacks. Wave numbers are 1-based toward the
 * host and 0-based in the list box, so calls convert with +1 or -1. Setting Pattern subscribes to
 * its active-track changes, which set Track; setting Track subscribes to slice changes, which
 * refresh the slicing buttons and slider. While the control is loaded, a 20 ms DispatcherTimer
 * polls the host for play positions and pushes them into both views.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Sikaloops.GUI
{
    /// <summary>
    /// Interaction logic for Editor.xaml
    /// </summary>
	public partial class Editor : UserControl
	{
		/// <summary>
		/// Toggles playback of the selected wave; it is enabled only when the selected item is a
		/// waveform with a length above zero.
		/// </summary>
		private class PlayStopCommand : ICommand
		{
			private Editor editor;
			public PlayStopCommand(Editor e)
			{
				editor = e;
				// Each selection change raises CanExecuteChanged so bound controls query
				// CanExecute again, and relabels the button; a negative play position means the
				// wave is not playing.
				e.waveListBox.SelectionChanged += (sender, ea) =>
				{
					if (CanExecuteChanged != null)
						CanExecuteChanged(this, EventArgs.Empty);

					int value = editor.waveListBox.SelectedIndex + 1;
					if (value > 0 && editor.pattern != null)
					{
						int pos = editor.cb.GetPlayPosition(editor.pattern.ActiveTrackIndex, value);
						if (pos < 0)
							editor.playStopButton.Content = "Play";
						else
							editor.playStopButton.Content = "Stop";
					}
				};
			}

			public event EventHandler CanExecuteChanged;

			public bool CanExecute(object parameter)
			{
				var item = editor.waveListBox.SelectedItem as IWaveform;
				if (item != null && item.Length > 0)
					return true;
				return false;
			}

			public void Execute(object parameter)
			{
				int index = editor.waveListBox.SelectedIndex + 1;
				// Requires a pattern to be set, which CanExecute does not check.
				int pos = editor.cb.GetPlayPosition(editor.pattern.ActiveTrackIndex, index);
				if (pos < 0)
				{
					editor.cb.PlayWave(editor.pattern.ActiveTrackIndex, index);
					editor.playStopButton.Content = "Stop";
				}
				else
				{
					editor.cb.StopWave(editor.pattern.ActiveTrackIndex, index);
					editor.playStopButton.Content = "Play";
				}
			}
		}

		public IGUICallbacks cb;
		private DispatcherTimer timer;
		private Pattern pattern;
		/// <summary>
		/// The old pattern's event is removed before the swap, so a replaced pattern no longer
		/// drives this editor; a null pattern selects wave 1 and disables the control.
		/// </summary>
		public Pattern Pattern
		{
			set
			{
				if (value == pattern)
					return;

				if (pattern != null)
					pattern.ActiveTrackChangedEvent -= pattern_ActiveTrackChangedEvent;

				pattern = value;
				waveView.Pattern = value;
				trackView.Pattern = value;

				if (pattern != null)
				{
					pattern.ActiveTrackChangedEvent += pattern_ActiveTrackChangedEvent;
					this.Track = pattern.ActiveTrack;
					this.IsEnabled = true;
				}
				else
				{
					SelectWave(1);
					this.IsEnabled = false;
				}
			}
		}
		private Track track;
		public Track Track
		{
			// A null track detaches the old one but leaves the slicing controls as they were.
			set
			{
				if (track != null)
					track.SlicesChangedEvent -= track_SlicesChangedEvent;

				track = value;
				waveView.Track = track;
				trackView.Track = track;

				if (track != null)
				{
					track.SlicesChangedEvent += track_SlicesChangedEvent;
					SelectWave(track.WaveIndex);
					UpdateSlicing();
				}
			}
		}
		void pattern_ActiveTrackChangedEvent(Pattern p)
		{
			this.Track = pattern.ActiveTrack;
		}
		void track_SlicesChangedEvent(Track t)
		{
			UpdateSlicing();
		}
		void UpdateSlicing()
		{
			// Callers reach this only after a non-null track is set.
			sliceUniform.IsChecked = (track.SlicingMode == Track.SlicingModes.Uniform);
			sliceAutomatic.IsChecked = (track.SlicingMode == Track.SlicingModes.Automatic);
			sliceManual.IsChecked = (track.SlicingMode == Track.SlicingModes.Manual);
			sliceUniformSlider.Value = track.Slices.Count;
		}
		/// <summary>
		/// The buttons are checked in order, and the first checked one sets the mode.
		/// </summary>
		void SlicingModeChecked(object sender, RoutedEventArgs e)
		{
			if (sliceUniform.IsChecked == true)
			{
				track.SlicingMode = Track.SlicingModes.Uniform;
				return;
			}
			if (sliceAutomatic.IsChecked == true)
			{
				track.SlicingMode = Track.SlicingModes.Automatic;
				return;
			}
			if (sliceManual.IsChecked == true)
			{
				track.SlicingMode = Track.SlicingModes.Manual;
				return;
			}
		}

		void UniformSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Slider moves reslice only in uniform mode; the value is truncated, so 3.7 gives 3
			// slices.
			if (track != null && track.SlicingMode == Track.SlicingModes.Uniform)
				track.CreateUniformSlices((int)e.NewValue);
		}
		public Editor()
		{
			InitializeComponent();
		}
		public Editor(IGUICallbacks cb)
		{
			// Any exception that reaches this dispatcher is shown in a message box and marked
			// handled, so it does not end the dispatcher loop.
			Dispatcher.CurrentDispatcher.UnhandledException += (sender, e) =>
			{
				System.Windows.MessageBox.Show(e.Exception.Message, "Sikaloops");
				e.Handled = true;
			};
			this.cb = cb;
			InitializeComponent();
			this.waveView.SetEditor(this);
			trackView.SetEditor(this);
			LoadWaveList();
			waveListBox.SelectionChanged += waveListBox_SelectionChanged;

			this.Loaded += new RoutedEventHandler(Editor_Loaded);
			this.Unloaded += new RoutedEventHandler(Editor_Unloaded);

			// Lets XAML bindings reach this editor's public members, such as PlayStop.
			DataContext = this;
		}
		public void MachineDestructor()
		{
			StopTimer();
		}
		void Editor_Loaded(object sender, RoutedEventArgs e)
		{
			StartTimer();
		}
		void Editor_Unloaded(object sender, RoutedEventArgs e)
		{
			StopTimer();
		}

		/// <summary>
		/// Takes a 1-based wave number and ignores numbers past the list; 0 gives index -1, which
		/// clears the selection.
		/// </summary>
		private void SelectWave(int index)
		{
			int i = index - 1;
			if (i < waveListBox.Items.Count) waveListBox.SelectedIndex = i;
		}

		void waveListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (waveListBox.SelectedIndex < 0)
				return;
			if (pattern != null)
			{
				// Every one of the 200 wave slots on the active track is stopped before switching,
				// so nothing from the previous choice keeps playing.
				for (int i = 1; i <= 200; i++)
					cb.StopWave(pattern.ActiveTrackIndex, i);
				pattern.ActiveTrack.WaveIndex = waveListBox.SelectedIndex + 1;
			}
			cb.SelectWave(waveListBox.SelectedIndex + 1);
		}
		private void LoadWaveList()
		{
			waveListBox.Items.Clear();
			// Exactly 200 entries are added, so list index i holds wave i+1.
			for (int i = 1; i <= 200; i++)
			{
				IWaveform w = cb.GetWaveform(i);
				waveListBox.Items.Add(w);
			}
		}
		public void WaveChanged(int index)
		{
			int i = index - 1;
			// A wave number past the end of the list reloads the whole list instead of replacing
			// one entry.
			if (i >= waveListBox.Items.Count)
			{
				LoadWaveList();
				return;
			}
			int selected = waveListBox.SelectedIndex;
			// Replacing the item can drop the selection, so the old index is restored when the
			// changed wave was the selected one.
			waveListBox.Items[i] = cb.GetWaveform(index);
			if (selected == i)
				waveListBox.SelectedIndex = selected;
			if (pattern != null)
			{
				if (index == pattern.ActiveTrack.WaveIndex)
					pattern.ActiveTrack.WaveIndex = index;
			}
		}

		public void SelectWaveFromHost(int i)
		{
			// i is 1-based, so 0 clears the selection.
			waveListBox.SelectedIndex = i - 1;
		}

		public void WLItemDoubleClick(object sender, MouseEventArgs e)
		{
			var item = sender as ListBoxItem;
			if (item == null) return;
			playStopCommand.Execute(null);
		}
		private void StartTimer()
		{
			// Each load makes a new timer; StopTimer drops it on unload or in MachineDestructor.
			timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0, 0, 0, 0, 20); //50hz refresh rate
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}
		private void StopTimer()
		{
			if (timer != null)
			{
				timer.Stop();
				timer = null;
			}
		}
		void timer_Tick(object sender, EventArgs e)
		{
			// Nothing is polled while no pattern is set or no wave is selected.
			if (pattern == null || waveListBox.SelectedIndex == -1)
				return;

			waveView.PlayPosition = cb.GetPlayPosition(pattern.ActiveTrackIndex, waveListBox.SelectedIndex + 1);
			trackView.UpdatePlayPosition(cb.GetPlayPosition());
		}

		ICommand playStopCommand;
		public ICommand PlayStop
		{
			get
			{
				// The command is created on first access, after InitializeComponent has created
				// the list box that its constructor subscribes to.
				if (playStopCommand == null)
					playStopCommand = new PlayStopCommand(this);
				return playStopCommand;
			}
		}
	}
}
