/*
 * Reads and writes student applications in the Statement table, joining Student, Section, Events
 * and SocialCategory for display. Each method opens its own connection and closes it on return, so
 * calls share nothing but the database. CreateStatement creates an application with only its key
 * fields, and UpdateStatementDetails fills in the rest later. Status comes from DateRefusal and
 * DateCancellation, and ApplyCompetitionResult sets DateRefusal on live applications ranked past
 * an event's quota. Most listings come back as DataTables whose aliases are display headers, with
 * IdStatement left under its raw name as the row key.
 */
using System.Data;
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlStatementRepository
{
    private readonly string _connectionString;

    public MySqlStatementRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Returns the single matching row with the student's FIO, group and faculty joined in, or null
    /// when no row matches. The student join is inner, so a statement whose IdStudent has no
    /// Student row also returns null. The row keeps raw column names, so callers index it by names
    /// such as IDSocialCategory.
    /// </summary>
    public DataRow? GetStatementForEdit(int statementId)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
                    SELECT st.IdStatement, st.DateOfFiling, st.IdStudent,
                           st.IdSection, st.IdEvent, st.SocialGrant,
                           st.IDSocialCategory, st.MoneyCategory,
                           st.IDCategorySocialWork, st.IDSocialWork,
                           st.AverageScore, st.SumPoint,
                           st.Comment, st.Docs, st.Reserve,
                           std.FIO, std.EducationalGroup, std.Faculty
                    FROM Statement st
                    JOIN Student std ON st.IdStudent = std.StudentNumber
                    WHERE st.IdStatement = @id";
            command.Parameters.AddWithValue("@id", statementId);
            connection.Open();
            var ds = new DataSet();
            using (var da = new MySqlDataAdapter(command)) da.Fill(ds, "s");
            return ds.Tables["s"].Rows.Count > 0 ? ds.Tables["s"].Rows[0] : null;
        }
    }

    /// <summary>
    /// Each filter that is set adds one AND condition to the WHERE clause, and the method returns
    /// at most the 500 most recently filed matches. Values go in as parameters, and only fixed
    /// condition text is concatenated.
    /// </summary>
    public DataTable GetFilteredStatements(
        int? sectionId, int? eventId, string statusFilter,
        DateTime? dateFrom, DateTime? dateTo, string? search, string docsFilter = "all")
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            // WHERE 1=1 lets every later condition begin with AND, whether or not an earlier one
            // was added.
            var where = "WHERE 1=1";

            if (sectionId.HasValue)
            {
                where += " AND st.IdSection = @sec";
                command.Parameters.AddWithValue("@sec", sectionId.Value);
            }

            if (eventId.HasValue)
            {
                where += " AND st.IdEvent = @ev";
                command.Parameters.AddWithValue("@ev", eventId.Value);
            }

            // Only these three statusFilter values narrow the result, and any other value adds no
            // condition. A statement with both dates set matches both refusal and cancellation.
            if (statusFilter == "active")
            {
                where += " AND st.DateRefusal IS NULL AND st.DateCancellation IS NULL";
            }
            else if (statusFilter == "refusal")
            {
                where += " AND st.DateRefusal IS NOT NULL";
            }
            else if (statusFilter == "cancellation")
            {
                where += " AND st.DateCancellation IS NOT NULL";
            }

            if (dateFrom.HasValue)
            {
                where += " AND st.DateOfFiling >= @df";
                // The time of day is dropped, so the range starts at midnight of dateFrom.
                command.Parameters.AddWithValue("@df", dateFrom.Value.Date);
            }

            if (dateTo.HasValue)
            {
                where += " AND st.DateOfFiling < @dt";
                // The upper bound is the exclusive midnight after dateTo, so the whole dateTo day
                // is included. A dateTo at 14:30 becomes 00:00 of the next day, and a filing at
                // 23:59 on dateTo still matches.
                command.Parameters.AddWithValue("@dt", dateTo.Value.Date.AddDays(1));
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                where += " AND (std.FIO LIKE @s OR st.IdStudent LIKE @s)";
                // The search text is wrapped in %, so it matches anywhere in the name or the
                // student number. A % or _ in the search text acts as a LIKE wildcard.
                command.Parameters.AddWithValue("@s", $"%{search}%");
            }

            // A NULL Docs counts as no documents, the same as in GetUndocumentedStatements.
            // docsFilter values other than nodocs and withdocs add no condition.
            if (docsFilter == "nodocs")
            {
                where += " AND (st.Docs IS NULL OR st.Docs = 0)";
            }
            else if (docsFilter == "withdocs")
            {
                where += " AND st.Docs = 1";
            }

            // The status CASE tests DateRefusal first, so a statement with both dates shows as
            // refused. The inner joins drop any statement whose student, section or event row is
            // missing.
            command.CommandText = $@"
            SELECT st.IdStatement,
                   st.IdStudent AS `№ студ. билета`,
                   std.FIO AS `Ф.И.О.`,
                   std.EducationalGroup AS `Группа`,
                   sec.Title AS `Раздел`,
                   ev.TitleEvent AS `Мероприятие`,
                   DATE_FORMAT(st.DateOfFiling,'%d.%m.%Y') AS `Дата подачи`,
                   CASE
                     WHEN st.DateRefusal IS NOT NULL THEN 'Отказ'
                     WHEN st.DateCancellation IS NOT NULL THEN 'Отмена'
                     ELSE 'На рассмотрении'
                   END AS `Статус`,
                   CASE WHEN st.Docs = 1 THEN 'Да' ELSE 'Нет' END AS `Документы`,
                   st.SumPoint AS `Баллы`
            FROM Statement st
            JOIN Student std ON st.IdStudent = std.StudentNumber
            JOIN Section sec ON st.IdSection = sec.IDSection
            JOIN Events ev  ON st.IdEvent   = ev.IdEvent
            {where}
            ORDER BY st.DateOfFiling DESC
            LIMIT 500";

            connection.Open();
            var result = new DataTable();
            using (var da = new MySqlDataAdapter(command)) da.Fill(result);
            return result;
        }
    }

    /// <summary>
    /// Gives the statement the current maximum IdStatement plus one, writes that id into s, inserts
    /// only the key fields and returns the id. The other columns keep their column defaults until
    /// UpdateStatementDetails writes them.
    /// </summary>
    public int CreateStatement(Statement s)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var maxIdCommand = connection.CreateCommand())
        using (var command = connection.CreateCommand())
        {
            connection.Open();

            // Creations take this named lock in turn, so no two read the same maximum. The
            // session goes back to the pool open, so the lock is released here, also on failure.
            using (var lockCommand = new MySqlCommand("SELECT GET_LOCK('RENVENIA.CreateStatement', 30)", connection))
                lockCommand.ExecuteScalar();
            try
            {
                // IFNULL makes the first id 1 when the table is empty; when the maximum is 41, the
                // new id is 42.
                maxIdCommand.CommandText = "SELECT IFNULL(MAX(IdStatement), 0) + 1 FROM Statement";
                var nextId = Convert.ToInt32(maxIdCommand.ExecuteScalar());
                s.IdStatement = nextId; // записываем обратно

                command.CommandText = @"
                        INSERT INTO Statement
                        (
                            IdStatement,
                            DateOfFiling,
                            IdStudent,
                            IdSection,
                            IdEvent,
                            IdEmployee
                        )
                        VALUES
                        (
                            @IdStatement,
                            @DateOfFiling,
                            @IdStudent,
                            @IdSection,
                            @IdEvent,
                            @IdEmployee
                        );";

                command.Parameters.AddWithValue("@IdStatement", s.IdStatement);
                command.Parameters.AddWithValue("@DateOfFiling", s.DateOfFiling);
                command.Parameters.AddWithValue("@IdStudent", s.IdStudent);
                command.Parameters.AddWithValue("@IdSection", s.IdSection);
                command.Parameters.AddWithValue("@IdEvent", s.IdEvent);
                command.Parameters.AddWithValue("@IdEmployee", s.IdEmployee);

                // Any database error is raised here, and the finally block below still releases
                // the lock.
                command.ExecuteNonQuery();

                return s.IdStatement;
            }
            finally
            {
                using var unlockCommand = new MySqlCommand("DO RELEASE_LOCK('RENVENIA.CreateStatement')", connection);
                unlockCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Writes the application's own columns, everything except its key fields and the refusal and
    /// cancellation dates. Null values are stored as NULL.
    /// </summary>
    public void UpdateStatementDetails(int statementId, bool socialGrant, int? idSocialCategory,
        decimal? moneyCategory, int? idCategorySocialWork, int? idSocialWork, decimal? averageScore,
        int sumPoint, string? comment, bool docs, bool reserve)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = @"
                    UPDATE Statement
                    SET SocialGrant = @socialGrant,
                        IDSocialCategory = @idSocialCategory,
                        MoneyCategory = @moneyCategory,
                        IDCategorySocialWork = @idCategorySocialWork,
                        IDSocialWork = @idSocialWork,
                        AverageScore = @averageScore,
                        SumPoint = @sumPoint,
                        Comment = @comment,
                        Docs = @docs,
                        Reserve = @reserve
                    WHERE IdStatement = @id";
            // Flags are sent as 1 or 0 and each nullable argument as DBNull when null, so passing
            // null clears that column. An id that matches no row updates nothing and raises no
            // error.
            command.Parameters.AddWithValue("@socialGrant", socialGrant ? 1 : 0);
            command.Parameters.AddWithValue("@idSocialCategory", (object?)idSocialCategory ?? DBNull.Value);
            command.Parameters.AddWithValue("@moneyCategory", (object?)moneyCategory ?? DBNull.Value);
            command.Parameters.AddWithValue("@idCategorySocialWork", (object?)idCategorySocialWork ?? DBNull.Value);
            command.Parameters.AddWithValue("@idSocialWork", (object?)idSocialWork ?? DBNull.Value);
            command.Parameters.AddWithValue("@averageScore", (object?)averageScore ?? DBNull.Value);
            command.Parameters.AddWithValue("@sumPoint", sumPoint);
            command.Parameters.AddWithValue("@comment", (object?)comment ?? DBNull.Value);
            command.Parameters.AddWithValue("@docs", docs ? 1 : 0);
            command.Parameters.AddWithValue("@reserve", reserve ? 1 : 0);
            command.Parameters.AddWithValue("@id", statementId);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Lists every event with its quota and its count of live applications, newest DateOfEvent
    /// first.
    /// </summary>
    public DataTable GetEventsForCompetition()
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
                    SELECT ev.IdEvent, ev.TitleEvent, ev.Quota,
                           COUNT(st.IdStatement) AS ПодалоЗаявлений
                    FROM Events ev
                    LEFT JOIN Statement st ON ev.IdEvent = st.IdEvent
                        AND st.DateRefusal IS NULL AND st.DateCancellation IS NULL
                    GROUP BY ev.IdEvent, ev.TitleEvent, ev.Quota
                    ORDER BY ev.DateOfEvent DESC";
            connection.Open();
            var dt = new DataTable();
            using (var da = new MySqlDataAdapter(command)) da.Fill(dt);
            return dt;
        }
    }

    /// <summary>
    /// Returns an event's applications ranked by SumPoint, highest first, the same order
    /// ApplyCompetitionResult uses. Cancelled applications are left out but refused ones stay, so
    /// an applied result stays visible with its refused status. An application with no social
    /// category shows a dash.
    /// </summary>
    public DataTable GetStatementsForEvent(int eventId)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
                    SELECT st.IdStatement,
                           std.FIO AS `Ф.И.О.`,
                           std.EducationalGroup AS `Группа`,
                           std.Faculty AS `Институт`,
                           st.SumPoint AS `Баллы`,
                           IFNULL(sc.Title,'—') AS `Соц. категория`,
                           CASE WHEN st.DateRefusal IS NOT NULL THEN 'Отказ'
                                WHEN st.DateCancellation IS NOT NULL THEN 'Отмена'
                                ELSE 'На рассмотрении' END AS `Статус`
                    FROM Statement st
                    JOIN Student std ON st.IdStudent = std.StudentNumber
                    LEFT JOIN SocialCategory sc ON st.IDSocialCategory = sc.ID
                    WHERE st.IdEvent = @ev
                      AND st.DateCancellation IS NULL
                    ORDER BY st.SumPoint DESC";
            command.Parameters.AddWithValue("@ev", eventId);
            connection.Open();
            var dt = new DataTable();
            using (var da = new MySqlDataAdapter(command)) da.Fill(dt);
            return dt;
        }
    }

    /// <summary>
    /// Ranks the event's live applications by SumPoint and walks them in that order. The first
    /// quota of them are left without a refusal, and every later one gets DateRefusal set to the
    /// current time. With quota 3 and five live applications, the top three stay and the fourth and
    /// fifth are refused; a quota of 0 or less refuses them all.
    /// </summary>
    public void ApplyCompetitionResult(int eventId, int quota)
    {
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();
            var ids = new List<int>();
            using (var sel = connection.CreateCommand())
            {
                // Refused and cancelled applications are not selected, so a run never reconsiders
                // an earlier refusal and counts only applications that are still live. Rows with
                // equal SumPoint have no fixed order among themselves, so the database decides
                // which of them falls at the quota boundary.
                sel.CommandText = @"SELECT IdStatement FROM Statement
                        WHERE IdEvent = @ev AND DateCancellation IS NULL AND DateRefusal IS NULL
                        ORDER BY SumPoint DESC";
                sel.Parameters.AddWithValue("@ev", eventId);
                using (var r = sel.ExecuteReader())
                    while (r.Read()) ids.Add(r.GetInt32(0));
            }

            // Each id is updated by its own command on the same open connection. This runs only
            // after the reader above is disposed, because one connection cannot run a command
            // while a reader is open.
            for (var i = 0; i < ids.Count; i++)
            {
                using (var cmd = connection.CreateCommand())
                {
                    // The extra DateRefusal IS NULL test in the else branch keeps an existing
                    // refusal date instead of overwriting it.
                    if (i < quota)
                        cmd.CommandText = "UPDATE Statement SET DateRefusal=NULL WHERE IdStatement=@id";
                    else
                        cmd.CommandText =
                            "UPDATE Statement SET DateRefusal=NOW() WHERE IdStatement=@id AND DateRefusal IS NULL";
                    cmd.Parameters.AddWithValue("@id", ids[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Deletes the statement by id. An id with no row deletes nothing and raises no error.
    /// </summary>
    public void DeleteStatement(int statementId)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = "DELETE FROM Statement WHERE IdStatement = @id";
            command.Parameters.AddWithValue("@id", statementId);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Lists live applications (no refusal, no cancellation) whose documents are not received; a
    /// NULL Docs counts as not received. IdStatement keeps its raw name so callers can find the
    /// row's key; the other aliases are the headers shown to the user, without dots, since the
    /// grid's generated columns read a dot as a property path.
    /// </summary>
    public DataTable GetUndocumentedStatements()
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            // Section and event are left-joined, so an application whose section or event row is
            // missing still appears with an empty title. The student join is inner.
            command.CommandText = @"
                    SELECT st.IdStatement,
                           st.IdStudent AS `№ билета`,
                           std.FIO AS `ФИО`,
                           std.EducationalGroup AS `Группа`,
                           std.Faculty AS `Институт`,
                           sec.Title AS `Раздел`,
                           ev.TitleEvent AS `Мероприятие`,
                           DATE_FORMAT(st.DateOfFiling,'%d.%m.%Y') AS `Дата подачи`
                    FROM Statement st
                    JOIN Student std ON st.IdStudent = std.StudentNumber
                    LEFT JOIN Section sec ON st.IdSection = sec.IDSection
                    LEFT JOIN Events ev   ON st.IdEvent   = ev.IdEvent
                    WHERE st.DateRefusal IS NULL AND st.DateCancellation IS NULL
                      AND (st.Docs IS NULL OR st.Docs = 0)
                    ORDER BY st.DateOfFiling DESC";
            connection.Open();
            var dt = new DataTable();
            using (var da = new MySqlDataAdapter(command)) da.Fill(dt);
            return dt;
        }
    }

    /// <summary>
    /// Marks the application's documents as received (Docs = 1). A missing id does nothing.
    /// </summary>
    public void MarkDocsReceived(int statementId)
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = "UPDATE Statement SET Docs = 1 WHERE IdStatement = @id";
            command.Parameters.AddWithValue("@id", statementId);
            command.ExecuteNonQuery();
        }
    }
}
