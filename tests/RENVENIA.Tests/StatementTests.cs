/*
 * These tests cover the student and statement repositories on the reset schema: student search,
 * statement creation with the next id, details read back for editing, undocumented statements,
 * filtering, deletion, and the competition that ranks statements per event and refuses those
 * beyond the quota. Statements come from the DbTest helper, which files them in section 1 by
 * employee 1. A refusal or cancellation date marks a statement as refused or cancelled, and "live"
 * below means neither date is set.
 */
namespace RENVENIA.Tests;

public class StatementTests : DbTest
{
    private readonly MySqlStatementRepository _repo = new(Cs);

    /// <summary>
    /// The results here are sorted by name. Number "00" matches 001 and 002 but not 103. Group "21"
    /// together with phone "900" keeps 103 and 001. Faculty "ИТ" leaves out "ИТ-маг", and "И"
    /// matches no faculty, so faculty is compared exactly while the other fields match substrings.
    /// </summary>
    [Theory]
    [InlineData("", "", "", "", "", "103 001 002")]
    [InlineData("00", "ова", "", "", "", "001 002")]
    [InlineData("", "", "21", "", "900", "103 001")]
    [InlineData("", "", "", "ИТ", "", "001")]
    [InlineData("", "", "", "И", "", "")]
    public void SearchStudents_SubstringsButExactFaculty(string number, string fio, string group, string faculty, string phone, string expected)
    {
        AddStudent("001", "Иванова Анна", "ИТ-21", "ИТ", "+7 900 111");
        AddStudent("002", "Петрова Мария", "ИТ-22", "ИТ-маг");
        AddStudent("103", "Андреев Олег", "ФМ-21", "ФМ", "+7 900 222");
        var found = new MySqlStudentRepository(Cs).SearchStudents(number, fio, group, faculty, phone);
        Assert.Equal(expected, string.Join(" ", found.Select(s => s.StudentNumber)));
    }

    [Fact]
    public void CreateStatement_NextIdReadBackForEditing()
    {
        AddStudent("001", "Иванова Анна", "ИТ-21", "ИТ");
        // An existing statement 41 makes the next id 42, which is the maximum plus one.
        AddStatement(41, "001", Now);
        var filed = new DateTime(2025, 3, 15, 10, 30, 0);
        var s = new Statement { DateOfFiling = filed, IdStudent = "001", IdSection = 2, IdEvent = 3, IdEmployee = 1 };
        Assert.Equal(42, _repo.CreateStatement(s));
        Assert.Equal(42, s.IdStatement);
        var row = _repo.GetStatementForEdit(42)!;
        // Docs defaults to false and SumPoint to 0. FIO and group are joined in from the Student
        // row.
        Assert.Equal(new object[] { filed, 2, 3, false, 0, "Иванова Анна", "ИТ-21" },
            new[] { row["DateOfFiling"], row["IdSection"], row["IdEvent"], row["Docs"], row["SumPoint"], row["FIO"], row["EducationalGroup"] });
        // An id that does not exist returns null.
        Assert.Null(_repo.GetStatementForEdit(43));
        // Statements created at the same time each get their own next id.
        var creations = Enumerable.Range(0, 16).Select(_ => Task.Factory.StartNew(() => _repo.CreateStatement(
            new Statement { DateOfFiling = filed, IdStudent = "001", IdSection = 2, IdEvent = 3, IdEmployee = 1 }),
            TaskCreationOptions.LongRunning)).ToArray();
        // LongRunning gives each creation its own thread so that the sixteen inserts overlap. The
        // ids returned must be exactly 43 to 58, each once.
        Assert.Equal(Enumerable.Range(43, 16), Task.WhenAll(creations).Result.Order());
    }

    [Fact]
    public void AddStudent_RefusesAnExistingNumber()
    {
        var repo = new MySqlStudentRepository(Cs);
        // The empty phone is stored as NULL, as the check below shows.
        Assert.True(repo.AddStudent(new Student { StudentNumber = "001", Fio = "Иванова Анна", Faculty = "ИТ", Phone = "" }));
        // A duplicate number returns false and leaves the first row as it was.
        Assert.False(repo.AddStudent(new Student { StudentNumber = "001", Fio = "Другой" }));
        var s = Assert.Single(repo.GetAllStudents());
        Assert.Equal(("Иванова Анна", "ИТ", null), (s.Fio, s.Faculty, s.Phone));
    }

    [Fact]
    public void UpdateStatementDetails_ReadBackForEditing()
    {
        AddStudent("001", "Иванова Анна");
        var id = _repo.CreateStatement(new Statement { DateOfFiling = Now, IdStudent = "001", IdSection = 1, IdEvent = 1, IdEmployee = 1 });
        // The arguments map in order onto the columns checked below, and the null argument comes
        // back as DBNull.Value.
        _repo.UpdateStatementDetails(id, true, 3, 1500.5m, null, 7, 4.25m, 12, "прим.", true, false);
        var row = _repo.GetStatementForEdit(id)!;
        Assert.Equal(new object[] { true, 3, 1500.5m, DBNull.Value, 7, 4.25m, 12, "прим.", true, false },
            new[] { row["SocialGrant"], row["IDSocialCategory"], row["MoneyCategory"], row["IDCategorySocialWork"], row["IDSocialWork"],
                    row["AverageScore"], row["SumPoint"], row["Comment"], row["Docs"], row["Reserve"] });
    }

