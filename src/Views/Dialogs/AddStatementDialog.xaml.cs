/*
 * Dialog code-behind that lets its view model close the window and turns Enter in the search box
 * into the student search command.
 */
using RENVENIA.Views;
using System.Windows;
using System.Windows.Input;

namespace RENVENIA.Views.Dialogs;

public partial class AddStatementDialog : Window
{
    public AddStatementDialog()
    {
        InitializeComponent();
        // DataContext is read on Loaded, so a context assigned after construction is still seen.
        // Unhooking on Closed drops the view model's reference to this window.
        Loaded += (_, _) =>
        {
            if (DataContext is ViewModels.Dialogs.AddStatementViewModel vm)
                vm.RequestClose += Close;
        };
        Closed += (_, _) =>
        {
            if (DataContext is ViewModels.Dialogs.AddStatementViewModel vm)
                vm.RequestClose -= Close;
        };
    }

    void SearchBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (DataContext is ViewModels.Dialogs.AddStatementViewModel vm)
                vm.SearchStudentCommand.Execute(null);
        }
    }
}
