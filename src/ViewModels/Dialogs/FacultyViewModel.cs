/*
 * Maintains the Faculty table, where the title is the row's key. Load lists faculties by title and
 * selects the first; selecting one copies Title and Dean into the form and remembers the title in
 * _originalTitle. Save updates the row found by _originalTitle when it still exists and inserts
 * otherwise, so renaming a faculty is an update rather than a new row. Delete removes the row by
 * _originalTitle, not by the title currently typed.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    /// <summary>
    /// A Faculty row; Title is the key. ToString returns Title so that lists display it.
    /// </summary>
    public class FacultyItem
    {
        public string Title { get; set; } = "";
        public string Dean { get; set; } = "";
        public override string ToString() => Title;
    }

    public partial class FacultyViewModel : ViewModelBase
    {
        private readonly string _connectionString;
        /// <summary>
        /// The title the edited row had when it was selected; the UPDATE finds the row by it, so the
        /// title itself can be changed. Empty means the next save inserts a new row.
        /// </summary>
        private string _originalTitle = "";

        public FacultyViewModel(string? connectionString)
        {
            _connectionString = connectionString!;
            Load();
        }
        [ObservableProperty] private ObservableCollection<FacultyItem> _faculties = new();
        [ObservableProperty] private FacultyItem? _selectedFaculty;
        // Поля формы
        [ObservableProperty] private string _facultyTitle = "";
        [ObservableProperty] private string _dean = "";
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedFacultyChanged(FacultyItem? value)
        {
            // A null selection empties the form and _originalTitle, so the next Save inserts.
            if (value == null) { ClearFields(); return; }
            FacultyTitle = value.Title;
            Dean = value.Dean;
            _originalTitle = value.Title;
        }

        private void Load()
        {
            Faculties.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                // Ordered by title, so Load's first selection is the first faculty in title order.
                cmd.CommandText = "SELECT Title, IFNULL(Dean,'') FROM Faculty ORDER BY Title";
                using var rd = cmd.ExecuteReader();
                while (rd.Read())
                    Faculties.Add(new FacultyItem { Title = rd.GetString(0), Dean = rd.GetString(1) });
                if (Faculties.Count > 0) SelectedFaculty = Faculties[0];
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ClearFields()
        {
            FacultyTitle = ""; Dean = ""; _originalTitle = "";
        }

        [RelayCommand]
        private void Add()
        {
            SelectedFaculty = null;
            ClearFields();
            StatusMessage = "";
        }

        [RelayCommand]
        private void Save()
        {
            string title = FacultyTitle.Trim();
            if (title.Length == 0) { MessageBox.Show("Введите название факультета.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();

                long exists = 0;
                // An empty _originalTitle skips the check and leaves exists at 0, which makes the
                // statement an INSERT.
                if (_originalTitle.Length > 0)
                {
                    using var chk = conn.CreateCommand();
                    chk.CommandText = "SELECT COUNT(*) FROM Faculty WHERE Title=@Orig";
                    chk.Parameters.AddWithValue("@Orig", _originalTitle);
                    exists = Convert.ToInt64(chk.ExecuteScalar());
                }

                using var cmd = conn.CreateCommand();
                // Example: selecting "Law" and typing "Law School" runs an UPDATE with WHERE
                // Title='Law'. If "Law" has been deleted in the meantime, the count is 0 and "Law
                // School" is inserted instead.
                cmd.CommandText = exists > 0
                    ? "UPDATE Faculty SET Title=@T, Dean=@D WHERE Title=@Orig"
                    : "INSERT INTO Faculty(Title, Dean) VALUES(@T, @D)";
                cmd.Parameters.AddWithValue("@T", title);
                // A blank dean is stored as NULL; Load reads it back through IFNULL as "".
                cmd.Parameters.AddWithValue("@D", string.IsNullOrWhiteSpace(Dean) ? (object)DBNull.Value : Dean.Trim());
                // @Orig is added for both statements, but the INSERT does not reference it.
                cmd.Parameters.AddWithValue("@Orig", _originalTitle);
                cmd.ExecuteNonQuery();

                StatusMessage = "Сохранено!";
                Load();
                FacultyItem? sel = Faculties.Count > 0 ? Faculties[0] : null;
                // The saved faculty is found again by its new trimmed title; if none matches, the
                // first faculty stays selected. StatusMessage set above is kept, since selecting
                // does not reset it.
                foreach (var it in Faculties) if (it.Title == title) { sel = it; break; }
                SelectedFaculty = sel;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Delete()
        {
            // A new, unsaved faculty has nothing to delete.
            if (_originalTitle.Length == 0) return;
            if (MessageBox.Show("Удалить выбранный факультет?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Faculty WHERE Title=@T";
                cmd.Parameters.AddWithValue("@T", _originalTitle);
                cmd.ExecuteNonQuery();
                // Load selects the first remaining faculty. Setting the selection to null
                // afterwards clears the form and _originalTitle instead.
                StatusMessage = "Удалено."; Load(); SelectedFaculty = null;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