    [Fact]
    public void Undocumented_LiveWithoutDocsUntilMarked()
    {
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now);
        AddStatement(2, "001", Now, docs: true);
        AddStatement(3, "001", Now, refused: Now);
        AddStatement(4, "001", Now, cancelled: Now);
        // Only statement 1 is live and without docs: 2 has docs, 3 is refused and 4 is cancelled.
        Assert.Equal(["1"], Col(_repo.GetUndocumentedStatements(), "IdStatement"));
        // Marking docs as received takes the last statement off the list.
        _repo.MarkDocsReceived(1);
        Assert.Empty(_repo.GetUndocumentedStatements().Rows);
    }

    /// <summary>
    /// In this data, 1 is live with docs, 2 is refused without docs, 3 is cancelled with docs, and
    /// 4 is live without docs. Results list the newest filing first. The range 15 to 15 March still
    /// finds 2, filed at 18:00, so the end day counts in full. Searching "Петр" finds Петрова's
    /// statements 4 and 2.
    /// </summary>
    [Theory]
    [InlineData("all", null, null, null, "all", "4 3 2 1")]
    [InlineData("active", null, null, null, "all", "4 1")]
    [InlineData("refusal", null, null, null, "all", "2")]
    [InlineData("cancellation", null, null, null, "all", "3")]
    [InlineData("all", "2025-03-15", "2025-03-15", null, "all", "2")]
    [InlineData("all", null, null, "Петр", "all", "4 2")]
    [InlineData("all", null, null, null, "withdocs", "3 1")]
    [InlineData("all", null, null, null, "nodocs", "4 2")]
    public void FilteredStatements_NewestFirst(string status, string? from, string? to, string? search, string docs, string expected)
    {
        AddSection(1, "Соцподдержка");
        AddEvent(1, "Матпомощь", new DateTime(2025, 4, 1));
        AddStudent("001", "Иванова Анна");
        AddStudent("002", "Петрова Мария");
        AddStatement(1, "001", new DateTime(2025, 3, 10, 9, 0, 0), docs: true);
        AddStatement(2, "002", new DateTime(2025, 3, 15, 18, 0, 0), refused: Now);
        AddStatement(3, "001", new DateTime(2025, 3, 16, 8, 0, 0), docs: true, cancelled: Now);
        AddStatement(4, "002", new DateTime(2025, 3, 20));
        var dt = _repo.GetFilteredStatements(null, null, status,
            from == null ? null : DateTime.Parse(from), to == null ? null : DateTime.Parse(to), search, docs);
        Assert.Equal(expected, string.Join(" ", Col(dt, "IdStatement")));
    }

    [Fact]
    public void DeleteStatement_RemovesOnlyThatOne()
    {
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now);
        AddStatement(2, "001", Now);
        // Only statement 1 is removed, and statement 2 stays readable.
        _repo.DeleteStatement(1);
        Assert.Null(_repo.GetStatementForEdit(1));
        Assert.NotNull(_repo.GetStatementForEdit(2));
    }

    [Fact]
    public void Competition_CountsLiveStatementsPerEvent()
    {
        AddEvent(1, "Раньше", new DateTime(2025, 1, 1), quota: 2);
        AddEvent(2, "Позже", new DateTime(2025, 2, 1), quota: 5);
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now);
        AddStatement(2, "001", Now, refused: Now);
        AddStatement(3, "001", Now, cancelled: Now);
        var dt = _repo.GetEventsForCompetition();
        // Events are listed newest first. ПодалоЗаявлений counts only live statements, so event 1
        // shows 1 out of three statements and event 2 shows 0.
        Assert.Equal(["Позже", "Раньше"], Col(dt, "TitleEvent"));
        Assert.Equal(["5", "2"], Col(dt, "Quota"));
        Assert.Equal(["0", "1"], Col(dt, "ПодалоЗаявлений"));
    }

    [Fact]
    public void Ranking_ByPointsWithoutCancelled()
    {
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now, points: 5);
        AddStatement(2, "001", Now, points: 9, refused: Now);
        AddStatement(3, "001", Now, points: 7, cancelled: Now);
        AddStatement(4, "001", Now, ev: 2, points: 8);
        // Event 1's statements come back without cancelled 3 and without event 2's statement 4,
        // ordered by points descending. Refused 2, with 9 points, still ranks above 1, with 5, and
        // its status reads as a refusal.
        var dt = _repo.GetStatementsForEvent(1);
        Assert.Equal(["2", "1"], Col(dt, "IdStatement"));
        Assert.Equal(["Отказ", "На рассмотрении"], Col(dt, "Статус"));
    }

    [Fact]
    public void ApplyCompetition_RefusesLiveStatementsBeyondQuota()
    {
        AddSection(1, "Соцподдержка");
        AddEvent(1, "Матпомощь", new DateTime(2025, 4, 1));
        AddEvent(2, "Путёвки", new DateTime(2025, 4, 2));
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now, points: 5);
        AddStatement(2, "001", Now, points: 9);
        AddStatement(3, "001", Now, points: 7);
        AddStatement(4, "001", Now, points: 1, cancelled: Now);
        AddStatement(5, "001", Now, ev: 2, points: 1);
        // Live statements of event 1 rank 2 (9 points), 3 (7) and 1 (5). With the second argument
        // at 2, statement 1 falls beyond the quota and is refused, while cancelled 4 and event 2's
        // statement 5 are left alone.
        _repo.ApplyCompetitionResult(1, 2);
        Assert.Equal(["2", "3", "1"], Col(_repo.GetStatementsForEvent(1), "IdStatement"));
        // Across all statements, the refusal filter now finds only statement 1.
        Assert.Equal(["1"], Col(_repo.GetFilteredStatements(null, null, "refusal", null, null, null), "IdStatement"));
    }
}
