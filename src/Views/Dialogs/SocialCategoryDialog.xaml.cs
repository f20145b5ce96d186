/*
 * Social category dialog code-behind; it only initializes its XAML.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs;

public partial class SocialCategoryDialog : Window
{
    public SocialCategoryDialog()
    {
        InitializeComponent();
    }
}
