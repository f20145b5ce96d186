/*
 * Manages employee accounts in a dialog. A DataView from MySqlEmployeeRepository feeds a grid, and
 * picking a row reloads that employee into the form fields by its IDEmployee. _editingId ties the
 * form to a database row, so Save, Dismiss and Restore act on the employee last loaded or created,
 * not on whatever row the grid shows. Every change reloads the list, and ShowDismissed decides
 * whether dismissed employees are part of it. Database errors are shown in a message box and leave
 * the current state as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Models;
using RENVENIA.Services;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class EmployeesViewModel : ViewModelBase
    {
        private readonly MySqlEmployeeRepository _repo;
        /// <summary>
        /// IDEmployee of the employee in the form; 0 means the next save creates a new one.
        /// </summary>
        private int _editingId = 0;

        public EmployeesViewModel(string? connectionString)
        {
            _repo = new MySqlEmployeeRepository(connectionString!);
            // Builds the level list by counting from AccessLevel.HeadAdministrator up to
            // AccessLevel.Activist inclusive. Every short between the two gets an entry, named by
            // AccessLevel.GetName.
            for (short l = AccessLevel.HeadAdministrator; l <= AccessLevel.Activist; l++)
                Levels.Add(new KeyValuePair<short, string>(l, AccessLevel.GetName(l)));
            try
            {
                // Only faculty titles are kept. If reading them fails, the error is shown and the
                // constructor goes on, so Faculties stays empty while employees still load.
                foreach (var f in new MySqlFacultyRepository(connectionString!).GetAllFaculties()) Faculties.Add(f.Title);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
            LoadEmployees();
        }

        /// <summary>Levels 1–5 with their names, for the level ComboBox (Key = level).</summary>
        public List<KeyValuePair<short, string>> Levels { get; } = new();
        public ObservableCollection<string> Faculties { get; } = new();

        [ObservableProperty] private DataView? _employees;
        [ObservableProperty] private DataRowView? _selectedRow;
        [ObservableProperty] private bool _showDismissed;
        // Поля формы
        [ObservableProperty] private string _fio = "";
        [ObservableProperty] private string _fioFull = "";
        [ObservableProperty] private short _levelOfAccess = AccessLevel.Activist;
        [ObservableProperty] private string? _faculty;
        [ObservableProperty] private string _password = "";
        [ObservableProperty] private string _statusMessage = "";

        /// <summary>
        /// Toggling the flag reruns the query with the new value and replaces the whole DataView.
        /// </summary>
        partial void OnShowDismissedChanged(bool value) => LoadEmployees();

        /// <summary>
        /// A null selection (also after a reload) leaves the form as it is.
        /// </summary>
        partial void OnSelectedRowChanged(DataRowView? value)
        {
            if (value == null) return;
            try
            {
                // The form is filled from a fresh repository read rather than from the grid row's
                // cells. If the employee is no longer found, the form keeps its previous contents
                // and _editingId.
                var emp = _repo.GetById(Convert.ToInt32(value["IDEmployee"]));
                if (emp == null) return;
                _editingId = emp.IdEmployee;
                Fio = emp.Fio;
                FioFull = emp.FioFull;
                LevelOfAccess = emp.LevelOfAccess;
                Faculty = emp.Faculty;
                // The stored password is never shown. The field is cleared so that a save without
                // typing leaves the password unchanged.
                Password = "";
                StatusMessage = "";
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void LoadEmployees()
        {
            try
            {
                Employees = _repo.GetAllEmployees(ShowDismissed).DefaultView;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void New()
        {
            // Clearing the selection does not touch the form, because a null row is ignored, so
            // the fields are reset explicitly below.
            SelectedRow = null;
            _editingId = 0;
            Fio = ""; FioFull = ""; LevelOfAccess = AccessLevel.Activist; Faculty = null; Password = "";
            StatusMessage = "";
        }

        [RelayCommand]
        private void Save()
        {
            if (string.IsNullOrWhiteSpace(Fio)) { MessageBox.Show("Введите ФИО сотрудника.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Only a new employee must have a password. For an existing one, an empty field means
            // the current password is kept.
            if (_editingId == 0 && string.IsNullOrWhiteSpace(Password))
            {
                MessageBox.Show("Для нового сотрудника нужно задать пароль.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A Faculty of null (none chosen) is sent as an empty string, and all text fields are
            // trimmed.
            var emp = new Employee
            {
                IdEmployee = _editingId,
                Fio = Fio.Trim(),
                FioFull = FioFull.Trim(),
                LevelOfAccess = LevelOfAccess,
                Faculty = Faculty ?? ""
            };
            try
            {
                // CreateEmployee returns the new id, which becomes _editingId. A second Save on
                // the same form then updates this employee instead of creating another one.
                if (_editingId == 0)
                    _editingId = _repo.CreateEmployee(emp, Password);
                else
                {
                    _repo.UpdateEmployee(emp);
                    // A password typed for an existing employee replaces the stored one.
                    if (!string.IsNullOrWhiteSpace(Password))
                        _repo.UpdatePassword(_editingId, PasswordHasher.Hash(Password));
                }
                // The password field is emptied after success, so the next Save of the same
                // employee does not write the password again.
                Password = "";
                StatusMessage = "Сохранено!";
                LoadEmployees();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Dismiss() => SetDismissed(true);

        [RelayCommand]
        private void Restore() => SetDismissed(false);

        /// <summary>
        /// Acts on _editingId, the employee in the form. With ShowDismissed off, a dismissed
        /// employee disappears from the grid after the reload but stays in the form, so Restore can
        /// still be run on it.
        /// </summary>
        private void SetDismissed(bool dismissed)
        {
            if (_editingId == 0) { MessageBox.Show("Выберите сотрудника.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            try
            {
                _repo.SetDismissed(_editingId, dismissed);
                StatusMessage = dismissed ? "Сотрудник деактивирован." : "Сотрудник восстановлен.";
                LoadEmployees();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
