/*
 * Section dialog code-behind; construction only loads the XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs;

public partial class SectionDialog : Window
{
    public SectionDialog()
    {
        InitializeComponent();
    }
}
