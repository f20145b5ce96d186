/*
 * Code-behind for the employees window; it only builds its XAML.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class EmployeesWindow : Window
    {
        public EmployeesWindow()
        {
            InitializeComponent();
        }
    }
}
