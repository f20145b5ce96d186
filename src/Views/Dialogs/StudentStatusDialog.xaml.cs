/*
 * Student status dialog code-behind; it only loads its XAML.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs;

public partial class StudentStatusDialog : Window
{
    public StudentStatusDialog()
    {
        InitializeComponent();
    }
}
