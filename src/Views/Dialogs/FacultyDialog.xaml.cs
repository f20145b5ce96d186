/*
 * Faculty dialog code-behind; it only builds the XAML-defined controls.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class FacultyDialog : Window
    {
        public FacultyDialog()
        {
            InitializeComponent();
        }
    }
}
