/*
 * Backs a dialog that edits rows of the MySQL Section table: a list of sections, plus form fields
 * for one section's title, thirteen yes/no flags and a documents text. The constructor loads all
 * rows and selects the first one. Selecting a row copies its values into the form fields, and
 * edits to those fields do not touch the list item. Add only prepares the form with the next free
 * id. Nothing reaches the database until Save, which updates the row if the id exists and inserts
 * it otherwise. Save and Delete each open their own connection and then reload the list, and
 * database errors are shown in message boxes rather than thrown.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class SectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept only as a string, and every operation opens and disposes its own short-lived
        /// connection with it.
        /// </summary>
        private readonly string _connectionString;
        public SectionViewModel(string connectionString)
        {
            _connectionString = connectionString;
            // Running Load here means creating the view model queries the database at once; a
            // failure shows a message box and leaves the list empty or partly filled.
            Load();
        }
        /// <summary>
        /// Load clears and refills this same collection instead of assigning a new one, so bindings
        /// to the collection see the change.
        /// </summary>
        [ObservableProperty] private ObservableCollection<SectionItem> _sections = new();
        /// <summary>
        /// Changing this runs OnSelectedSectionChanged, which drives the form fields below.
        /// </summary>
        [ObservableProperty] private SectionItem? _selectedSection;
        // Поля формы
        [ObservableProperty] private string _sectionId = "";
        [ObservableProperty] private string _sectionTitle = "";
        [ObservableProperty] private bool _socialGrant;
        [ObservableProperty] private bool _socialCategory;
        [ObservableProperty] private bool _socialWork;
        [ObservableProperty] private bool _averageScore;
        [ObservableProperty] private bool _countTrip;
        [ObservableProperty] private bool _countRefusal;
        [ObservableProperty] private bool _course;
        [ObservableProperty] private bool _sumPoint;
        [ObservableProperty] private bool _bankAccountNumber;
        [ObservableProperty] private bool _listDean;
        [ObservableProperty] private bool _listAccountDepartment;
        [ObservableProperty] private bool _reTrip;
        [ObservableProperty] private bool _moneyCategory;
        /// <summary>
        /// A whitespace-only value is saved as NULL, and a NULL column is read back as an empty
        /// string.
        /// </summary>
        [ObservableProperty] private string _sectionDocuments = "";
        /// <summary>
        /// Set after a successful Save or Delete and cleared by Add.
        /// </summary>
        [ObservableProperty] private string _statusMessage = "";

        /// <summary>
        /// Called by the generated setter after the selection changes. Values are copied, so form
        /// edits stay out of the item until Save writes them and Load rebuilds the list. A null
        /// selection empties the form.
        /// </summary>
        partial void OnSelectedSectionChanged(SectionItem? value)
        {
            if (value == null) { ClearFields(); return; }
            // The int id becomes text for the form, and Save and Delete parse it back.
            SectionId = value.Id.ToString();
            SectionTitle = value.Title;
            SocialGrant = value.SocialGrant;
            SocialCategory = value.SocialCategory;
            SocialWork = value.SocialWork;
            AverageScore = value.AverageScore;
            CountTrip = value.CountTrip;
            CountRefusal = value.CountRefusal;
            Course = value.Course;
            SumPoint = value.SumPoint;
            BankAccountNumber = value.BankAccountNumber;
            ListDean = value.ListDean;
            ListAccountDepartment = value.ListAccountDepartment;
            ReTrip = value.ReTrip;
            MoneyCategory = value.MoneyCategory;
            SectionDocuments = value.Documents;
        }

        private void Load()
        {
            // Cleared before the query, so rows read before a failure mid-read stay in the list.
            Sections.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                // The reader ordinals below follow this column order. IFNULL makes column 15 never
                // NULL, so it is read with GetString without a null check.
                cmd.CommandText = "SELECT IDSection,Title,SocialGrant,SocialCategory,SocialWork,AverageScore,CountTrip,CountRefusal,Course,SumPoint,BankAccountNumber,ListDean,ListAccountDepartment,ReTrip,MoneyCategory,IFNULL(Documents,'') FROM Section ORDER BY IDSection";
                using var rd = cmd.ExecuteReader();
                // A NULL flag column becomes false and a NULL title becomes an empty string.
                while (rd.Read())
                    Sections.Add(new SectionItem
                    {
                        Id = rd.GetInt32(0),
                        Title = rd.IsDBNull(1) ? "" : rd.GetString(1),
                        SocialGrant = !rd.IsDBNull(2) && rd.GetBoolean(2),
                        SocialCategory = !rd.IsDBNull(3) && rd.GetBoolean(3),
                        SocialWork = !rd.IsDBNull(4) && rd.GetBoolean(4),
                        AverageScore = !rd.IsDBNull(5) && rd.GetBoolean(5),
                        CountTrip = !rd.IsDBNull(6) && rd.GetBoolean(6),
                        CountRefusal = !rd.IsDBNull(7) && rd.GetBoolean(7),
                        Course = !rd.IsDBNull(8) && rd.GetBoolean(8),
                        SumPoint = !rd.IsDBNull(9) && rd.GetBoolean(9),
                        BankAccountNumber = !rd.IsDBNull(10) && rd.GetBoolean(10),
                        ListDean = !rd.IsDBNull(11) && rd.GetBoolean(11),
                        ListAccountDepartment = !rd.IsDBNull(12) && rd.GetBoolean(12),
                        ReTrip = !rd.IsDBNull(13) && rd.GetBoolean(13),
                        MoneyCategory = !rd.IsDBNull(14) && rd.GetBoolean(14),
                        Documents = rd.GetString(15)
                    });
                // Selecting the first row fills the form; with no rows the selection is left as it
                // was.
                if (Sections.Count > 0) SelectedSection = Sections[0];
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ClearFields()
        {
            SectionId = ""; SectionTitle = ""; SectionDocuments = "";
            // One chained assignment sets all thirteen flags to false.
            SocialGrant = SocialCategory = SocialWork = AverageScore = CountTrip = CountRefusal = Course = SumPoint = BankAccountNumber = ListDean = ListAccountDepartment = ReTrip = MoneyCategory = false;
        }

        [RelayCommand]
        private void Add()
        {
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                // The next id is the highest existing one plus one: with ids up to 7 it gives 8,
                // and on an empty table IFNULL turns the NULL maximum into 0, giving 1.
                cmd.CommandText = "SELECT IFNULL(MAX(IDSection),0)+1 FROM Section";
                int newId = Convert.ToInt32(cmd.ExecuteScalar());
                // The selection is not changed, so the list keeps its previous row while the form
                // shows the new id and default title.
                ClearFields();
                SectionId = newId.ToString();
                SectionTitle = "Новый раздел";
                StatusMessage = "";
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Save()
        {
            // The id comes from the editable text field: " 12 " trims and parses to 12, while
            // "abc" shows a warning and touches no database.
            if (!int.TryParse(SectionId.Trim(), out int id)) { MessageBox.Show("Некорректный ID.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            string title = SectionTitle.Trim();

            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();

                long exists;
                using (var chk = conn.CreateCommand())
                {
                    chk.CommandText = "SELECT COUNT(*) FROM Section WHERE IDSection=@ID";
                    chk.Parameters.AddWithValue("@ID", id);
                    // COUNT(*) arrives as a 64-bit integer, hence the cast to long.
                    exists = (long)chk.ExecuteScalar()!;
                }

                // A count above zero means the id exists and is updated; otherwise a row with this
                // id is inserted. Both statements use the same parameter names, so one parameter
                // list below serves either.
                string sql = exists > 0
                    ? "UPDATE Section SET Title=@T,SocialGrant=@SG,SocialCategory=@SC,SocialWork=@SW,AverageScore=@AS,CountTrip=@CT,CountRefusal=@CR,Course=@Co,SumPoint=@SP,BankAccountNumber=@BAN,ListDean=@LD,ListAccountDepartment=@LAD,ReTrip=@RT,MoneyCategory=@MC,Documents=@Docs WHERE IDSection=@ID"
                    : "INSERT INTO Section(IDSection,Title,SocialGrant,SocialCategory,SocialWork,AverageScore,CountTrip,CountRefusal,Course,SumPoint,BankAccountNumber,ListDean,ListAccountDepartment,ReTrip,MoneyCategory,Documents) VALUES(@ID,@T,@SG,@SC,@SW,@AS,@CT,@CR,@Co,@SP,@BAN,@LD,@LAD,@RT,@MC,@Docs)";

                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.Parameters.AddWithValue("@T", title);
                // Each flag is sent as 1 or 0.
                cmd.Parameters.AddWithValue("@SG", SocialGrant ? 1 : 0);
                cmd.Parameters.AddWithValue("@SC", SocialCategory ? 1 : 0);
                cmd.Parameters.AddWithValue("@SW", SocialWork ? 1 : 0);
                cmd.Parameters.AddWithValue("@AS", AverageScore ? 1 : 0);
                cmd.Parameters.AddWithValue("@CT", CountTrip ? 1 : 0);
                cmd.Parameters.AddWithValue("@CR", CountRefusal ? 1 : 0);
                cmd.Parameters.AddWithValue("@Co", Course ? 1 : 0);
                cmd.Parameters.AddWithValue("@SP", SumPoint ? 1 : 0);
                cmd.Parameters.AddWithValue("@BAN", BankAccountNumber ? 1 : 0);
                cmd.Parameters.AddWithValue("@LD", ListDean ? 1 : 0);
                cmd.Parameters.AddWithValue("@LAD", ListAccountDepartment ? 1 : 0);
                cmd.Parameters.AddWithValue("@RT", ReTrip ? 1 : 0);
                cmd.Parameters.AddWithValue("@MC", MoneyCategory ? 1 : 0);
                // A whitespace-only text is stored as NULL; any other text is trimmed first.
                cmd.Parameters.AddWithValue("@Docs", string.IsNullOrWhiteSpace(SectionDocuments) ? (object)DBNull.Value : SectionDocuments.Trim());
                cmd.ExecuteNonQuery();

                StatusMessage = "Сохранено!";
                // Load selects the first row, so the next lines move the selection back to the
                // saved id.
                Load();
                // Falls back to the first row, or to null on an empty list, if the saved id is not
                // found.
                SectionItem? sel = Sections.Count > 0 ? Sections[0] : null;
                foreach (var it in Sections) if (it.Id == id) { sel = it; break; }
                SelectedSection = sel;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Delete()
        {
            // An id that does not parse ends the command silently, with no prompt.
            if (!int.TryParse(SectionId.Trim(), out int id)) return;
            if (MessageBox.Show("Удалить выбранный раздел?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString); conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Section WHERE IDSection=@ID";
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.ExecuteNonQuery();
                // Load selects the first row and fills the form, and ClearFields then empties the
                // form fields.
                StatusMessage = "Удалено."; Load(); ClearFields();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
