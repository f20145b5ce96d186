/*
 * User control whose code-behind only loads its XAML layout, with no handlers.
 */
using RENVENIA.ViewModels.Pages;
using System.Windows;
using System.Windows.Controls;

namespace RENVENIA.Views.Pages
{
    public partial class NotificationsView : UserControl
    {
        public NotificationsView()
        {
            InitializeComponent();
        }
    }
}
