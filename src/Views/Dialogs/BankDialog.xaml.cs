/*
 * Window whose code-behind only loads its XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class BankDialog : Window
    {
        public BankDialog()
        {
            InitializeComponent();
        }
    }
}
