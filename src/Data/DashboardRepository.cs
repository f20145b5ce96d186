/*
 * Reads the figures shown on the main administrator's dashboard from MySQL. It returns entity
 * counts, a per-month series of filed statements, the latest statements as a ready-to-bind table,
 * the newest change time, and notification messages. Each method opens its own connection from the
 * stored connection string and disposes it before returning, so the only state the methods share
 * is that string. Several queries treat a statement as open when neither its refusal date nor its
 * cancellation date is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace RENVENIA.Data;

/// <summary>Запросы для Dashboard главного администратора.</summary>
public class DashboardRepository
{
    private readonly string _cs;

    public DashboardRepository(string connectionString) => _cs = connectionString;

    // ── Счётчики ──────────────────────────────────────────────────────────────

    public Stats GetStats()
    {
        var s = new Stats();
        using var conn = new MySqlConnection(_cs);
        conn.Open();

        // One command is reused for four scalar queries on the same open connection by replacing
        // CommandText before each ExecuteScalar.
        using var cmd = conn.CreateCommand();

        cmd.CommandText = "SELECT COUNT(*) FROM Student";
        s.TotalStudents = Convert.ToInt32(cmd.ExecuteScalar());

        // Both month and year are compared, so the same month of an earlier year is not counted.
        // The comparison uses the database server's clock.
        cmd.CommandText =
            "SELECT COUNT(*) FROM Statement " +
            "WHERE MONTH(DateOfFiling)=MONTH(NOW()) AND YEAR(DateOfFiling)=YEAR(NOW())";
        s.StatementsThisMonth = Convert.ToInt32(cmd.ExecuteScalar());

        cmd.CommandText =
            "SELECT COUNT(*) FROM Statement " +
            "WHERE DateRefusal IS NULL AND DateCancellation IS NULL";
        s.ActiveStatements = Convert.ToInt32(cmd.ExecuteScalar());

        // DISTINCT counts a student once, even if the student has several open statements with
        // Docs=0.
        cmd.CommandText =
            "SELECT COUNT(DISTINCT IdStudent) FROM Statement " +
            "WHERE Docs=0 AND DateCancellation IS NULL AND DateRefusal IS NULL";
        s.StudentsWithoutDocs = Convert.ToInt32(cmd.ExecuteScalar());

        return s;
    }

    public List<(string Label, int Count)> GetMonthlyStatements()
    {
        var result = new List<(string, int)>();
        using var conn = new MySqlConnection(_cs);
        using var cmd  = conn.CreateCommand();
        // The cutoff is five months before now, not the start of a month. On the 20th, the
        // earliest month only counts filings from its own 20th onward, and up to six month labels
        // can appear. Rows are sorted by MIN(DateOfFiling) rather than by the 'mm.yyyy' label,
        // because sorting the text would put a January before the preceding December.
        cmd.CommandText = @"
                    SELECT DATE_FORMAT(DateOfFiling,'%m.%Y') as lbl,
                           COUNT(*) as cnt
                    FROM Statement
                    WHERE DateOfFiling >= DATE_SUB(NOW(), INTERVAL 5 MONTH)
                    GROUP BY DATE_FORMAT(DateOfFiling,'%m.%Y')
                    ORDER BY MIN(DateOfFiling)";
        conn.Open();
        using var r = cmd.ExecuteReader();
        while (r.Read())
            result.Add((r.GetString(0), r.GetInt32(1)));

        return result;
    }
    /// <summary>
    /// Returns the newest statements first, with at most limit rows. Missing student, section or
    /// event rows show as a dash. The status CASE checks refusal before cancellation, so a
    /// statement with both dates shows as a refusal. The column aliases are the headers a bound
    /// grid will display.
    /// </summary>
    public DataTable GetRecentStatements(int limit = 20)
    {
        using var conn = new MySqlConnection(_cs);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT st.IdStatement,
                           COALESCE(std.FIO, '—') AS `Ф.И.О.`,
                           COALESCE(sec.Title, '—') AS `Раздел`,
                           COALESCE(ev.TitleEvent, '—') AS `Мероприятие`,
                           DATE_FORMAT(st.DateOfFiling,'%d.%m.%Y %H:%i') AS `Дата подачи`,
                           CASE WHEN st.DateRefusal IS NOT NULL THEN 'Отказ'
                                WHEN st.DateCancellation IS NOT NULL THEN 'Отмена'
                                ELSE 'На рассмотрении' END AS `Статус`
                    FROM Statement st
                    LEFT JOIN Student std ON st.IdStudent=std.StudentNumber
                    LEFT JOIN Section sec ON st.IdSection=sec.IDSection
                    LEFT JOIN Events ev   ON st.IdEvent=ev.IdEvent
                    ORDER BY st.DateOfFiling DESC
                    LIMIT {limit}";
        conn.Open();
        var dt = new DataTable();
        // The adapter fills the table from the already opened connection, and the caller receives
        // the detached DataTable.
        using var da = new MySqlDataAdapter(cmd);
        da.Fill(dt);
        return dt;
    }
    public DateTime? GetMaxUpdatedAt()
    {
        using var conn = new MySqlConnection(_cs);
        using var cmd  = conn.CreateCommand();
        // Each MAX is wrapped in COALESCE with the epoch. In MySQL, GREATEST returns NULL if any
        // argument is NULL, so one empty table would otherwise hide the other's value. When both
        // tables are empty the result is the epoch, not null.
        cmd.CommandText = @"
                SELECT GREATEST(
                    COALESCE((SELECT MAX(UpdatedAt) FROM Student),   '1970-01-01'),
                    COALESCE((SELECT MAX(UpdatedAt) FROM Statement), '1970-01-01')
                )";
        conn.Open();
        var v = cmd.ExecuteScalar();
        // The null branch is taken only when the scalar itself comes back as null or DBNull.
        return (v is not DBNull && v != null)
            ? Convert.ToDateTime(v)
            : null;
    }

    /// Уведомления: новые заявления за 7 дней + необработанные > 14 дней
    public List<(string Message, int Count)> GetNotifications()
    {
        var list = new List<(string, int)>();
        using var conn = new MySqlConnection(_cs);
        using var cmd  = conn.CreateCommand();
        // Three counts run in a fixed order on one connection. A message is added only when its
        // count is above zero, so the list is empty when there is nothing to report.
        conn.Open();

        // Counts every statement filed in the last 7 days, whatever its status.
        cmd.CommandText =
            "SELECT COUNT(*) FROM Statement WHERE DateOfFiling >= DATE_SUB(NOW(), INTERVAL 7 DAY)";
        var newCount = Convert.ToInt32(cmd.ExecuteScalar());
        if (newCount > 0) list.Add(($"Новых заявлений за 7 дней: {newCount}", newCount));

        // Open statements filed 14 or more days ago, which means they are still waiting for a
        // decision.
        cmd.CommandText =
            @"SELECT COUNT(*) FROM Statement
                    WHERE DateRefusal IS NULL AND DateCancellation IS NULL
                    AND DateOfFiling <= DATE_SUB(NOW(), INTERVAL 14 DAY)";
        var waitingCount = Convert.ToInt32(cmd.ExecuteScalar());
        if (waitingCount > 0) list.Add(($"Ожидают решения 14+ дней: {waitingCount}", waitingCount));

        // This is the same query as StudentsWithoutDocs in GetStats, so the notification and the
        // counter show the same number.
        cmd.CommandText =
            @"SELECT COUNT(DISTINCT IdStudent) FROM Statement
                    WHERE Docs=0 AND DateRefusal IS NULL AND DateCancellation IS NULL";
        int withoutDocsCount = Convert.ToInt32(cmd.ExecuteScalar());
        if (withoutDocsCount > 0) list.Add(($"Студентов без документов: {withoutDocsCount}", withoutDocsCount));

        return list;
    }
    
    /// <summary>
    /// Plain holder filled by GetStats, one field per counter query.
    /// </summary>
    public class Stats
    {
        public int TotalStudents;
        public int StatementsThisMonth;
        public int ActiveStatements;
        public int StudentsWithoutDocs;
    }
}
