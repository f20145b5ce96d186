/*
 * Login window code-behind. PasswordBox.Password cannot be data-bound, so the window copies the
 * password into LoginViewModel.Password itself. A reveal button swaps a masked PasswordBox for a
 * plain TextBox that shows the same text.
 */
using RENVENIA.ViewModels;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
namespace RENVENIA.Views
{
    public partial class LoginWindow : Window
    {
        private bool _passwordVisible = false;
        public LoginWindow() => InitializeComponent();
        /// <summary>
        /// Does nothing if DataContext is not a LoginViewModel; the sender must be a PasswordBox or
        /// the cast throws.
        /// </summary>
        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel vm)
                vm.Password = ((PasswordBox)sender).Password;
        }
        /// <summary>
        /// Each click flips the state. Revealing copies the password into the text box. Hiding
        /// copies the text box back into PwdBox and sets vm.Password explicitly, so the view model
        /// holds the final text.
        /// </summary>
        private void RevealButton_Click(object sender, RoutedEventArgs e)
        {
            _passwordVisible = !_passwordVisible;
            if (_passwordVisible)
            {
                PwdTextBox.Text = PwdBox.Password;
                PwdBox.Visibility = Visibility.Collapsed;
                PwdTextBox.Visibility = Visibility.Visible;
                RevealIcon.Kind = PackIconKind.EyeOff;
            }
            else
            {
                PwdBox.Password = PwdTextBox.Text;
                PwdBox.Visibility = Visibility.Visible;
                PwdTextBox.Visibility = Visibility.Collapsed;
                RevealIcon.Kind = PackIconKind.Eye;
                if (DataContext is LoginViewModel vm)
                    vm.Password = PwdBox.Password;
            }
        }
    }
}
