/*
 * Runs DashboardRepository against a database reached through Cs, seeding rows with helpers
 * inherited from DbTest. The tests compare the repository's counts, monthly groups, recent rows
 * and notification texts with hand-worked expectations.
 */
namespace RENVENIA.Tests;

public class DashboardTests : DbTest
{
    private readonly DashboardRepository _repo = new(Cs);

    [Fact]
    public void Stats_CountStudentsAndStatements()
    {
        AddStudent("001", "Иванова Анна");
        AddStudent("002", "Петрова Мария");
        AddStudent("003", "Андреев Олег");
        AddStatement(1, "001", Now);
        AddStatement(2, "001", Now);
        AddStatement(3, "002", Now.AddYears(-1), docs: true);
        AddStatement(4, "003", Now, refused: Now);
        var s = _repo.GetStats();
        // StatementsThisMonth is 3 for ids 1, 2 and 4 because id 3 is a year old; ActiveStatements
        // is 3 because the refused id 4 is left out.
        Assert.Equal((3, 3, 3, 1), (s.TotalStudents, s.StatementsThisMonth, s.ActiveStatements, s.StudentsWithoutDocs));
    }

    [Fact]
    public void Monthly_LastSixMonthsOldestFirst()
    {
        AddStatement(1, "001", Now);
        AddStatement(2, "001", Now.AddMonths(-1));
        AddStatement(3, "001", Now.AddMonths(-1));
        AddStatement(4, "001", Now.AddMonths(-7));
        // Id 4, seven months back, falls outside the window; last month's two statements group
        // into one entry with count 2, listed before the current month.
        Assert.Equal(new[] { (Now.AddMonths(-1).ToString("MM.yyyy"), 2), (Now.ToString("MM.yyyy"), 1) },
            _repo.GetMonthlyStatements());
    }

    [Fact]
    public void Recent_NewestFirstWithDashesForMissing()
    {
        AddSection(1, "Соцподдержка");
        AddEvent(1, "Матпомощь", new DateTime(2025, 4, 1));
        AddStudent("001", "Иванова Анна");
        AddStatement(1, "001", Now.AddDays(-1));
        // Student 999 and event 2 have no rows, so name and event read «—»; this newer, refused
        // statement comes first.
        AddStatement(2, "999", Now, ev: 2, refused: Now);
        var dt = _repo.GetRecentStatements();
        Assert.Equal(["—", "Иванова Анна"], Col(dt, "Ф.И.О."));
        Assert.Equal(["—", "Матпомощь"], Col(dt, "Мероприятие"));
        Assert.Equal(["Отказ", "На рассмотрении"], Col(dt, "Статус"));
    }

    [Fact]
    public void Notifications_OnlyThoseWithCounts()
    {
        // An empty database yields no notifications, so each message appears only when its count
        // is above zero.
        Assert.Empty(_repo.GetNotifications());
        AddStatement(1, "001", Now);
        AddStatement(2, "002", Now.AddDays(-20), docs: true);
        AddStatement(3, "002", Now.AddDays(-20), refused: Now);
        Assert.Equal(new[] { ("Новых заявлений за 7 дней: 1", 1), ("Ожидают решения 14+ дней: 1", 1), ("Студентов без документов: 1", 1) },
            _repo.GetNotifications());
    }
}
