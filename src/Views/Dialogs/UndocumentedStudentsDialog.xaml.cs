/*
 * Code-behind for the undocumented students list; it only loads XAML.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class UndocumentedStudentsDialog : Window
    {
        public UndocumentedStudentsDialog()
        {
            InitializeComponent();
        }
    }
}
