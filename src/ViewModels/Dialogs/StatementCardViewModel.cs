/*
 * Backs a modal card for one student: it shows editable profile fields, fills lookup lists for the
 * combo boxes, and lists the student's statements from MySQL. The constructor copies the student's
 * values into the editable fields, loads the status, faculty and bank lists, then loads the
 * statements table. Choosing a row sets a private statement id. The open, refusal and cancellation
 * commands act on that id and then reload the table, as does a change of filter. Save checks the
 * phone format first and then writes one UPDATE whose columns depend on the employee's access
 * level.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySql.Data.MySqlClient;
using RENVENIA.Data;
using RENVENIA.Models;
using RENVENIA.Views.Dialogs;

namespace RENVENIA.ViewModels.Dialogs;

// ── Вспомогательные классы для ComboBox ──────────────────────────────────────

public class SwCategoryItem
{
    /// <summary>
    /// ToString returns Title so a ComboBox with no item template shows the title text.
    /// </summary>
    public int    Id    { get; set; }
    public string Title { get; set; } = "";
    public override string ToString() => Title;
}

/// <summary>
/// Same display rule as SwCategoryItem, with extra fields that are carried along with the chosen
/// item.
/// </summary>
public class SwItem
{
    public int    Id      { get; set; }
    public string Title   { get; set; } = "";
    public int    Point   { get; set; }
    public bool   Old     { get; set; }
    public string Comment { get; set; } = "";
    public override string ToString() => Title;
}

public partial class StatementCardViewModel : ViewModelBase
{
    /// <summary>
    /// Each database action opens its own short-lived connection from this string, so no connection
    /// is held between calls.
    /// </summary>
    private readonly string _connectionString;
    private readonly Student _student;
    private readonly int _employeeId;
    /// <summary>
    /// Checked through AccessLevel.Can to decide which student columns the user may change.
    /// </summary>
    private readonly short _accessLevel;

    // ── Поля профиля (редактируемые) ──────────────────────────────────────────

    public ObservableCollection<string> FinancialStatuses { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> AcademicStatuses { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> Faculties { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> BankNames { get; } = new ObservableCollection<string>();

    /// <summary>ФИО студента — только при праве редактирования студентов.</summary>
    [ObservableProperty]
    private string _editableFio = "";

    /// <summary>Группа — только при праве редактирования студентов.</summary>
    [ObservableProperty]
    private string _editableGroup = "";

    /// <summary>Факультет — только при праве редактирования студентов.</summary>
    [ObservableProperty]
    private string _editableFaculty = "";

    /// <summary>Телефон — доступен всегда.</summary>
    [ObservableProperty]
    private string _editablePhone = "";

    /// <summary>Расчётный счёт — доступен всегда.</summary>
    [ObservableProperty]
    private string _editableBank = "";

    /// <summary>Название структуры (из таблицы banks) — доступно всегда.</summary>
    [ObservableProperty]
    private string? _editableBankName;

    /// <summary>
    /// Read-only pass-throughs. StudentNumber is also the key used in every statement query and
    /// student update.
    /// </summary>
    public string StudentNumber => _student.StudentNumber;
    public string StudentFio => _student.Fio;
    /// <summary>
    /// A missing entry date shows as an empty string. A present one uses the current culture's
    /// short date format.
    /// </summary>
    public string StudentDateEntry => _student.DateOfEntry?.ToShortDateString() ?? "";

    [ObservableProperty]
    private string _editableFinancialStatus = "";

    [ObservableProperty]
    private string _editableAcademicStatus = "";

    [ObservableProperty]
    private string _statusMessage = "";

    // ── Таблица заявлений ─────────────────────────────────────────────────────

    [ObservableProperty]
    private DataView? _statements;

    /// <summary>
    /// The grid binds its selection here. The generated change handler turns the row into
    /// _selectedStatementId.
    /// </summary>
    [ObservableProperty]
    private DataRowView? _selectedRow;

    /// <summary>
    /// Фильтр таблицы заявлений:
    /// All      — все заявления;
    /// Refusal  — только с датой отказа;
    /// Cancellation — только с датой аннулирования.
    /// </summary>
    [ObservableProperty]
    private StatementFilter _filter = StatementFilter.All;

    /// <summary>
    /// -1 means no statement is chosen. Every statement command rejects values of 0 or below before
    /// touching the database.
    /// </summary>
    private int _selectedStatementId = -1;

    /// <summary>Может ли редактировать данные студента (ФИО, группа, факультет).</summary>
    public bool CanEditStudent => AccessLevel.Can(_accessLevel, Permission.AddEditStudents);

    /// <summary>
    /// Inverse of CanEditStudent, for bindings that need a read-only flag.
    /// </summary>
    public bool IsStudentReadOnly => !CanEditStudent;

    // ── Конструктор ───────────────────────────────────────────────────────────

    public StatementCardViewModel(Student student, int employeeId,
                                  short accessLevel, string connectionString)
    {
        _student = student;
        _employeeId = employeeId;
        _accessLevel = accessLevel;
        _connectionString = connectionString;

        // Writes the backing fields directly, so no change notifications or generated On...Changed
        // handlers run during construction. Null values become empty strings.
        _editableFio = student.Fio ?? "";
        _editableGroup = student.EducationalGroup ?? "";
        _editableFaculty = student.Faculty ?? "";
        _editablePhone = student.Phone ?? "";
        _editableBank = student.BankAccountNumber ?? "";
        // An empty or null bank name becomes null so the bank combo starts with nothing chosen.
        // Save writes null back as "".
        _editableBankName = string.IsNullOrEmpty(student.Bank) ? null : student.Bank;
        _editableFinancialStatus = student.FinancialStatus ?? "";
        _editableAcademicStatus = student.AcademicStatus ?? "";

        // The lookup lists are filled once here and are not refreshed while the card is open.
        var statusRepo = new MySqlStudentStatusRepository(connectionString);
        foreach (var title in statusRepo.GetTitles("financial")) FinancialStatuses.Add(title);
        foreach (var title in statusRepo.GetTitles("academic")) AcademicStatuses.Add(title);

        // Both lookups share one connection. Each reader is disposed before the next command runs,
        // because a MySQL connection allows only one open reader at a time.
        using (var conn = new MySqlConnection(connectionString))
        {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Title FROM Faculty ORDER BY Title";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        Faculties.Add(reader.GetString(0));
                }
            }

            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Title FROM Banks ORDER BY Title";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        BankNames.Add(reader.GetString(0));
                }
            }
        }

        // Runs last, after the fields and lists are ready. Unlike LoadStatements itself,
        // exceptions from the lookup queries above are not caught here.
        LoadStatements();
    }

    // ── Обработчики изменения свойств ─────────────────────────────────────────

    partial void OnSelectedRowChanged(DataRowView? value)
    {
        // Clearing the selection resets the id so the commands warn instead of acting on a row
        // that is no longer selected.
        if (value == null)
        {
            _selectedStatementId = -1;
            return;
        }
        // The cell comes back as object. It is checked for DBNull and parsed through its string
        // form, so any numeric column type works.
        if (value["IdStatement"] is not DBNull &&
            int.TryParse(value["IdStatement"].ToString(), out int id))
        {
            _selectedStatementId = id;
        }
    }

    /// <summary>
    /// Changing the filter rebuilds the SQL and replaces the DataView rather than filtering it in
    /// memory.
    /// </summary>
    partial void OnFilterChanged(StatementFilter value)
    {
        LoadStatements();
    }

    // ── Загрузка ──────────────────────────────────────────────────────────────

    private void LoadStatements()
    {
        // Clears any earlier save message, so "Данные сохранены." disappears after a reload.
        StatusMessage = "";
        try
        {
            using var conn = new MySqlConnection(_connectionString);
            conn.Open();

            // These are inner joins, so a statement appears only if its section, event and
            // employee rows all exist.
            string sql = "SELECT s.IdStatement, s.DateOfFiling, sec.Title AS SectionTitle," +
                         " e.TitleEvent, e.DateOfEvent, s.SumPoint, emp.FIO, s.Comment" +
                         " FROM Statement s" +
                         " JOIN Section sec ON s.IdSection = sec.IDSection" +
                         " JOIN Events e ON s.IdEvent = e.IdEvent" +
                         " JOIN Employees emp ON s.IdEmployee = emp.IDEmployee" +
                         " WHERE s.IdStudent = @stud";

            // All adds no condition. Refusal and Cancellation keep only rows whose matching date
            // is set.
            switch (Filter)
            {
                case StatementFilter.Refusal:
                    sql += " AND s.DateRefusal IS NOT NULL";
                    break;
                case StatementFilter.Cancellation:
                    sql += " AND s.DateCancellation IS NOT NULL";
                    break;
            }

            sql += " ORDER BY s.DateOfFiling DESC";

            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // The student number is bound as a parameter, while the filter text above is only a
            // fixed fragment.
            cmd.Parameters.AddWithValue("@stud", _student.StudentNumber);

            var table = new DataTable();
            using (var adapter = new MySqlDataAdapter(cmd))
                adapter.Fill(table);

            // Replacing the view raises a change notification, so the grid rebinds to the fresh
            // rows.
            Statements = table.DefaultView;
        }
        catch (Exception ex)
        {
            // On failure the previous Statements view is left in place and the error is shown.
            MessageBox.Show(ex.Message, "Ошибка загрузки",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void OpenStatement()
    {
        if (_selectedStatementId <= 0)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The dialog's view model loads the statement by its id. RequestClose lets it close the
        // window without holding a reference to the view.
        var vm = new AddStatementViewModel(_selectedStatementId, _connectionString);
        var dlg = new AddStatementDialog { DataContext = vm };
        vm.RequestClose += () => dlg.Close();
        // ShowDialog blocks until the dialog closes, so the reload below picks up any edits made
        // in it.
        dlg.ShowDialog();
        LoadStatements();
    }

    [RelayCommand]
    private void SetRefusal()
    {
        if (_selectedStatementId <= 0)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Setting a refusal also clears the cancellation date, so this command never leaves both
        // dates set on the row.
        RunSql("UPDATE Statement SET DateRefusal=NOW(), DateCancellation=NULL WHERE IdStatement=@id");
    }

    [RelayCommand]
    private void RemoveRefusal()
    {
        if (_selectedStatementId <= 0)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Only the refusal date is cleared. The cancellation date is not touched.
        RunSql("UPDATE Statement SET DateRefusal=NULL WHERE IdStatement=@id");
    }

    [RelayCommand]
    private void SetCancellation()
    {
        if (_selectedStatementId <= 0)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The reverse of SetRefusal: cancelling clears any refusal date.
        RunSql("UPDATE Statement SET DateCancellation=NOW(), DateRefusal=NULL WHERE IdStatement=@id");
    }

    [RelayCommand]
    private void RemoveCancellation()
    {
        if (_selectedStatementId <= 0)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        RunSql("UPDATE Statement SET DateCancellation=NULL WHERE IdStatement=@id");
    }

    private void RunSql(string sql)
    {
        try
        {
            using var conn = new MySqlConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id", _selectedStatementId);
            cmd.ExecuteNonQuery();
            // The reload is inside the try, so a failed update shows its error and skips the
            // refresh.
            LoadStatements();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Проверяет и форматирует телефон в формат 8(000)000-11-11.
    /// Возвращает отформатированную строку, пустую строку для пустого ввода или null если формат неверный.
    /// </summary>
    private static string? FormatPhone(string raw)
    {
        // Whitespace-only input returns "" rather than null, which Save treats as a valid cleared
        // phone.
        if (string.IsNullOrWhiteSpace(raw)) return "";
        // All non-digits are stripped, so separators are ignored. For example, "8 (912) 345-67-89"
        // becomes "89123456789" and is returned as "8(912)345-67-89".
        string digits = Regex.Replace(raw, @"\D", "");
        // Any other length, or a first digit other than 8 (for example "+7 912 345 67 89"),
        // returns null.
        if (digits.Length == 11 && digits[0] == '8')
            return $"8({digits.Substring(1, 3)}){digits.Substring(4, 3)}-{digits.Substring(7, 2)}-{digits.Substring(9, 2)}";
        return null;
    }

    // ── Сохранение данных студента ────────────────────────────────────────────

    /// <summary>
    /// Сохраняет изменения студента в БД.
    /// ФИО, группа, факультет и статусы обновляются только при наличии права AddEditStudents.
    /// Телефон, счёт и структура обновляются всегда.
    /// </summary>
    [RelayCommand]
    private void Save()
    {
        // Валидация и форматирование телефона
        string phoneTrimmed = EditablePhone.Trim();
        // An empty phone skips validation and is saved as an empty string.
        if (!string.IsNullOrEmpty(phoneTrimmed))
        {
            var formatted = FormatPhone(phoneTrimmed);
            if (formatted == null)
            {
                MessageBox.Show(
                    "Введите телефон в формате 8XXXXXXXXXX (11 цифр, начиная с 8).",
                    "Неверный формат телефона",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            // The formatted value is written back, so the user sees the stored form in the field
            // after saving.
            EditablePhone = formatted;
            phoneTrimmed  = formatted;
        }

        try
        {
            using var conn = new MySqlConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();

            // Users with the AddEditStudents right also update name, group, faculty and both
            // statuses. Others update only phone, account and bank name.
            if (CanEditStudent)
            {
                cmd.CommandText =
                    "UPDATE Student SET FIO=@fio, EducationalGroup=@grp," +
                    " Faculty=@fac, Phone=@phone, BankAccountNumber=@bank, Bank=@bankname," +
                    " FinancialStatus=@fin, AcademicStatus=@acad WHERE StudentNumber=@num";
                cmd.Parameters.AddWithValue("@fio", EditableFio.Trim());
                cmd.Parameters.AddWithValue("@grp", EditableGroup.Trim());
                cmd.Parameters.AddWithValue("@fac", EditableFaculty.Trim());
                cmd.Parameters.AddWithValue("@bank", EditableBank.Trim());
                // A null bank name is stored as an empty string, not as SQL NULL.
                cmd.Parameters.AddWithValue("@bankname", EditableBankName?.Trim() ?? "");
                cmd.Parameters.AddWithValue("@fin", EditableFinancialStatus.Trim());
                cmd.Parameters.AddWithValue("@acad", EditableAcademicStatus.Trim());
            }
            else
            {
                cmd.CommandText =
                    "UPDATE Student SET Phone=@phone, BankAccountNumber=@bank, Bank=@bankname WHERE StudentNumber=@num";
                cmd.Parameters.AddWithValue("@bank", EditableBank.Trim());
                cmd.Parameters.AddWithValue("@bankname", EditableBankName?.Trim() ?? "");
            }

            // @phone and @num are added after the branch because both UPDATE texts use them. The
            // parameters are named, so the order they are added in does not matter.
            cmd.Parameters.AddWithValue("@phone", phoneTrimmed);
            cmd.Parameters.AddWithValue("@num", _student.StudentNumber);
            cmd.ExecuteNonQuery();
            // Only the database row changes here. The Student object passed to the constructor is
            // not updated.
            StatusMessage = CanEditStudent ? "Данные сохранены." : "Телефон сохранён.";
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
