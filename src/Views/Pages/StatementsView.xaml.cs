/*
 * Statements page code-behind that turns a double-click on a data grid row into
 * StatementsViewModel.OpenStatementCommand.
 */
using RENVENIA.ViewModels.Pages;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENVENIA.Views.Pages
{
    public partial class StatementsView : UserControl
    {
        public StatementsView()
        {
            InitializeComponent();
        }
        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement returns the row holding the clicked element; double-clicks on
            // headers or empty grid space yield no DataGridRow and are ignored.
            if (DataGrid.ContainerFromElement((DataGrid)sender,
                e.OriginalSource as System.Windows.DependencyObject) is not DataGridRow) return;
            if (DataContext is StatementsViewModel vm)
                vm.OpenStatementCommand.Execute(null);
        }
    }
}
