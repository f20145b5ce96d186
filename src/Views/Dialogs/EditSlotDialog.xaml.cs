using System.Windows;
using RENVENIA.ViewModels.Dialogs;

namespace RENVENIA.Views.Dialogs;

public partial class EditSlotDialog : Window
{
    public EditSlotDialog()
    {
        InitializeComponent();

        // Hooks up on DataContext change, so a view model set after construction can still close
        // the window.
        DataContextChanged += (_, e) =>
        {
            // The ok argument is ignored, so every RequestClose call closes the window.
            if (e.NewValue is EditSlotViewModel vm)
                vm.RequestClose += ok => { Close(); };
        };
    }
}
