/*
 * Edits the SocialCategory table through a list-plus-form dialog. Load reads every row into
 * Categories and selects the first, and that selection copies the row into the text and flag
 * fields bound to the form. Add only prepares the form with the next free ID. Save writes the form
 * back as an INSERT or UPDATE depending on whether the ID exists, Delete removes a row by ID, and
 * both reload the list afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;

namespace RENVENIA.ViewModels.Dialogs
{
  

    public partial class SocialCategoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Each command method opens and disposes its own MySqlConnection with this string, so no
        /// connection stays open between calls.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Load clears and refills this collection in place, so bindings see the changes without
        /// the property being replaced.
        /// </summary>
        [ObservableProperty] private ObservableCollection<SocialCategoryItem> _categories = new();
        [ObservableProperty] private SocialCategoryItem? _selectedCategory;
        /// <summary>
        /// Form fields are kept as text even for numeric columns and are parsed only in Save; CatId
        /// decides which row Save and Delete touch.
        /// </summary>
        [ObservableProperty] private string _catId        = "";
        [ObservableProperty] private string _catTitle     = "";
        [ObservableProperty] private string _catFullTitle = "";
        [ObservableProperty] private string _catPriority  = "0";
        [ObservableProperty] private string _catPoint     = "0";
        [ObservableProperty] private string _catMoney     = "";
        [ObservableProperty] private string _catDocuments = "";
        [ObservableProperty] private bool   _oldCategory  = false;
        [ObservableProperty] private bool   _visible      = true;
        [ObservableProperty] private bool   _allowMultiple = false;
        [ObservableProperty] private string _statusMessage = "";

        public SocialCategoryViewModel(string connectionString)
        {
            _connectionString = connectionString;
            // Load runs while the view model is being created, so a database error shows its
            // message box at that point.
            Load();
        }

        private void Load()
        {
            Categories.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Rows are sorted by Priority, then Title, which is the order the list shows.
                cmd.CommandText = "SELECT ID,Title,FullTitle,Priority,Point,Money,Documents,OldCategory,Visible,AllowMultiple FROM SocialCategory ORDER BY Priority,Title";
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // NULL columns get defaults: empty text, zero Priority and Point, null Money,
                    // false for OldCategory and AllowMultiple, but true for Visible.
                    Categories.Add(new SocialCategoryItem
                    {
                        Id          = r.GetInt32(0),
                        Title       = r.IsDBNull(1) ? "" : r.GetString(1),
                        FullTitle   = r.IsDBNull(2) ? "" : r.GetString(2),
                        Priority    = r.IsDBNull(3) ? 0  : r.GetInt32(3),
                        Point       = r.IsDBNull(4) ? 0  : r.GetInt32(4),
                        Money       = r.IsDBNull(5) ? null : r.GetDecimal(5),
                        Documents   = r.IsDBNull(6) ? "" : r.GetString(6),
                        OldCategory = !r.IsDBNull(7) && r.GetBoolean(7),
                        Visible     = r.IsDBNull(8) || r.GetBoolean(8),
                        AllowMultiple = !r.IsDBNull(9) && r.GetBoolean(9),
                    });
                }
                // Setting the first row fires OnSelectedCategoryChanged, which fills the form; an
                // empty table leaves SelectedCategory untouched.
                if (Categories.Count > 0) SelectedCategory = Categories[0];
            }
            catch (Exception ex)
            {
                // On failure the list keeps whatever rows were read before the error.
                System.Windows.MessageBox.Show(ex.Message, "Ошибка загрузки", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resets the form to the same defaults Load uses for NULL columns.
        /// </summary>
        private void ClearFields()
        {
            CatId = CatTitle = CatFullTitle = CatDocuments = "";
            CatPriority = "0"; CatPoint = "0"; CatMoney = "";
            OldCategory = false; Visible = true; AllowMultiple = false;
        }

        [RelayCommand]
        private void Add()
        {
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Next ID is one more than the current maximum, or 1 for an empty table; nothing
                // is inserted here, the row exists only after Save.
                cmd.CommandText = "SELECT IFNULL(MAX(ID),0)+1 FROM SocialCategory";
                // Fields are cleared before the new ID is filled in so no values of the previous
                // category carry over; SelectedCategory itself is not changed.
                ClearFields();
                CatId = Convert.ToInt32(cmd.ExecuteScalar()).ToString();
                CatTitle = "Новая категория";
                Visible = true;
                StatusMessage = "";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void Save()
        {
            // A non-numeric ID stops the save with a warning; Priority and Point text that fails
            // to parse is stored as 0.
            if (!int.TryParse(CatId.Trim(), out int id))
            {
                System.Windows.MessageBox.Show("Некорректный ID.", "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            int priority = 0; int.TryParse(CatPriority.Trim(), out priority);
            int point    = 0; int.TryParse(CatPoint.Trim(), out point);
            decimal money = 0;
            // Commas become dots and invariant culture is used, so "150,75" and "150.75" both give
            // 150.75; empty or unparseable text leaves hasMoney false and Money is written as
            // NULL.
            bool hasMoney = decimal.TryParse(CatMoney.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out money);

            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                // проверяем наличие записи
                long cnt;
                using (var chk = conn.CreateCommand())
                {
                    chk.CommandText = "SELECT COUNT(*) FROM SocialCategory WHERE ID=@ID";
                    chk.Parameters.AddWithValue("@ID", id);
                    // COUNT(*) comes back as a 64-bit integer, hence the cast to long.
                    cnt = (long)chk.ExecuteScalar()!;
                }
                // An existing ID updates that row; a new ID inserts a row with exactly that ID, so
                // the ID typed in the form becomes the key.
                string sql = cnt > 0
                    ? "UPDATE SocialCategory SET Title=@T,FullTitle=@FT,Priority=@P,Point=@Pt,Documents=@D,Money=@M,OldCategory=@OC,Visible=@V,AllowMultiple=@AM WHERE ID=@ID"
                    : "INSERT INTO SocialCategory(ID,Title,FullTitle,Priority,Point,Documents,Money,OldCategory,Visible,AllowMultiple) VALUES(@ID,@T,@FT,@P,@Pt,@D,@M,@OC,@V,@AM)";

                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@ID",  id);
                cmd.Parameters.AddWithValue("@T",   CatTitle.Trim());
                cmd.Parameters.AddWithValue("@FT",  CatFullTitle.Trim());
                cmd.Parameters.AddWithValue("@P",   priority);
                cmd.Parameters.AddWithValue("@Pt",  point);
                cmd.Parameters.AddWithValue("@D",   CatDocuments.Trim());
                cmd.Parameters.AddWithValue("@M",   hasMoney && !string.IsNullOrWhiteSpace(CatMoney) ? (object)money : DBNull.Value);
                cmd.Parameters.AddWithValue("@OC",  OldCategory ? 1 : 0);
                cmd.Parameters.AddWithValue("@V",   Visible     ? 1 : 0);
                cmd.Parameters.AddWithValue("@AM",  AllowMultiple ? 1 : 0);
                cmd.ExecuteNonQuery();
                StatusMessage = "Сохранено!";
                // Reloading moves the selection to the first row, so the loop reselects the saved
                // row by ID, which refills the form from the stored values, such as trimmed text
                // and reformatted money.
                Load();
                foreach (var c in Categories)
                    if (c.Id == id) { SelectedCategory = c; break; }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка сохранения", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void Delete()
        {
            // An unparseable ID makes Delete return without any message.
            if (!int.TryParse(CatId.Trim(), out int id)) return;
            if (System.Windows.MessageBox.Show("Удалить выбранную категорию?", "Подтверждение",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM SocialCategory WHERE ID=@ID";
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.ExecuteNonQuery();
                StatusMessage = "Удалено.";
                Load();
                // Load has just selected the first remaining row and filled the form; clearing
                // afterwards leaves the form blank while SelectedCategory still points at that
                // row, if any.
                ClearFields();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка удаления", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called by the generated SelectedCategory setter when the selection changes; null clears
        /// the form, otherwise every field is copied from the item as text.
        /// </summary>
        partial void OnSelectedCategoryChanged(SocialCategoryItem? value)
        {
            if (value == null) { ClearFields(); return; }
            CatId       = value.Id.ToString();
            CatTitle    = value.Title;
            CatFullTitle= value.FullTitle;
            CatPriority = value.Priority.ToString();
            CatPoint    = value.Point.ToString();
            // The "0.##" format drops trailing zeros, so 200.00 shows as "200" and 150.750 as
            // "150.75", using the current culture's decimal separator, which Save accepts whether
            // it is a comma or a dot.
            CatMoney    = value.Money.HasValue ? value.Money.Value.ToString("0.##") : "";
            CatDocuments= value.Documents;
            OldCategory = value.OldCategory;
            Visible     = value.Visible;
            AllowMultiple = value.AllowMultiple;
        }
    }
}
