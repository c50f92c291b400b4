/*
 * Keeps one shared modal control: GetViewModal creates it on first call and shows it, and the
 * close handler hides it by collapsing it rather than discarding it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace SyteZo.Views
{
    public partial class _MainModalView : UserControl
    {
        private static _MainModalView viewModal;
        public _MainModalView()
        {
            InitializeComponent();
        }
        public static _MainModalView GetViewModal()
        {
            // Created only once, so later calls return the same instance with its earlier state.
            viewModal = viewModal ?? new _MainModalView();
            viewModal.Visibility = Visibility.Visible;
            return viewModal;
        }

        /// <summary>
        /// Collapsed controls take no layout space.
        /// </summary>
        public void close(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al cerrar el control: " + ex.Message);
            }
        }


    }
}
