using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using RENVENIA.Data;
using RENVENIA.Models;

namespace RENVENIA.ViewModels.Dialogs;

/// <summary>
/// Form of one statement: new for a known student, new with the student searched for (journal), or
/// an existing statement edited. The chosen section's flags decide which inputs are shown.
/// </summary>
public partial class AddStatementViewModel : ViewModelBase
{
    private readonly string _connectionString;
    private readonly int _employeeId;
    /// <summary>Null for a new statement.</summary>
    private readonly int? _statementId;
    /// <summary>The statement that this form's first save created, updated by any later save.</summary>
    private int? _createdId;

    /// <summary>
    /// Read once; OnSelectedSwCategoryChanged filters this list in memory instead of querying for
    /// each category.
    /// </summary>
    private List<SocialWork> _allSocialWorks = new List<SocialWork>();

    public event Action? RequestClose;

    // ── Студент ───────────────────────────────────────────────────────────────

    /// <summary>True for the journal form, where the student is found through the search box.</summary>
    public bool IsSearchMode { get; }

    [ObservableProperty] private string _searchText = "";
    public ObservableCollection<Student> FoundStudents { get; } = new ObservableCollection<Student>();
    [ObservableProperty] private Student? _selectedFoundStudent;

    [ObservableProperty] private string _studentNumber = "";
    [ObservableProperty] private string _studentFio = "";
    [ObservableProperty] private string _studentGroup = "";
    [ObservableProperty] private string _studentFaculty = "";

    // ── Раздел и мероприятие ──────────────────────────────────────────────────

    /// <summary>Section and event are chosen only for a new statement; editing keeps them.</summary>
    public bool IsNew => _statementId == null;

    /// <summary>Every section with the flags that choose the inputs of the form.</summary>
    public ObservableCollection<SectionItem> Sections { get; } = new ObservableCollection<SectionItem>();
    [ObservableProperty] private SectionItem? _selectedSection;
    public ObservableCollection<Event> Events { get; } = new ObservableCollection<Event>();
    [ObservableProperty] private Event? _selectedEvent;

    [ObservableProperty] private bool _showSocialGrant;
    [ObservableProperty] private bool _showSocialCategory;
    [ObservableProperty] private bool _showSocialWork;
    [ObservableProperty] private bool _showAverageScore;
    [ObservableProperty] private bool _showSumPoint;
    [ObservableProperty] private bool _showMoneyCategory;
    [ObservableProperty] private string _sectionDocuments = "";

    // ── Поля заявления ────────────────────────────────────────────────────────

    [ObservableProperty] private bool _socialGrant;
    public ObservableCollection<SocialCategory> SocialCategories { get; } = new ObservableCollection<SocialCategory>();
    [ObservableProperty] private SocialCategory? _selectedSocialCategory;
    [ObservableProperty] private string _moneyCategory = "";
    public ObservableCollection<SwCategoryItem> SwCategories { get; } = new ObservableCollection<SwCategoryItem>();
    [ObservableProperty] private SwCategoryItem? _selectedSwCategory;
    public ObservableCollection<SocialWork> SocialWorks { get; } = new ObservableCollection<SocialWork>();
    [ObservableProperty] private SocialWork? _selectedSocialWork;
    [ObservableProperty] private string _averageScore = "";
    [ObservableProperty] private int _sumPoint;
    [ObservableProperty] private string _comment = "";
    [ObservableProperty] private bool _docs;
    [ObservableProperty] private bool _reserve;

    // ── Конструкторы ──────────────────────────────────────────────────────────

    /// <summary>New statement for a known student.</summary>
    public AddStatementViewModel(int employeeId, string studentNumber, string fio, string group,
                                 string faculty, string? connectionString)
    {
        _connectionString = connectionString!;
        _employeeId = employeeId;
        LoadLookups();
        SetStudent(studentNumber, fio, group, faculty);
    }

    /// <summary>New statement; the student is found through SearchStudentCommand.</summary>
    public AddStatementViewModel(int employeeId, string? connectionString, bool fromJournal)
    {
        _connectionString = connectionString!;
        _employeeId = employeeId;
        IsSearchMode = fromJournal;
        LoadLookups();
    }

