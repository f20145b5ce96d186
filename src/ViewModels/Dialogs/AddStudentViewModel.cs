using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using RENVENIA.Data;
using RENVENIA.Models;

namespace RENVENIA.ViewModels.Dialogs;

/// <summary>
/// Form for a new student. Number and FIO are required; an existing number is refused.
/// </summary>
public partial class AddStudentViewModel : ViewModelBase
{
    private readonly string _connectionString;

    public event Action? RequestClose;

    public ObservableCollection<string> Faculties { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> BankNames { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> FinancialStatuses { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> AcademicStatuses { get; } = new ObservableCollection<string>();

    [ObservableProperty] private string _studentNumber = "";
    [ObservableProperty] private string _fio = "";
    [ObservableProperty] private string _genitiveFio = "";
    [ObservableProperty] private string _educationalGroup = "";
    [ObservableProperty] private DateTime? _dateOfEntry;
    [ObservableProperty] private string? _faculty;
    [ObservableProperty] private string _phone = "";
    [ObservableProperty] private string _bankAccountNumber = "";
    [ObservableProperty] private string? _bank;
    [ObservableProperty] private string? _financialStatus;
    [ObservableProperty] private string? _academicStatus;
    [ObservableProperty] private string _passportSeries = "";
    [ObservableProperty] private string _passportId = "";
    [ObservableProperty] private string _passportIssuingBy = "";
    [ObservableProperty] private DateTime? _passportIssuingDate;
    [ObservableProperty] private string _registration = "";
    [ObservableProperty] private DateTime? _dateOfBirth;

    public AddStudentViewModel(string? connectionString)
    {
        _connectionString = connectionString!;
        // The four lists load in one try; a failure leaves the lists after it empty, and the form
        // still opens.
        try
        {
            foreach (var f in new MySqlFacultyRepository(_connectionString).GetAllFaculties()) Faculties.Add(f.Title);

            var statusRepo = new MySqlStudentStatusRepository(_connectionString);
            foreach (var title in statusRepo.GetTitles("financial")) FinancialStatuses.Add(title);
            foreach (var title in statusRepo.GetTitles("academic")) AcademicStatuses.Add(title);

            using var conn = new MySqlConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Title FROM Banks ORDER BY Title";
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) BankNames.Add(reader.GetString(0));
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void Save()
    {
        // Whitespace alone counts as empty; every other field may stay blank.
        if (string.IsNullOrWhiteSpace(StudentNumber) || string.IsNullOrWhiteSpace(Fio))
        {
            MessageBox.Show("Укажите номер студенческого билета и ФИО.", "Внимание",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Text is trimmed, an unchosen list value becomes "" and an unset date stays null.
        var student = new Student
        {
            StudentNumber = StudentNumber.Trim(),
            Fio = Fio.Trim(),
            GenitiveFio = GenitiveFio.Trim(),
            EducationalGroup = EducationalGroup.Trim(),
            DateOfEntry = DateOfEntry,
            Faculty = Faculty ?? "",
            Phone = Phone.Trim(),
            BankAccountNumber = BankAccountNumber.Trim(),
            Bank = Bank ?? "",
            FinancialStatus = FinancialStatus ?? "",
            AcademicStatus = AcademicStatus ?? "",
            PassportSeries = PassportSeries.Trim(),
            PassportId = PassportId.Trim(),
            PassportIssuingBy = PassportIssuingBy.Trim(),
            PassportIssuingDate = PassportIssuingDate,
            Registration = Registration.Trim(),
            DateOfBirth = DateOfBirth
        };

        try
        {
            // False means the number already exists; nothing is stored and the form stays open for
            // another number.
            if (!new MySqlStudentRepository(_connectionString).AddStudent(student))
            {
                MessageBox.Show("Студент с таким номером уже существует.", "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Closes only after a successful insert.
            RequestClose?.Invoke();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}
