/*
 * Reads the reception schedule for the week type picked by IsNumerator (1 when true, 2 otherwise)
 * and builds a DataTable for binding as ScheduleView: one time column plus one column per weekday.
 * Slot employee ids are kept next to the display names so callers can look them up by day and
 * slot. Changing IsNumerator reloads the grid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Linq;

namespace RENVENIA.ViewModels.Dialogs;

public partial class ReceptionViewModel : ViewModelBase
{
    private readonly MySqlReceptionRepository          _repo;
    private readonly List<Employee>                    _employees;
    /// <summary>
    /// Index 0 is blank so day numbers 1–5 index the array directly; the entries also serve as
    /// column names.
    /// </summary>
    private readonly static string[]                   _dayNames = ["", "Пн","Вт","Ср","Чт","Пт"];

    /// <summary>
    /// Starts with a zero-length slot dimension and is replaced on each load.
    /// </summary>
    private string[,][] _schedule = new string[6, 0][];  // [day, slotIndex][]
    private int[,][]    _scheduleIds = new int[6, 0][]; // [day, slotIndex][]

    public readonly short AccessLevel;

    [ObservableProperty] private DataView? _scheduleView;
    [ObservableProperty] private bool      _isNumerator = true;
    [ObservableProperty] private string    _statusMessage = "";

    public ReceptionViewModel(short accessLevel, string connectionString)
    {
        AccessLevel = accessLevel;
        _repo      = new MySqlReceptionRepository(connectionString);
        _employees = new MySqlEmployeeRepository(connectionString).GetActiveEmployees();
        LoadSchedule();
    }

    public void LoadSchedule()
    {
        try
        {
            int weekType = IsNumerator ? 1 : 2;
            _schedule    = _repo.GetSchedule(weekType);
            _scheduleIds = _repo.GetScheduleIds(weekType);

            var dt = new System.Data.DataTable();
            dt.Columns.Add("Время");
            for (int d = 1; d <= 5; d++) dt.Columns.Add(_dayNames[d]);

            for (int s = 0; s < MySqlReceptionRepository.Slots.Length; s++)
            {
                var row = dt.NewRow();
                row["Время"] = MySqlReceptionRepository.SlotLabel(s);
                for (int d = 1; d <= 5; d++)
                {
                    var names = _schedule[d, s];
                    // Several names in one slot become one cell, one name per line.
                    row[_dayNames[d]] = names.Length > 0 ? string.Join("\n", names) : "";
                }
                dt.Rows.Add(row);
            }
            ScheduleView  = dt.DefaultView;
            StatusMessage = "";
        }
        catch (Exception ex)
        {
            // On failure the previous ScheduleView is left unchanged.
            MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    /// <summary>
    /// Gives an empty array when no ids are loaded or the slot entry is null.
    /// </summary>
    public int[] GetSlotIds(int day, int slotIndex) =>
        _scheduleIds == null ? [] : (_scheduleIds[day, slotIndex] ?? []);

    public List<Employee> Employees => _employees;

    /// <summary>
    /// Writes to the repository without reloading. Callers must call LoadSchedule to see the
    /// change, and they pass the week type explicitly.
    /// </summary>
    public void SaveSlot(int weekType, int day, int slotIndex, int? emp1, int? emp2) =>
        _repo.SetSlot(weekType, day, slotIndex, emp1, emp2);
    public int CurrentWeekType => IsNumerator ? 1 : 2;

    partial void OnIsNumeratorChanged(bool value) => LoadSchedule();
}
