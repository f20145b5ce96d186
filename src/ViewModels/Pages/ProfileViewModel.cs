/*
 * Backs the profile page. The constructor copies the employee's details into read-only properties
 * once, preferring a fresh database row over the signed-in object. ChangePassword validates the
 * three password fields before handing the check and the update to AuthService. Every refusal or
 * failure ends in a message box rather than an exception leaving the view model.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Models;
using RENVENIA.Services;

namespace RENVENIA.ViewModels.Pages;

public partial class ProfileViewModel : ViewModelBase
{
    private readonly Employee _employee;
    private readonly string _connectionString;

    // ── Данные сотрудника ─────────────────────────────────────────────────────

    public string Fio { get; }
    /// <summary>
    /// Computed once in the constructor; a change to the stored row shows only after the page is
    /// built again.
    /// </summary>
    public string FioFull { get; }
    public string LevelName { get; }
    public string Faculty { get; }
    public string DateOfRegistration { get; }

    // ── Смена пароля (заполняется из PasswordBox в code-behind) ───────────────

    [ObservableProperty] private string _currentPassword = "";
    [ObservableProperty] private string _newPassword = "";
    [ObservableProperty] private string _confirmPassword = "";

    public ProfileViewModel(Employee employee, string connectionString)
    {
        _employee = employee;
        _connectionString = connectionString;

        // The stored row is read again so the page shows current data; without it the signed-in
        // employee object is shown as it is.
        var e = employee;
        try
        {
            e = new MySqlEmployeeRepository(connectionString).GetById(employee.IdEmployee) ?? employee;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        Fio = e.Fio;
        FioFull = e.FioFull;
        LevelName = AccessLevel.GetName(e.LevelOfAccess);
        Faculty = e.Faculty;
        // ToShortDateString formats by the current culture.
        DateOfRegistration = e.DateOfRegistration.ToShortDateString();
    }

    [RelayCommand]
    private void ChangePassword()
    {
        // Checks run in order: empty fields, then mismatch, and only then the database, so a bad
        // confirmation costs no query.
        if (string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(NewPassword) ||
            string.IsNullOrEmpty(ConfirmPassword))
        {
            MessageBox.Show("Заполните все поля.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (NewPassword != ConfirmPassword)
        {
            MessageBox.Show("Новый пароль и подтверждение не совпадают.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            var auth = new AuthService(new MySqlEmployeeRepository(_connectionString));
            // A false result is treated as a wrong current password. The lookup uses the Fio of
            // the signed-in object, not of the row reread in the constructor.
            if (!auth.ChangePassword(_employee.Fio, CurrentPassword, NewPassword))
            {
                MessageBox.Show("Текущий пароль введён неверно.", "Внимание",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show("Пароль изменён.", "Профиль",
                            MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
