/*
 * Social work dialog code-behind, which only loads the XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs;

public partial class SocialWorkDialog : Window
{
    public SocialWorkDialog()
    {
        InitializeComponent();
    }
}
