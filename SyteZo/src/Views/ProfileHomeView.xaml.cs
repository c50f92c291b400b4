/*
 * Code-behind for a WPF user control; its constructor only loads the XAML markup.
 */
using SyteZo.ViewModel;
using System.Windows.Controls;

namespace SyteZo.Views
{
    public partial class ProfileHomeView : UserControl
    {
        public ProfileHomeView()
        {
            InitializeComponent();
        }

    }
}
