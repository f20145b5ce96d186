/*
 * Dashboard page code-behind; it only builds the XAML-defined layout.
 */
using System.Windows.Controls;

namespace RENVENIA.Views.Pages
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
