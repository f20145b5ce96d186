/*
 * Statement card code-behind; the constructor only builds the XAML controls.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class StatementCardDialog : Window
    {
        public StatementCardDialog()
        {
            InitializeComponent();
        }
    }
}
