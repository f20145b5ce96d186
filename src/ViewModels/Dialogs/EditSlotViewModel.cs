using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Models;

namespace RENVENIA.ViewModels.Dialogs;

/// <summary>
/// Chooses up to two employees for one reception slot. The caller reads Confirmed, Emp1Id and
/// Emp2Id after the dialog has closed.
/// </summary>
public partial class EditSlotViewModel : ViewModelBase
{
    private static readonly string[] _dayNames = ["", "Пн", "Вт", "Ср", "Чт", "Пт"];

    /// <summary>
    /// The first entry is null and stands for an empty place.
    /// </summary>
    public List<Employee?> Choices { get; }
    public string Title { get; }

    [ObservableProperty] private Employee? _emp1;
    [ObservableProperty] private Employee? _emp2;

    public bool Confirmed { get; private set; }
    public int? Emp1Id => Emp1?.IdEmployee;
    public int? Emp2Id => Emp2?.IdEmployee;

    public event Action<bool>? RequestClose;

    public EditSlotViewModel(List<Employee> employees, int[] currentIds, int day, int slotIndex)
    {
        Choices = [null, .. employees];
        Title = $"{_dayNames[day]}, {MySqlReceptionRepository.SlotLabel(slotIndex)}";
        // An id that is not among the active employees leaves that place empty.
        if (currentIds.Length > 0) _emp1 = employees.FirstOrDefault(e => e.IdEmployee == currentIds[0]);
        if (currentIds.Length > 1) _emp2 = employees.FirstOrDefault(e => e.IdEmployee == currentIds[1]);
    }

    [RelayCommand]
    private void Ok()
    {
        Confirmed = true;
        RequestClose?.Invoke(true);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false);
}
