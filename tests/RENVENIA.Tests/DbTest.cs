/*
 * Every test file here gets the data, MySQL client and application namespaces through these global
 * usings. The assembly attribute runs tests one at a time because they all share one database.
 * xUnit builds a new test-class instance for each test, so the constructor below drops and
 * recreates every schema table before each test body. The static helpers then insert rows through
 * parameterized commands and read result columns back as text for assertions.
 */
global using System.Data;
global using MySql.Data.MySqlClient;
global using RENVENIA.Data;
global using RENVENIA.Models;
global using RENVENIA.Services;
using System.Text.RegularExpressions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENVENIA.Tests;

/// <summary>
/// Base of the database tests: every test starts on the tables of db/schema.sql, created anew,
/// with only the seeded head administrator in them.
/// </summary>
public abstract class DbTest
{
    /// <summary>
    /// RENVENIA_TEST_CS overrides this local default when it is set. SshTunnelTests also reads this
    /// string to learn the database port.
    /// </summary>
    internal static readonly string Cs = Environment.GetEnvironmentVariable("RENVENIA_TEST_CS")
        ?? "Server=127.0.0.1;Port=3306;Database=renvenia_test;Uid=renvenia;Pwd=renvenia;CharSet=utf8mb4";

    /// <summary>
    /// schema.sql is read from the test output directory, so the build must copy it there. It is
    /// read once per run, as a static.
    /// </summary>
    private static readonly string Schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));

    /// <summary>
    /// The regex collects each name after "CREATE TABLE" in schema order, and one DROP TABLE IF
    /// EXISTS covering all of them is put in front of the whole schema. For example, tables Student
    /// and Section give "DROP TABLE IF EXISTS Student, Section;" followed by the schema text, and
    /// all of it runs as one batch.
    /// </summary>
    private static readonly string Reset =
        $"DROP TABLE IF EXISTS {string.Join(", ", Regex.Matches(Schema, @"CREATE TABLE (\w+)").Select(m => m.Groups[1].Value))};\n{Schema}";

    /// <summary>
    /// This is captured once when the class is first used, so all tests in a run share the same
    /// moment. Tests use it where the exact time is not checked.
    /// </summary>
    protected static readonly DateTime Now = DateTime.Now;

    /// <summary>
    /// The reset runs before every test, so no rows carry over from an earlier test.
    /// </summary>
    protected DbTest() => Exec(Reset);

    /// <summary>
    /// Each call opens its own connection and disposes it along with the command. Each value pairs
    /// a parameter name with its value.
    /// </summary>
    protected static void Exec(string sql, params (string Name, object? Value)[] values)
    {
        using var conn = new MySqlConnection(Cs);
        using var cmd = new MySqlCommand(sql, conn);
        // A null value is sent as DBNull, so the column is stored as SQL NULL rather than the
        // parameter being left without a value.
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        conn.Open();
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Group and faculty default to empty strings, but phone defaults to null and is stored as
    /// NULL.
    /// </summary>
    protected static void AddStudent(string number, string fio, string group = "", string faculty = "", string? phone = null)
        => Exec("INSERT INTO Student (StudentNumber, FIO, EducationalGroup, Faculty, Phone) VALUES (@n, @f, @g, @fac, @p)",
            ("@n", number), ("@f", fio), ("@g", group), ("@fac", faculty), ("@p", phone));

    protected static void AddSection(int id, string title)
        => Exec("INSERT INTO Section (IDSection, Title) VALUES (@id, @t)", ("@id", id), ("@t", title));

    /// <summary>
    /// By default an event goes into section 1 with a quota of 0.
    /// </summary>
    protected static void AddEvent(int id, string title, DateTime date, int section = 1, int quota = 0)
        => Exec("INSERT INTO Events (IdEvent, TitleEvent, DateOfEvent, IDSection, Quota) VALUES (@id, @t, @d, @s, @q)",
            ("@id", id), ("@t", title), ("@d", date), ("@s", section), ("@q", quota));

    /// <summary>A statement in section 1, filed by the administrator.</summary>
    protected static void AddStatement(int id, string student, DateTime filed, int ev = 1, int points = 0,
        bool docs = false, DateTime? refused = null, DateTime? cancelled = null)
        => Exec(@"INSERT INTO Statement (IdStatement, DateOfFiling, IdStudent, IdSection, IdEvent, IdEmployee,
                      SumPoint, Docs, DateRefusal, DateCancellation)
                  VALUES (@id, @d, @s, 1, @ev, 1, @p, @docs, @r, @c)",
            ("@id", id), ("@d", filed), ("@s", student), ("@ev", ev), ("@p", points), ("@docs", docs),
            ("@r", refused), ("@c", cancelled));

    /// <summary>One column of a result, as text, in row order.</summary>
    protected static string[] Col(DataTable table, string column)
        => table.Rows.Cast<DataRow>().Select(r => r[column].ToString()!).ToArray();
}
