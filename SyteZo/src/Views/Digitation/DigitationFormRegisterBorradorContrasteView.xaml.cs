/*
 * A WPF window that the user drags by its bar panel by sending the window a Win32 caption-click
 * message, and that closes from its close button or the F7 key.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterBorradorContrasteView : Window
    {
        /// <summary>
        /// SendMessage delivers the message to the window procedure and returns only after it has
        /// been handled.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public DigitationFormRegisterBorradorContrasteView()
        {
            InitializeComponent();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The helper gives the native handle behind this WPF window, which SendMessage needs.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // WM_NCLBUTTONDOWN on the caption area drags the borderless window
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F7)
            {
                // F7 reuses the close handler, passing nulls because that handler ignores its
                // arguments.
                btnCerrar_Click(null, null);
            }
        }

        private void btnCerrar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
