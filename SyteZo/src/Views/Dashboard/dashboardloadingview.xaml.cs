/*
 * Splash window that, when its storyboard finishes, closes the shared modal view and then closes
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views.Dashboard
{
    /// <summary>
    /// Lógica de interacción para DashboardLoadingView.xaml
    /// </summary>
    public partial class DashboardLoadingView : Window
    {
        _MainModalView _viewModal = null;
        public DashboardLoadingView()
        {
            InitializeComponent();
        }
        private void Storyboard_Completed(object sender, System.EventArgs e)
        {
            // The modal is fetched when the animation completes, not when the window is
            // constructed.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

    }
}
