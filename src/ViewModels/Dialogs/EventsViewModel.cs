/*
 * Edits the Events table directly through MySqlConnection. Load reads every event joined with its
 * section title, and selecting an EventItem copies its columns into the form fields and into
 * _editingId. Save chooses between UPDATE and INSERT by checking whether _editingId still names an
 * existing row, then reloads and reselects the saved event by its id. Load selects the first event
 * whenever there is one, so any reload also moves the form to that row until the caller picks
 * another. Sections are read once in the constructor; a failure there is shown and the events
 * still load.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using RENVENIA.Data;
using RENVENIA.Models;
using System.Collections.ObjectModel;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    /// <summary>
    /// An Events row as read by Load, with the title of its section for display.
    /// </summary>
    public class EventItem
    {
        public int Id { get; set; }
        public string Title { get; set; } = "";
        public DateTime Date { get; set; }
        public int SectionId { get; set; }
        public string SectionTitle { get; set; } = "";
        public int NumberOfPlaces { get; set; }
        public int Quota { get; set; }
        public override string ToString() => Title;
    }

    public partial class EventsViewModel : ViewModelBase
    {
        private readonly string _connectionString;
        /// <summary>
        /// IdEvent of the row being edited; 0 means the next save inserts a new row, and the
        /// database assigns its id (AUTO_INCREMENT).
        /// </summary>
        private int _editingId = 0;

        public EventsViewModel(string? connectionString)
        {
            _connectionString = connectionString!;
            try
            {
                foreach (var s in new MySqlSectionRepository(_connectionString).GetAllSections()) Sections.Add(s);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
            Load();
        }

        public ObservableCollection<Section> Sections { get; } = new();
        [ObservableProperty] private ObservableCollection<EventItem> _events = new();
        [ObservableProperty] private EventItem? _selectedEvent;
        // Поля формы
        [ObservableProperty] private string _eventTitle = "";
        [ObservableProperty] private DateTime? _eventDate;
        [ObservableProperty] private int? _eventSectionId;
        [ObservableProperty] private int _numberOfPlaces;
        [ObservableProperty] private int _quota;
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedEventChanged(EventItem? value)
        {
            // A null selection empties the form and sets _editingId to 0, so the next Save
            // inserts.
            if (value == null) { ClearFields(); return; }
            _editingId = value.Id;
            EventTitle = value.Title;
            EventDate = value.Date;
            EventSectionId = value.SectionId;
            NumberOfPlaces = value.NumberOfPlaces;
            Quota = value.Quota;
        }

        private void Load()
        {
            Events.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                // The LEFT JOIN keeps events whose IDSection matches no Section row; their
                // SectionTitle comes back as "" through IFNULL.
                cmd.CommandText = @"SELECT e.IdEvent, e.TitleEvent, e.DateOfEvent, e.IDSection, IFNULL(s.Title,''),
                                           e.NumberOfPlaces, e.Quota
                                    FROM Events e LEFT JOIN Section s ON s.IDSection = e.IDSection
                                    ORDER BY e.DateOfEvent DESC, e.IdEvent DESC";
                using var rd = cmd.ExecuteReader();
                while (rd.Read())
                    Events.Add(new EventItem
                    {
                        Id = rd.GetInt32(0),
                        Title = rd.GetString(1),
                        Date = rd.GetDateTime(2),
                        SectionId = rd.GetInt32(3),
                        SectionTitle = rd.GetString(4),
                        NumberOfPlaces = rd.GetInt32(5),
                        Quota = rd.GetInt32(6)
                    });
                // Selecting the first event fires OnSelectedEventChanged, which overwrites the
                // form fields and _editingId with that event's values.
                if (Events.Count > 0) SelectedEvent = Events[0];
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ClearFields()
        {
            _editingId = 0;
            EventTitle = ""; EventDate = null; EventSectionId = null; NumberOfPlaces = 0; Quota = 0;
        }

        [RelayCommand]
        private void Add()
        {
            // Setting the selection to null already clears the form and leaves _editingId at 0, so
            // Save will insert. The default title and today's date are then filled in.
            SelectedEvent = null;
            ClearFields();
            EventTitle = "Новое мероприятие";
            EventDate = DateTime.Today;
            StatusMessage = "";
        }

        [RelayCommand]
        private void Save()
        {
            string title = EventTitle.Trim();
            if (title.Length == 0) { MessageBox.Show("Введите название мероприятия.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Title, date and section are required. NumberOfPlaces and Quota are saved as they
            // are, 0 included.
            if (EventDate == null) { MessageBox.Show("Укажите дату мероприятия.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            if (EventSectionId == null) { MessageBox.Show("Выберите раздел.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();

                bool exists = false;
                // A positive id whose row no longer exists is saved as a new row.
                if (_editingId > 0)
                {
                    using var chk = conn.CreateCommand();
                    chk.CommandText = "SELECT COUNT(*) FROM Events WHERE IdEvent=@ID";
                    chk.Parameters.AddWithValue("@ID", _editingId);
                    // COUNT(*) is converted with Convert.ToInt64, and any count above zero means
                    // the row is still there and gets an UPDATE.
                    exists = Convert.ToInt64(chk.ExecuteScalar()) > 0;
                }

                using var cmd = conn.CreateCommand();
                cmd.CommandText = exists
                    ? "UPDATE Events SET TitleEvent=@T, DateOfEvent=@D, IDSection=@S, NumberOfPlaces=@N, Quota=@Q WHERE IdEvent=@ID"
                    : "INSERT INTO Events(TitleEvent, DateOfEvent, IDSection, NumberOfPlaces, Quota) VALUES(@T, @D, @S, @N, @Q)";
                cmd.Parameters.AddWithValue("@T", title);
                // Only the date part is stored; any time of day in EventDate is dropped.
                cmd.Parameters.AddWithValue("@D", EventDate.Value.Date);
                cmd.Parameters.AddWithValue("@S", EventSectionId.Value);
                cmd.Parameters.AddWithValue("@N", NumberOfPlaces);
                cmd.Parameters.AddWithValue("@Q", Quota);
                // @ID is added for both statements, but the INSERT text has no @ID and ignores it.
                cmd.Parameters.AddWithValue("@ID", _editingId);
                cmd.ExecuteNonQuery();
                // For an INSERT the id comes from LastInsertedId. Example: if the row with id 7
                // was deleted while being edited, exists is false, a new row is inserted, and id
                // becomes the new auto-increment value rather than 7.
                int id = exists ? _editingId : (int)cmd.LastInsertedId;

                StatusMessage = "Сохранено!";
                Load();
                // The first event is the fallback if the saved id is not found after the reload.
                // StatusMessage survives the reselection because OnSelectedEventChanged does not
                // touch it.
                EventItem? sel = Events.Count > 0 ? Events[0] : null;
                foreach (var it in Events) if (it.Id == id) { sel = it; break; }
                SelectedEvent = sel;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Delete()
        {
            if (_editingId <= 0) return;
            if (MessageBox.Show("Удалить выбранное мероприятие?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Events WHERE IdEvent=@ID";
                cmd.Parameters.AddWithValue("@ID", _editingId);
                cmd.ExecuteNonQuery();
                // Load selects the first remaining event, and setting SelectedEvent to null right
                // after clears the form again, leaving _editingId at 0.
                StatusMessage = "Удалено."; Load(); SelectedEvent = null;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
