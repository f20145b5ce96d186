/*
 * The constructor fills EmployeeFios with the FIO of each employee returned by GetActiveEmployees.
 * Login then passes the chosen FIO and the typed password to AuthService.Login. A null result is
 * reported through ErrorMessage and an exception through a message box. A found employee is handed
 * to LoginSucceeded subscribers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Models;
using RENVENIA.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RENVENIA.ViewModels;

/// <summary>
/// Sign-in: an active employee is chosen by FIO and the password is checked by AuthService.
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    private readonly AuthService _auth;

    public LoginViewModel(AuthService auth)
    {
        _auth = auth;
        try
        {
            foreach (var fio in auth.GetActiveEmployees().Select(e => e.Fio))
                EmployeeFios.Add(fio);
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    public ObservableCollection<string> EmployeeFios { get; } = new();

    [ObservableProperty] private string? _selectedFio;
    /// <summary>Set by LoginWindow's code-behind, since PasswordBox.Password cannot be bound.</summary>
    [ObservableProperty] private string _password = "";
    [ObservableProperty] private string _errorMessage = "";

    public event Action<Employee>? LoginSucceeded;

    [RelayCommand]
    private void Login()
    {
        // Nothing is sent to AuthService until an employee is chosen.
        if (string.IsNullOrEmpty(SelectedFio)) { ErrorMessage = "Выберите сотрудника."; return; }

        Employee? emp;
        try { emp = _auth.Login(SelectedFio, Password); }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); return; }

        if (emp == null) { ErrorMessage = "Неверный пароль или сотрудник не найден."; return; }
        ErrorMessage = "";
        LoginSucceeded?.Invoke(emp);
    }
}
