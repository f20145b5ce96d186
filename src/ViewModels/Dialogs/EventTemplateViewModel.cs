/*
 * Attaches an Excel template file path to each event. Load reads all events with their stored
 * paths; selecting one copies its path into TemplatePath and lists the {{...}} placeholders found
 * in that file. Browse only changes the path in the form: nothing reaches the database until Save
 * or Clear, and both go through StorePath. StorePath writes the path, reloads the list and
 * reselects the same event by id, which refreshes TemplatePath and the placeholders from what was
 * stored.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    /// <summary>
    /// An event with the path of its Excel template; the path is "" when none is set.
    /// </summary>
    public class EventTemplateItem
    {
        public int Id { get; set; }
        public string Title { get; set; } = "";
        public DateTime Date { get; set; }
        public string TemplatePath { get; set; } = "";
        public override string ToString() => Title;
    }

    public partial class EventTemplateViewModel : ViewModelBase
    {
        private readonly string _connectionString;

        public EventTemplateViewModel(string? connectionString)
        {
            _connectionString = connectionString!;
            Load();
        }
        [ObservableProperty] private ObservableCollection<EventTemplateItem> _events = new();
        [ObservableProperty] private EventTemplateItem? _selectedEvent;
        [ObservableProperty] private string _templatePath = "";
        [ObservableProperty] private ObservableCollection<string> _placeholders = new();
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedEventChanged(EventTemplateItem? value)
        {
            // Selecting an event discards any browsed but unsaved path. A null selection gives an
            // empty path, and LoadPlaceholders then just clears the list.
            TemplatePath = value?.TemplatePath ?? "";
            StatusMessage = "";
            LoadPlaceholders();
        }

        private void Load()
        {
            Events.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                // IFNULL turns a missing path into "", matching StorePath, which writes "" as
                // NULL, so GetString never meets a NULL here. Newest dates come first, and events
                // on the same date are ordered by descending id.
                cmd.CommandText = "SELECT IdEvent, TitleEvent, DateOfEvent, IFNULL(TemplatePath,'') FROM Events ORDER BY DateOfEvent DESC, IdEvent DESC";
                using var rd = cmd.ExecuteReader();
                while (rd.Read())
                    Events.Add(new EventTemplateItem
                    {
                        Id = rd.GetInt32(0),
                        Title = rd.GetString(1),
                        Date = rd.GetDateTime(2),
                        TemplatePath = rd.GetString(3)
                    });
                // No row is selected here: selecting one reads its template file, and a missing
                // file would show an error before the window opens.
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Lists the {{...}} placeholders of the file in TemplatePath; nothing when it is empty.
        /// </summary>
        private void LoadPlaceholders()
        {
            Placeholders.Clear();
            if (string.IsNullOrWhiteSpace(TemplatePath)) return;
            try
            {
                // If the file cannot be read, the error is shown and the path stays in
                // TemplatePath, so it can still be changed or saved.
                foreach (var p in ExcelTemplateEngine.GetPlaceholders(TemplatePath)) Placeholders.Add(p);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка чтения шаблона", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Browse()
        {
            if (SelectedEvent == null) { MessageBox.Show("Выберите мероприятие.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            var dlg = new OpenFileDialog
            {
                Title  = "Выберите шаблон Excel",
                Filter = "Шаблоны Excel (*.xlsx)|*.xlsx"
            };
            // A cancelled dialog leaves the current path and placeholders untouched.
            if (dlg.ShowDialog() != true) return;
            TemplatePath = dlg.FileName;
            StatusMessage = "";
            LoadPlaceholders();
        }

        [RelayCommand]
        private void Save()
        {
            if (SelectedEvent == null) { MessageBox.Show("Выберите мероприятие.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // The path is trimmed before saving. A path of only spaces becomes "" and is stored as
            // NULL, the same as Clear.
            StorePath(TemplatePath.Trim());
        }

        [RelayCommand]
        private void Clear()
        {
            if (SelectedEvent == null) return;
            StorePath("");
        }

        /// <summary>
        /// Writes the path of the selected event; an empty path is stored as NULL.
        /// </summary>
        private void StorePath(string path)
        {
            // The id is taken before Load because Load rebuilds Events with new item objects, so
            // the old selection can only be matched again by id.
            int id = SelectedEvent!.Id;
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE Events SET TemplatePath=@P WHERE IdEvent=@ID";
                cmd.Parameters.AddWithValue("@P", path.Length == 0 ? (object)DBNull.Value : path);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.ExecuteNonQuery();

                Load();
                // Reselecting runs OnSelectedEventChanged, which reloads TemplatePath and
                // placeholders from the stored value and clears StatusMessage. That is why the
                // status text is set after this loop; set earlier, it would be wiped.
                foreach (var it in Events) if (it.Id == id) { SelectedEvent = it; break; }
                StatusMessage = path.Length == 0 ? "Шаблон убран." : "Сохранено!";
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
