/*
 * Code-behind for the competition window; it only loads the XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class CompetitionWindow : Window
    {
        public CompetitionWindow()
        {
            InitializeComponent();
        }
    }
}
