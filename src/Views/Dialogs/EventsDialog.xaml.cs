/*
 * Events dialog code-behind, doing nothing beyond loading its XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class EventsDialog : Window
    {
        public EventsDialog()
        {
            InitializeComponent();
        }
    }
}
