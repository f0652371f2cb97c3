/*
 * Code-behind for a user control whose only behaviour is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace Sikaloops.GUI
{
	/// <summary>
	/// Interaction logic for TrackSettingsControl.xaml
	/// </summary>
	public partial class TrackSettingsControl : UserControl
	{
		public TrackSettingsControl()
		{
			this.InitializeComponent();
		}
	}
}
