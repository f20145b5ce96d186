/*
 * Profile page code-behind that forwards the current, new and confirm password boxes into
 * ProfileViewModel, because PasswordBox.Password cannot be data-bound.
 */
using RENVENIA.ViewModels.Pages;
using System.Windows;
using System.Windows.Controls;

namespace RENVENIA.Views.Pages
{
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler does nothing without a ProfileViewModel DataContext and casts the sender,
        /// so it may only be wired to a PasswordBox.
        /// </summary>
        private void PwdCurrent_Changed(object s, RoutedEventArgs e)
        {
            if (DataContext is ProfileViewModel vm)
                vm.CurrentPassword = ((PasswordBox)s).Password;
        }

        private void PwdNew_Changed(object s, RoutedEventArgs e)
        {
            if (DataContext is ProfileViewModel vm)
                vm.NewPassword = ((PasswordBox)s).Password;
        }

        private void PwdConfirm_Changed(object s, RoutedEventArgs e)
        {
            if (DataContext is ProfileViewModel vm)
                vm.ConfirmPassword = ((PasswordBox)s).Password;
        }
    }
}
