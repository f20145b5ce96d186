/*
 * Event template dialog code-behind; it only initializes the XAML layout.
 */
using System.Windows;

namespace RENVENIA.Views.Dialogs
{
    public partial class EventTemplateDialog : Window
    {
        public EventTemplateDialog()
        {
            InitializeComponent();
        }
    }
}
