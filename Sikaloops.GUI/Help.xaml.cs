using System.Windows;
using System.Windows.Controls;

namespace Sikaloops.GUI
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        public Help()
        {
            // Loads the empty layout from the XAML; nothing else happens here.
            this.InitializeComponent();
        }
    }
}
