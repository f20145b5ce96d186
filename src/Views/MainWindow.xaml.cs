/*
 * Main window code-behind that reacts to the view model's logout request by showing the login
 * screen and closing itself.
 */
using RENVENIA.Views.Dialogs;
using RENVENIA.ViewModels;
using System.Windows;

namespace RENVENIA.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // The handler is hooked on Loaded and unhooked on Closed, so it lives only while the
        // window is open.
        Loaded += (_, _) =>
        {
            if (DataContext is MainViewModel vm)
                vm.LogoutRequested += OnLogout;
        };
        Closed += (_, _) =>
        {
            if (DataContext is MainViewModel vm)
                vm.LogoutRequested -= OnLogout;
        };
    }

    void OnLogout()
    {
        ((App)Application.Current).ShowLogin();
        Close();
    }
}
