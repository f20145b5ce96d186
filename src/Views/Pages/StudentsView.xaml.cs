/*
 * Students page code-behind that turns a double-click on a data grid row into
 * StudentsViewModel.OpenStudentCardCommand, run with a null parameter.
 */
using RENVENIA.ViewModels.Pages;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENVENIA.Views.Pages
{
    public partial class StudentsView : UserControl
    {
        public StudentsView()
        {
            InitializeComponent();
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource may not be a DependencyObject, so it is checked first. Only clicks
            // inside an actual row reach the command.
            if (e.OriginalSource is not System.Windows.DependencyObject src) return;
            var row = DataGrid.ContainerFromElement((DataGrid)sender, src);
            if (row is not DataGridRow) return;
            if (DataContext is StudentsViewModel vm)
                vm.OpenStudentCardCommand.Execute(null);
        }
    }
}