    /// <summary>Edits an existing statement; its row preselects the inputs.</summary>
    public AddStatementViewModel(int statementId, string? connectionString)
    {
        _connectionString = connectionString!;
        // _employeeId stays 0 here; Save reads it only when it creates a statement, which never
        // happens while _statementId is set.
        _statementId = statementId;

        try
        {
            DataRow? row = new MySqlStatementRepository(_connectionString).GetStatementForEdit(statementId);
            if (row == null)
            {
                MessageBox.Show("Заявление не найдено.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                // The form then stays open with empty lists and no student.
                return;
            }
            // The statement's own category stays offered when it has since been hidden, so an unchanged save keeps it.
            int? idCategory = NullableInt(row["IDSocialCategory"]);
            LoadLookups(idCategory);

            SetStudent(row["IdStudent"].ToString() ?? "", row["FIO"].ToString() ?? "",
                       row["EducationalGroup"].ToString() ?? "", row["Faculty"].ToString() ?? "");

            int idSection = Convert.ToInt32(row["IdSection"]);
            // Setting the section reloads Events and clears SelectedEvent, so the event can only
            // be chosen after it.
            SelectedSection = Sections.FirstOrDefault(s => s.Id == idSection);
            int idEvent = Convert.ToInt32(row["IdEvent"]);
            // An event missing from the reloaded list leaves SelectedEvent null, and Save then
            // asks for one.
            SelectedEvent = Events.FirstOrDefault(e => e.IdEvent == idEvent);

            SocialGrant = Convert.ToBoolean(row["SocialGrant"]);
            SelectedSocialCategory = SocialCategories.FirstOrDefault(c => c.ID == idCategory);
            // Written with a dot, the form Save parses back; e.g. 1500.50 shows as "1500.50" in
            // any culture.
            MoneyCategory = row["MoneyCategory"] is DBNull ? "" : Convert.ToDecimal(row["MoneyCategory"]).ToString(CultureInfo.InvariantCulture);
            // The category is set first: it refills SocialWorks, from which the work is chosen.
            int? idSwCategory = NullableInt(row["IDCategorySocialWork"]);
            SelectedSwCategory = SwCategories.FirstOrDefault(c => c.Id == idSwCategory);
            int? idWork = NullableInt(row["IDSocialWork"]);
            SelectedSocialWork = SocialWorks.FirstOrDefault(w => w.ID == idWork);
            AverageScore = row["AverageScore"] is DBNull ? "" : Convert.ToDecimal(row["AverageScore"]).ToString(CultureInfo.InvariantCulture);
            // Set after the category and the work, so the stored value is shown until either changes.
            SumPoint = Convert.ToInt32(row["SumPoint"]);
            Comment = row["Comment"] is DBNull ? "" : row["Comment"].ToString() ?? "";
            Docs = Convert.ToBoolean(row["Docs"]);
            Reserve = Convert.ToBoolean(row["Reserve"]);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// DBNull becomes null; Convert.ToInt32 alone would throw on it.
    /// </summary>
    private static int? NullableInt(object value) => value is DBNull ? null : Convert.ToInt32(value);

    // ── Загрузка ──────────────────────────────────────────────────────────────

    private void LoadLookups(int? keepCategoryId = null)
    {
        // All lists share one try: a failure stops every list after it, so a broken section query
        // leaves all of them empty.
        try
        {
            foreach (var s in ReadSections()) Sections.Add(s);
            foreach (var c in new MySqlSocialCategoryRepository(_connectionString).GetVisibleCategories(keepCategoryId)) SocialCategories.Add(c);
            _allSocialWorks = new MySqlSocialWorkRepository(_connectionString).GetAllSocialWorks();

            using var conn = new MySqlConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Id, Title FROM CategorySocialWork ORDER BY Id";
            using var r = cmd.ExecuteReader();
            while (r.Read())
                SwCategories.Add(new SwCategoryItem { Id = r.GetInt32(0), Title = r.GetString(1) });
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Reads every section with the flags that choose the inputs of the form, as SectionViewModel does.
    /// </summary>
    private List<SectionItem> ReadSections()
    {
        var result = new List<SectionItem>();
        using var conn = new MySqlConnection(_connectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // IFNULL turns a missing document list into "", so GetString(8) never meets NULL.
        cmd.CommandText = "SELECT IDSection,Title,SocialGrant,SocialCategory,SocialWork,AverageScore,SumPoint,MoneyCategory,IFNULL(Documents,'') FROM Section ORDER BY IDSection";
        using var rd = cmd.ExecuteReader();
        // A NULL flag reads as false, which keeps that input hidden.
        while (rd.Read())
            result.Add(new SectionItem
            {
                Id = rd.GetInt32(0),
                Title = rd.GetString(1),
                SocialGrant = !rd.IsDBNull(2) && rd.GetBoolean(2),
                SocialCategory = !rd.IsDBNull(3) && rd.GetBoolean(3),
                SocialWork = !rd.IsDBNull(4) && rd.GetBoolean(4),
                AverageScore = !rd.IsDBNull(5) && rd.GetBoolean(5),
                SumPoint = !rd.IsDBNull(6) && rd.GetBoolean(6),
                MoneyCategory = !rd.IsDBNull(7) && rd.GetBoolean(7),
                Documents = rd.GetString(8)
            });
        return result;
    }

    private void SetStudent(string number, string fio, string group, string faculty)
    {
        StudentNumber = number;
        StudentFio = fio;
        StudentGroup = group;
        StudentFaculty = faculty;
    }

    // ── Обработчики изменения свойств ─────────────────────────────────────────

    partial void OnSelectedSectionChanged(SectionItem? value)
    {
        // Cleared first so an event of the previous section is never saved with the new one.
        Events.Clear();
        SelectedEvent = null;
        // Hiding an input does not clear its value; Save writes every field whether shown or not.
        ShowSocialGrant = value?.SocialGrant ?? false;
        ShowSocialCategory = value?.SocialCategory ?? false;
        ShowSocialWork = value?.SocialWork ?? false;
        ShowAverageScore = value?.AverageScore ?? false;
        ShowSumPoint = value?.SumPoint ?? false;
        ShowMoneyCategory = value?.MoneyCategory ?? false;
        SectionDocuments = value?.Documents ?? "";
        if (value == null) return;

        try
        {
            foreach (var e in new MySqlEventRepository(_connectionString).GetEventsBySection(value.Id)) Events.Add(e);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    partial void OnSelectedSwCategoryChanged(SwCategoryItem? value)
    {
        // Only works of the chosen category are offered, and a work picked under another category
        // is dropped.
        SocialWorks.Clear();
        SelectedSocialWork = null;
        if (value == null) return;
        foreach (var w in _allSocialWorks.Where(w => w.IDCat == value.Id)) SocialWorks.Add(w);
    }

    partial void OnSelectedSocialCategoryChanged(SocialCategory? value) => RecalculateSumPoint();

    partial void OnSelectedSocialWorkChanged(SocialWork? value) => RecalculateSumPoint();

    private void RecalculateSumPoint()
    {
        // Overwrites whatever SumPoint holds; a missing category or work adds 0, e.g. category 10
        // and no work give 10.
        SumPoint = (SelectedSocialCategory?.Point ?? 0) + (SelectedSocialWork?.Point ?? 0);
    }

    partial void OnSelectedFoundStudentChanged(Student? value)
    {
        // Clearing the choice keeps the student already set.
        if (value != null)
            SetStudent(value.StudentNumber, value.Fio, value.EducationalGroup, value.Faculty);
    }

    // ── Команды ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Searches by student number first, then by FIO. One hit is taken at once; several are listed
    /// in FoundStudents for the user to choose.
    /// </summary>
    [RelayCommand]
    private void SearchStudent()
    {
        string text = SearchText.Trim();
        // A blank search does nothing and keeps the earlier results.
        if (string.IsNullOrEmpty(text)) return;

        try
        {
            var repo = new MySqlStudentRepository(_connectionString);
            // A number match wins: FIO is searched only when the number finds nobody.
            var found = repo.SearchStudents(text, "", "", "", "");
            if (found.Count == 0)
                found = repo.SearchStudents("", text, "", "", "");

            FoundStudents.Clear();
            // Cleared before the hits are shown, so no hit or one hit leaves no earlier list to
            // choose from.
            SelectedFoundStudent = null;
            if (found.Count == 0)
            {
                MessageBox.Show("Студент не найден.", "Поиск", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (found.Count == 1)
            {
                var s = found[0];
                // A single hit fills the student at once and leaves FoundStudents empty.
                SetStudent(s.StudentNumber, s.Fio, s.EducationalGroup, s.Faculty);
                return;
            }
            foreach (var s in found) FoundStudents.Add(s);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void Save()
    {
        // Empty until the constructor, the search or a chosen hit sets a student.
        if (string.IsNullOrEmpty(StudentNumber))
        {
            MessageBox.Show("Выберите студента.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (SelectedSection == null)
        {
            MessageBox.Show("Выберите раздел.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (SelectedEvent == null)
        {
            MessageBox.Show("Выберите мероприятие.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // A comma is accepted as the decimal point; a blank field is stored as NULL.
        decimal? money = null;
        if (!string.IsNullOrWhiteSpace(MoneyCategory))
        {
            // E.g. "4,75" becomes "4.75" and parses to 4.75.
            if (!decimal.TryParse(MoneyCategory.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var m))
            {
                MessageBox.Show("Некорректная сумма.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            money = m;
        }
        decimal? score = null;
        if (!string.IsNullOrWhiteSpace(AverageScore))
        {
            if (!decimal.TryParse(AverageScore.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var a))
            {
                MessageBox.Show("Некорректный средний балл.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            score = a;
        }

        try
        {
            var repo = new MySqlStatementRepository(_connectionString);
            // An edit keeps its id; a new statement is created only on the first save, so a retry
            // after a failed detail update reuses that row.
            int id = _statementId ?? _createdId ?? repo.CreateStatement(new Statement
            {
                DateOfFiling = DateTime.Now,
                IdStudent = StudentNumber,
                IdSection = SelectedSection.Id,
                IdEvent = SelectedEvent.IdEvent,
                IdEmployee = _employeeId
            });
            // Set before the details are written, so a failure below still leaves the created id
            // for the next attempt.
            _createdId = id;
            // Section and event are not passed here, so an edit never changes them.
            repo.UpdateStatementDetails(id, SocialGrant, SelectedSocialCategory?.ID, money,
                SelectedSwCategory?.Id, SelectedSocialWork?.ID, score, SumPoint,
                string.IsNullOrWhiteSpace(Comment) ? null : Comment.Trim(), Docs, Reserve);
            // Closes only after both writes succeeded; an error keeps the form open.
            RequestClose?.Invoke();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}
