/*
 * Backs the student search page. The constructor fills the faculty filter and runs a first search,
 * then repeats Search whenever WatchForChanges sees the Student table's latest UpdatedAt move.
 * Search replaces Students with a new collection built from the five filter fields. The card, add
 * and new-statement commands open dialogs through the shared IDialogService; card and add search
 * again afterwards.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Infrastructure;
using RENVENIA.Models;

namespace RENVENIA.ViewModels.Pages;

public partial class StudentsViewModel : ViewModelBase
{
    private readonly IDialogService _dialogs;
    private readonly Employee _employee;
    private readonly MySqlStudentRepository _repo;

    /// <summary>Факультеты для фильтра; первая, пустая строка означает «все».</summary>
    public ObservableCollection<string> Faculties { get; } = new ObservableCollection<string> { "" };

    [ObservableProperty] private string _searchNumber = "";
    [ObservableProperty] private string _searchFio = "";
    [ObservableProperty] private string _searchGroup = "";
    /// <summary>
    /// Selecting the empty first entry of Faculties sends an empty string here, which Search passes
    /// on as the faculty value.
    /// </summary>
    [ObservableProperty] private string _searchFaculty = "";
    [ObservableProperty] private string _searchPhone = "";

    [ObservableProperty] private ObservableCollection<Student> _students = new();
    [ObservableProperty] private Student? _selectedStudent;

    /// <summary>
    /// Read from the level on each access; AddStudent checks it again before opening the dialog.
    /// </summary>
    public bool CanAddStudent => AccessLevel.Can(_employee.LevelOfAccess, Permission.AddEditStudents);

    public StudentsViewModel(IDialogService dialogs, Employee employee, string connectionString)
    {
        _dialogs = dialogs;
        _employee = employee;
        _repo = new MySqlStudentRepository(connectionString);

        try
        {
            // On failure only the empty first entry remains, and the page still loads and
            // searches.
            foreach (var f in new MySqlFacultyRepository(connectionString).GetAllFaculties())
                Faculties.Add(f.Title);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        Search();

        // Other workstations change students too: the list is searched again whenever the latest
        // UpdatedAt in the Student table moves.
        WatchForChanges(_repo.GetMaxUpdatedAt, Search);
    }

    [RelayCommand]
    private void Search()
    {
        try
        {
            // A null SearchFaculty goes to the repository as an empty string; the other four
            // fields are passed as they are.
            Students = new ObservableCollection<Student>(
                _repo.SearchStudents(SearchNumber, SearchFio, SearchGroup, SearchFaculty ?? "", SearchPhone));
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void OpenStudentCard()
    {
        if (SelectedStudent == null)
        {
            MessageBox.Show("Выберите студента из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The dialog is given the employee's id and level along with the student; Search then
        // picks up any change.
        _dialogs.ShowStudentCard(SelectedStudent, _employee.IdEmployee, _employee.LevelOfAccess);
        Search();
    }

    [RelayCommand]
    private void AddStudent()
    {
        if (!CanAddStudent) return;
        _dialogs.ShowAddStudent();
        Search();
    }

    [RelayCommand]
    private void NewStatement()
    {
        if (SelectedStudent is not { } s)
        {
            MessageBox.Show("Выберите студента из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Pre-fills the new statement with the selected student's number, name, group and faculty;
        // no search follows this dialog.
        _dialogs.ShowAddStatement(_employee.IdEmployee, s.StudentNumber, s.Fio, s.EducationalGroup, s.Faculty);
    }
}
