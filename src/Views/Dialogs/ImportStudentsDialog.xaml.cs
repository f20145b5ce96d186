/*
 * Code-behind for the student import dialog; it only loads XAML.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class ImportStudentsDialog : Window
    {
        public ImportStudentsDialog()
        {
            InitializeComponent();
        }
    }
}
