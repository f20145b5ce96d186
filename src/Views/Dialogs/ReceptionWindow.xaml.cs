using System.Windows;
using System.Windows.Input;
using RENVENIA.Models;
using RENVENIA.ViewModels.Dialogs;

namespace RENVENIA.Views.Dialogs;

public partial class ReceptionWindow : Window
{
    public ReceptionWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Row index = slot index, column index 1–5 = day; column 0 («Время») is ignored. Sorting and
    /// reordering are off in the XAML, so both indices match the view model's table.
    /// </summary>
    void ScheduleGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not ReceptionViewModel vm || !AccessLevel.Can(vm.AccessLevel, Permission.EditReceptionHours)) return;
        var cell = ScheduleGrid.CurrentCell;
        int day = ScheduleGrid.Columns.IndexOf(cell.Column);
        int slot = ScheduleGrid.Items.IndexOf(cell.Item);
        if (day < 1 || day > 5 || slot < 0) return;

        var slotVm = new EditSlotViewModel(vm.Employees, vm.GetSlotIds(day, slot), day, slot);
        new EditSlotDialog { DataContext = slotVm, Owner = this }.ShowDialog();
        if (!slotVm.Confirmed) return;
        try
        {
            vm.SaveSlot(vm.CurrentWeekType, day, slot, slotVm.Emp1Id, slotVm.Emp2Id);
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
        vm.LoadSchedule();
    }
}
