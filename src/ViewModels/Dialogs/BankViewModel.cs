using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class BankViewModel : ViewModelBase
    {
        private readonly string _connectionString;
        /// <summary>
        /// The title the edited row had when it was selected; the UPDATE finds the row by it. Empty
        /// means the next save inserts a new row.
        /// </summary>
        private string _originalTitle = "";

        public BankViewModel(string? connectionString)
        {
            _connectionString = connectionString!;
            Load();
        }
        [ObservableProperty] private ObservableCollection<string> _banks = new();
        [ObservableProperty] private string? _selectedBank;
        [ObservableProperty] private string _bankTitle = "";
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedBankChanged(string? value)
        {
            // Selecting a row sets both the text to edit and the key the UPDATE will match.
            BankTitle = value ?? "";
            _originalTitle = value ?? "";
        }

        private void Load()
        {
            Banks.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Title FROM Banks ORDER BY Title";
                using var rd = cmd.ExecuteReader();
                while (rd.Read()) Banks.Add(rd.GetString(0));
                // The first bank is selected after every load, so the edit box is filled whenever
                // banks exist.
                if (Banks.Count > 0) SelectedBank = Banks[0];
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Add()
        {
            // Empties _originalTitle, so the next Save inserts.
            SelectedBank = null;
            BankTitle = ""; _originalTitle = "";
            StatusMessage = "";
        }

        [RelayCommand]
        private void Save()
        {
            string title = BankTitle.Trim();
            if (title.Length == 0) { MessageBox.Show("Введите название банка.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();

                long exists = 0;
                // When the original row is gone meanwhile, exists stays 0 and the save inserts
                // instead of updating nothing.
                if (_originalTitle.Length > 0)
                {
                    using var chk = conn.CreateCommand();
                    chk.CommandText = "SELECT COUNT(*) FROM Banks WHERE Title=@Orig";
                    chk.Parameters.AddWithValue("@Orig", _originalTitle);
                    exists = Convert.ToInt64(chk.ExecuteScalar());
                }

                using var cmd = conn.CreateCommand();
                cmd.CommandText = exists > 0
                    ? "UPDATE Banks SET Title=@T WHERE Title=@Orig"
                    : "INSERT INTO Banks(Title) VALUES(@T)";
                cmd.Parameters.AddWithValue("@T", title);
                cmd.Parameters.AddWithValue("@Orig", _originalTitle);
                cmd.ExecuteNonQuery();

                StatusMessage = "Сохранено!";
                // Load selects the first bank; the loop then moves to the saved title, which also
                // resets _originalTitle to it.
                Load();
                string? sel = Banks.Count > 0 ? Banks[0] : null;
                // Exact, case-sensitive comparison; with no match the first bank stays selected.
                foreach (var b in Banks) if (b == title) { sel = b; break; }
                SelectedBank = sel;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Delete()
        {
            // With nothing selected there is nothing to delete.
            if (_originalTitle.Length == 0) return;
            if (MessageBox.Show("Удалить выбранный банк?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Banks WHERE Title=@T";
                cmd.Parameters.AddWithValue("@T", _originalTitle);
                cmd.ExecuteNonQuery();
                // Clearing after Load drops the first-row selection it made, so the form is blank
                // after a delete.
                StatusMessage = "Удалено."; Load(); SelectedBank = null;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
