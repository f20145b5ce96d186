/*
 * Edits a two-level list of social-work categories and their scored items, stored in the MySQL
 * tables CategorySocialWork and SocialWork. Choosing a category loads its items, and choosing an
 * item copies it into the editable Work* fields. Each command opens its own connection. Saving is
 * an update when the edited Id still exists in the table, and otherwise an insert under the next
 * free Id (MAX+1). After every save or delete the list is reloaded, and the previous selection is
 * restored by Id when it is still present. Errors are shown in a message box and are not rethrown.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using System.Windows;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class SocialWorkViewModel : ViewModelBase
    {
        /// <summary>
        /// Only stored. Every load, save and delete opens and disposes a fresh connection with it.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Rebuilt in place by LoadCategories; CatTitle is the editable copy of the selected
        /// category's title.
        /// </summary>
        [ObservableProperty] private ObservableCollection<SwCategoryItem> _categories = new();
        [ObservableProperty] private SwCategoryItem? _selectedCategory;
        [ObservableProperty] private string _catTitle = "";
        [ObservableProperty] private string _catStatusMessage = "";

        /// <summary>
        /// Items of the selected category only, ordered by Title; reloaded whenever
        /// SelectedCategory or a saved item changes.
        /// </summary>
        [ObservableProperty] private ObservableCollection<SwItem> _works = new();
        [ObservableProperty] private SwItem? _selectedWork;
        [ObservableProperty] private string _workId = "";
        [ObservableProperty] private string _workTitle = "";
        /// <summary>
        /// Kept as text for the input box; SaveWork parses it, and text that does not parse is
        /// saved as 0.
        /// </summary>
        [ObservableProperty] private string _workPoint = "0";
        [ObservableProperty] private string _workComment = "";
        [ObservableProperty] private bool _workOld;
        [ObservableProperty] private string _workStatusMessage = "";

        /// <summary>
        /// Id of the category being edited; 0 means a new category. SaveCategory replaces it with
        /// the next free Id when the row is missing.
        /// </summary>
        private int _editingCatId = 0;
        /// <summary>
        /// Same convention for items: 0 makes the next SaveWork insert, while an existing Id makes
        /// it update.
        /// </summary>
        private int _editingWorkId = 0;

        public SocialWorkViewModel(string connectionString)
        {
            _connectionString = connectionString;
            // Loading here selects the first category, which through OnSelectedCategoryChanged
            // also fills Works.
            LoadCategories();
        }

        private void LoadCategories()
        {
            var previousId = SelectedCategory?.Id; // запоминаем до clear
            // Cleared outside the try, so a failed query leaves the list empty or partly filled.
            Categories.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Id, Title FROM CategorySocialWork ORDER BY Id";
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    Categories.Add(new SwCategoryItem { Id = r.GetInt32(0), Title = r.GetString(1) });

                // The same category is matched by Id, because the reload creates new objects.
                SwCategoryItem? catToSelect = null;
                if (previousId.HasValue)
                    foreach (var c in Categories)
                        if (c.Id == previousId.Value) { catToSelect = c; break; }
                // Falls back to the first row, or null for an empty table. Setting it runs
                // OnSelectedCategoryChanged, which loads that category's items.
                SelectedCategory = catToSelect ?? (Categories.Count > 0 ? Categories[0] : null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadWorks(int categoryId)
        {
            var previousId = SelectedWork?.Id;
            Works.Clear();
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // IFNULL turns a NULL comment into '' so GetString below does not fail on it.
                cmd.CommandText = "SELECT ID, Title, Point, IFNULL(Comment,''), OldSocialWork FROM SocialWork WHERE IDCat=@cat ORDER BY Title";
                cmd.Parameters.AddWithValue("@cat", categoryId);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    Works.Add(new SwItem
                    {
                        Id = r.GetInt32(0),
                        Title = r.GetString(1),
                        Point = r.GetInt32(2),
                        Comment = r.GetString(3),
                        Old = r.GetBoolean(4)
                    });

                SwItem? wToSelect = null;
                if (previousId.HasValue)
                    foreach (var w in Works)
                        if (w.Id == previousId.Value) { wToSelect = w; break; }
                // Assigning runs OnSelectedWorkChanged, which copies the chosen item into the edit
                // fields, or clears them for null.
                SelectedWork = wToSelect ?? (Works.Count > 0 ? Works[0] : null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ClearWorkFields()
        {
            WorkId = ""; WorkTitle = ""; WorkPoint = "0"; WorkComment = ""; WorkOld = false;
            // Resetting the Id makes the next SaveWork insert rather than overwrite the last
            // selected row.
            _editingWorkId = 0;
        }

        /// <summary>
        /// Raised by the toolkit when the value changes. Null clears the category form, the item
        /// list and the item form.
        /// </summary>
        partial void OnSelectedCategoryChanged(SwCategoryItem? value)
        {
            CatStatusMessage = "";
            if (value == null)
            {
                CatTitle = "";
                _editingCatId = 0;
                Works.Clear();
                ClearWorkFields();
                return;
            }
            CatTitle = value.Title;
            _editingCatId = value.Id;
            // Remembers the Id for Save/Delete, then reloads the items; LoadWorks keeps the
            // selected item when its Id is still in the new list.
            LoadWorks(value.Id);
        }

        /// <summary>
        /// Null comes from AddWork, a cleared list or a reload with no items.
        /// </summary>
        partial void OnSelectedWorkChanged(SwItem? value)
        {
            WorkStatusMessage = "";
            if (value == null)
            {
                ClearWorkFields();
                return;
            }
            WorkId = value.Id.ToString();
            WorkTitle = value.Title;
            WorkPoint = value.Point.ToString();
            WorkComment = value.Comment;
            WorkOld = value.Old;
            _editingWorkId = value.Id;
        }

        // ── Категории ────────────────────────────────────────────────────────
        [RelayCommand]
        private void AddCategory()
        {
            // Очищаем состояние; OnSelectedCategoryChanged(null) сбросит CatTitle и _editingCatId
            _editingCatId = 0;
            // This runs OnSelectedCategoryChanged(null), which also empties Works and the item
            // form.
            SelectedCategory = null;
            // Set after the null selection, because the change handler blanks CatTitle.
            CatTitle = "Новая категория";
            CatStatusMessage = "";
        }

        [RelayCommand]
        private void SaveCategory()
        {
            // Blank or whitespace-only titles are rejected before any database work.
            if (string.IsNullOrWhiteSpace(CatTitle))
            {
                MessageBox.Show("Введите название категории.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();

                bool exists = false;
                // An Id of 0 skips the check and goes straight to an insert.
                if (_editingCatId > 0)
                {
                    using var chk = conn.CreateCommand();
                    chk.CommandText = "SELECT COUNT(*) FROM CategorySocialWork WHERE Id=@id";
                    chk.Parameters.AddWithValue("@id", _editingCatId);
                    // COUNT(*) comes back as a 64-bit value, hence Convert.ToInt64.
                    exists = Convert.ToInt64(chk.ExecuteScalar()) > 0;
                }

                // Also covers an Id that was loaded earlier but whose row is gone; the row is then
                // inserted under a new Id, not its old one.
                if (!exists)
                {
                    using var maxC = conn.CreateCommand();
                    // Next Id is the current maximum plus one: with Ids 1, 2 and 5 it yields 6,
                    // and with an empty table it yields 1.
                    maxC.CommandText = "SELECT IFNULL(MAX(Id),0)+1 FROM CategorySocialWork";
                    _editingCatId = Convert.ToInt32(maxC.ExecuteScalar());
                }

                using var cmd = conn.CreateCommand();
                if (exists)
                {
                    cmd.CommandText = "UPDATE CategorySocialWork SET Title=@t WHERE Id=@id";
                    cmd.Parameters.AddWithValue("@t", CatTitle.Trim());
                    cmd.Parameters.AddWithValue("@id", _editingCatId);
                }
                else
                {
                    cmd.CommandText = "INSERT INTO CategorySocialWork(Id, Title) VALUES(@id, @t)";
                    cmd.Parameters.AddWithValue("@id", _editingCatId);
                    cmd.Parameters.AddWithValue("@t", CatTitle.Trim());
                }
                cmd.ExecuteNonQuery();
                CatStatusMessage = "Сохранено!";
                // Reloads and re-selects the previously selected category by Id, or the first one
                // if none was selected.
                LoadCategories();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void DeleteCategory()
        {
            // Nothing to delete while no stored category is being edited.
            if (_editingCatId <= 0) return;
            if (MessageBox.Show("Удалить категорию и все её позиции?", "Подтверждение",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();

                // Items of the category are deleted before the category row itself. Both
                // statements share one connection but run without a transaction.
                using var cmdW = conn.CreateCommand();
                cmdW.CommandText = "DELETE FROM SocialWork WHERE IDCat=@id";
                cmdW.Parameters.AddWithValue("@id", _editingCatId);
                cmdW.ExecuteNonQuery();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM CategorySocialWork WHERE Id=@id";
                cmd.Parameters.AddWithValue("@id", _editingCatId);
                cmd.ExecuteNonQuery();

                CatStatusMessage = "Удалено.";
                // The deleted Id is no longer found, so the reload selects the first remaining
                // category, or null.
                LoadCategories();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── Позиции ──────────────────────────────────────────────────────────
        [RelayCommand]
        private void AddWork()
        {
            // Items need a category Id for their IDCat column.
            if (SelectedCategory == null)
            {
                MessageBox.Show("Сначала выберите категорию.", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Очищаем состояние; OnSelectedWorkChanged(null) сбросит поля и _editingWorkId
            ClearWorkFields();
            // This runs OnSelectedWorkChanged(null). The placeholder title is set afterwards so
            // that the handler does not blank it.
            SelectedWork = null;
            WorkTitle = "Новая позиция";
            WorkStatusMessage = "";
        }

        [RelayCommand]
        private void SaveWork()
        {
            if (SelectedCategory == null)
            {
                MessageBox.Show("Сначала выберите категорию.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(WorkTitle))
            {
                MessageBox.Show("Введите название позиции.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A failed parse leaves points at 0: "abc" saves 0, "12" saves 12.
            int.TryParse(WorkPoint, out int points);

            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();

                bool exists = false;
                // Same existence check as SaveCategory, against the SocialWork ID column.
                if (_editingWorkId > 0)
                {
                    using var chk = conn.CreateCommand();
                    chk.CommandText = "SELECT COUNT(*) FROM SocialWork WHERE ID=@id";
                    chk.Parameters.AddWithValue("@id", _editingWorkId);
                    exists = Convert.ToInt64(chk.ExecuteScalar()) > 0;
                }

                if (!exists)
                {
                    using var maxW = conn.CreateCommand();
                    // Ids are taken across all items of every category, not per category.
                    maxW.CommandText = "SELECT IFNULL(MAX(ID),0)+1 FROM SocialWork";
                    _editingWorkId = Convert.ToInt32(maxW.ExecuteScalar());
                }

                using var cmd = conn.CreateCommand();
                if (exists)
                {
                    cmd.CommandText = "UPDATE SocialWork SET Title=@t, Point=@p, Comment=@c, OldSocialWork=@o WHERE ID=@id";
                    cmd.Parameters.AddWithValue("@t", WorkTitle.Trim());
                    cmd.Parameters.AddWithValue("@p", points);
                    // A blank comment is stored as NULL; LoadWorks reads it back as "" through
                    // IFNULL.
                    cmd.Parameters.AddWithValue("@c", string.IsNullOrWhiteSpace(WorkComment) ? (object)DBNull.Value : WorkComment.Trim());
                    // The flag is written as 1 or 0 and read back with GetBoolean.
                    cmd.Parameters.AddWithValue("@o", WorkOld ? 1 : 0);
                    cmd.Parameters.AddWithValue("@id", _editingWorkId);
                }
                else
                {
                    cmd.CommandText = "INSERT INTO SocialWork(ID, IDCat, Title, Point, Comment, OldSocialWork) VALUES(@id, @cat, @t, @p, @c, @o)";
                    cmd.Parameters.AddWithValue("@id", _editingWorkId);
                    // IDCat is set only on insert, so updating an item never moves it to another
                    // category.
                    cmd.Parameters.AddWithValue("@cat", SelectedCategory.Id);
                    cmd.Parameters.AddWithValue("@t", WorkTitle.Trim());
                    cmd.Parameters.AddWithValue("@p", points);
                    cmd.Parameters.AddWithValue("@c", string.IsNullOrWhiteSpace(WorkComment) ? (object)DBNull.Value : WorkComment.Trim());
                    cmd.Parameters.AddWithValue("@o", WorkOld ? 1 : 0);
                }
                cmd.ExecuteNonQuery();
                WorkStatusMessage = "Сохранено!";
                // Reloads the current category's items; the saved item stays selected only if its
                // Id was the one selected before the save.
                LoadWorks(SelectedCategory.Id);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void DeleteWork()
        {
            // Zero means no stored item is selected, so there is nothing to delete.
            if (_editingWorkId <= 0) return;
            if (MessageBox.Show("Удалить выбранную позицию?", "Подтверждение",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                using var conn = new MySqlConnection(_connectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM SocialWork WHERE ID=@id";
                cmd.Parameters.AddWithValue("@id", _editingWorkId);
                cmd.ExecuteNonQuery();
                WorkStatusMessage = "Удалено.";
                // Cleared before the reload, so the item that the reload selects fills the form
                // and _editingWorkId.
                ClearWorkFields();
                // The deleted Id no longer matches, so the first remaining item by title is
                // selected, or null, which leaves the form empty.
                if (SelectedCategory != null) LoadWorks(SelectedCategory.Id);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка удаления", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
