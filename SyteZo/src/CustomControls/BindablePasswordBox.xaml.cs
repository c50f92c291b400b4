/*
 * Exposes the entered password of the child control txtPassword as a bindable SecureString
 * dependency property named Password, so a view model can receive it through data binding. Each
 * PasswordChanged event copies the child's SecurePassword into Password. Values flow only outward:
 * nothing here pushes a Password set from outside back into the child.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.CustomControls
{
    /// <summary>
    /// Lógica de interacción para BindablePasswordBox.xaml
    /// </summary>
    public partial class BindablePasswordBox : UserControl
    {
        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// The property is registered without metadata, so it stays null until the first keystroke.
        /// Its default binding mode is one-way, so a binding needs OneWayToSource or TwoWay to
        /// deliver the value to a view model.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(SecureString), typeof(BindablePasswordBox));

        public BindablePasswordBox()
        {
            InitializeComponent();
            txtPassword.PasswordChanged += OnPasswordChanged;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Usa SecurePassword directamente
            Password = txtPassword.SecurePassword;
        }
    }
}
