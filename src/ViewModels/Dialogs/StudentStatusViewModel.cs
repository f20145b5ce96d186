/*
 * Edits student statuses through MySqlStudentStatusRepository. Load fills Statuses from GetAll and
 * selects the first, and selecting a status copies its type, title and sort order into the form,
 * with its Id going to _editingId. Save builds one StudentStatusItem from the form, with Id set to
 * _editingId, passes it to the repository's Save, then reloads and reselects by type and title.
 * StatusType holds one of the keys of StatusTypes, and "financial" is the default for a cleared
 * form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class StudentStatusViewModel : ViewModelBase
    {
        private readonly MySqlStudentStatusRepository _repo;
        /// <summary>
        /// Id of the row in the form; 0 means the next save inserts a new row.
        /// </summary>
        private int _editingId;

        public StudentStatusViewModel(string? connectionString)
        {
            _repo = new MySqlStudentStatusRepository(connectionString!);
            Load();
        }

        /// <summary>
        /// The stored StatusType values (Key) with their captions (Value).
        /// </summary>
        public KeyValuePair<string, string>[] StatusTypes { get; } =
        [
            new("financial", "Финансовый"),
            new("academic", "Академический")
        ];

        [ObservableProperty] private ObservableCollection<StudentStatusItem> _statuses = new();
        [ObservableProperty] private StudentStatusItem? _selectedStatus;
        // Поля формы
        [ObservableProperty] private string _statusType = "financial";
        [ObservableProperty] private string _statusTitle = "";
        [ObservableProperty] private int _sortOrder;
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedStatusChanged(StudentStatusItem? value)
        {
            // A null selection resets the form to its defaults and sets _editingId to 0.
            if (value == null) { ClearFields(); return; }
            _editingId = value.Id;
            StatusType = value.StatusType;
            StatusTitle = value.Title;
            SortOrder = value.SortOrder;
        }

        private void Load()
        {
            Statuses.Clear();
            try
            {
                foreach (var item in _repo.GetAll()) Statuses.Add(item);
                // Selecting the first row runs OnSelectedStatusChanged, replacing the form fields
                // and _editingId with that row's values.
                if (Statuses.Count > 0) SelectedStatus = Statuses[0];
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ClearFields()
        {
            _editingId = 0;
            StatusType = "financial"; StatusTitle = ""; SortOrder = 0;
        }

        [RelayCommand]
        private void Add()
        {
            SelectedStatus = null;
            ClearFields();
            StatusTitle = "Новый статус";
            StatusMessage = "";
        }

        [RelayCommand]
        private void Save()
        {
            if (string.IsNullOrWhiteSpace(StatusTitle))
            {
                MessageBox.Show("Введите название статуса.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // StatusType and SortOrder are passed as they are; only the title is trimmed.
            var item = new StudentStatusItem { Id = _editingId, StatusType = StatusType, Title = StatusTitle.Trim(), SortOrder = SortOrder };
            try
            {
                _repo.Save(item);
                StatusMessage = "Сохранено!";
                // A new row gets its Id from the database, so the saved row is found again by type
                // and title.
                Load();
                foreach (var s in Statuses)
                    if (s.StatusType == item.StatusType && s.Title == item.Title) { SelectedStatus = s; break; }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Delete()
        {
            // Zero means the form holds a status that was never saved, so there is no row to
            // delete.
            if (_editingId <= 0) return;
            if (MessageBox.Show("Удалить выбранный статус?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                _repo.Delete(_editingId);
                StatusMessage = "Удалено.";
                // After the reload the first remaining status is selected and fills the form.
                Load();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
