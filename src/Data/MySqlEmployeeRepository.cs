/*
 * Reads and writes employee records in the Employees table for sign-in lookups and staff
 * administration. The three single-row and list readers select the same twelve columns and map
 * them by position into Employee objects. The SELECT order and the index-based mapping must
 * therefore change together. The management methods list, create, edit and deactivate or restore
 * employees. A stored password is written either as PasswordHasher's hash at creation, or as
 * whatever value the caller passes to UpdatePassword. Every method opens and disposes its own
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using RENVENIA.Models;
using RENVENIA.Services;

namespace RENVENIA.Data;

public class MySqlEmployeeRepository : IEmployeeRepository
{
    private readonly string _connectionString;

    public MySqlEmployeeRepository(string connectionString)
        => _connectionString = connectionString;

    public List<Employee> GetActiveEmployees()
    {
        var list = new List<Employee>();

        // Only employees with Dismissed = 0 are returned, sorted by short name.
        const string sql = @"
                    SELECT IDEmployee, FIO, FIOFull, LevelOfAccess,
                           PasswordOfEmployee, DateOfRegistration,
                           DateTimeLogin, Dismissed, Faculty,
                           BarCode, SetMark, Hostel
                    FROM Employees
                    WHERE Dismissed = 0
                    ORDER BY FIO";

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        conn.Open();

        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // Columns are read by index in SELECT order. DateTimeLogin is the only column checked
            // for NULL, so it is the only one mapped to a nullable value.
            list.Add(new Employee
            {
                IdEmployee           = r.GetInt32(0),
                Fio                  = r.GetString(1),
                FioFull              = r.GetString(2),
                LevelOfAccess        = r.GetInt16(3),
                PasswordOfEmployee   = r.GetString(4),
                DateOfRegistration   = r.GetDateTime(5),
                DateTimeLogin        = r.IsDBNull(6) ? null : r.GetDateTime(6),
                Dismissed            = r.GetBoolean(7),
                Faculty              = r.GetString(8),
                BarCode              = r.GetString(9),
                SetMark              = r.GetBoolean(10),
                Hostel               = r.GetBoolean(11)
            });
        }
        return list;
    }

    /// <summary>
    /// The value is written as given, so the caller must pass an already hashed password. An
    /// unknown id updates no rows and raises no error.
    /// </summary>
    public void UpdatePassword(int idEmployee, string hashedPassword)
    {
        const string sql = "UPDATE Employees SET PasswordOfEmployee = @pwd WHERE IDEmployee = @id";

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@pwd", hashedPassword);
        cmd.Parameters.AddWithValue("@id",  idEmployee);
        conn.Open();
        cmd.ExecuteNonQuery();
    }
    public Employee? GetByFio(string fio)
    {
        // Matches the short name exactly and includes dismissed employees, unlike
        // GetActiveEmployees. With no ORDER BY, LIMIT 1 returns whichever matching row MySQL
        // yields first when several employees share a name.
        const string sql = @"
                    SELECT IDEmployee, FIO, FIOFull, LevelOfAccess,
                           PasswordOfEmployee, DateOfRegistration,
                           DateTimeLogin, Dismissed, Faculty,
                           BarCode, SetMark, Hostel
                    FROM Employees
                    WHERE FIO = @fio
                    LIMIT 1";

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@fio", fio);
        conn.Open();

        using var r = cmd.ExecuteReader();
        // No matching row gives null instead of an exception.
        if (!r.Read()) return null;

        return new Employee
        {
            IdEmployee         = r.GetInt32(0),
            Fio                = r.GetString(1),
            FioFull            = r.GetString(2),
            LevelOfAccess      = r.GetInt16(3),
            PasswordOfEmployee = r.GetString(4),
            DateOfRegistration = r.GetDateTime(5),
            DateTimeLogin      = r.IsDBNull(6) ? null : r.GetDateTime(6),
            Dismissed          = r.GetBoolean(7),
            Faculty            = r.GetString(8),
            BarCode            = r.GetString(9),
            SetMark            = r.GetBoolean(10),
            Hostel             = r.GetBoolean(11)
        };
    }

    /// <summary>
    /// Looks up by primary key and returns dismissed employees as well. The result is null when the
    /// id does not exist.
    /// </summary>
    public Employee? GetById(int idEmployee)
    {
        const string sql = @"SELECT IDEmployee, FIO, FIOFull, LevelOfAccess,
                       PasswordOfEmployee, DateOfRegistration, DateTimeLogin,
                       Dismissed, Faculty, BarCode, SetMark, Hostel
                    FROM Employees WHERE IDEmployee = @id LIMIT 1";
        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@id", idEmployee);
        conn.Open();
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return null;
        return new Employee
        {
            IdEmployee         = r.GetInt32(0),
            Fio                = r.GetString(1),
            FioFull            = r.GetString(2),
            LevelOfAccess      = r.GetInt16(3),
            PasswordOfEmployee = r.GetString(4),
            DateOfRegistration = r.GetDateTime(5),
            DateTimeLogin      = r.IsDBNull(6) ? null : r.GetDateTime(6),
            Dismissed          = r.GetBoolean(7),
            Faculty            = r.GetString(8),
            BarCode            = r.GetString(9),
            SetMark            = r.GetBoolean(10),
            Hostel             = r.GetBoolean(11)
        };
    }

    // ─── Управление сотрудниками ───────────────────────────────────────────

    public System.Data.DataTable GetAllEmployees(bool includeDismissed = false)
    {
        // The filter is fixed text chosen by the flag, so the SQL changes only between these two
        // forms.
        string where = includeDismissed ? "" : " WHERE e.Dismissed = 0";
        // Access levels 1 to 5 are turned into role names, and any other level shows as 'Уровень
        // N'. Active employees sort first (Dismissed 0 before 1), then by ascending level, then by
        // name.
        string sql = @"
                    SELECT e.IDEmployee,
                           e.FIO AS `ФИО`,
                           e.FIOFull AS `Полное ФИО`,
                           e.Faculty AS `Факультет`,
                           CASE e.LevelOfAccess
                               WHEN 1 THEN 'Главный администратор'
                               WHEN 2 THEN 'Администратор'
                               WHEN 3 THEN 'Председатель комиссии'
                               WHEN 4 THEN 'Председатель профбюро'
                               WHEN 5 THEN 'Активист'
                               ELSE CONCAT('Уровень ', e.LevelOfAccess) END AS `Роль`,
                           DATE_FORMAT(e.DateOfRegistration,'%d.%m.%Y') AS `Дата регистрации`,
                           CASE WHEN e.Dismissed = 1 THEN 'Деактивирован' ELSE 'Активен' END AS `Статус`
                    FROM Employees e" + where +
                    " ORDER BY e.Dismissed, e.LevelOfAccess, e.FIO";

        using var conn = new MySql.Data.MySqlClient.MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        conn.Open();
        var dt = new DataTable();
        using var da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);
        da.Fill(dt);
        return dt;
    }

    /// <summary>
    /// Inserts a new active employee and returns the id it was given. FioFull and Faculty fall back
    /// to empty strings when null. BarCode is set empty, SetMark and Hostel are set to 0, and the
    /// registration time comes from the server.
    /// </summary>
    public int CreateEmployee(Employee emp, string plainPassword)
    {
        using var conn = new MySql.Data.MySqlClient.MySqlConnection(_connectionString);
        conn.Open();
        int newId;
        using (var cmdId = conn.CreateCommand())
        {
            // The new id is the current maximum plus one, or 1 on an empty table because of
            // IFNULL. For example, existing ids 1, 2 and 7 give 8. Both commands run on the same
            // open connection.
            cmdId.CommandText = "SELECT IFNULL(MAX(IDEmployee), 0) + 1 FROM Employees";
            newId = Convert.ToInt32(cmdId.ExecuteScalar());
        }
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = @"INSERT INTO Employees
                        (IDEmployee, FIO, FIOFull, LevelOfAccess, PasswordOfEmployee,
                         DateOfRegistration, Dismissed, Faculty, BarCode, SetMark, Hostel)
                        VALUES
                        (@id, @fio, @fioFull, @level, @pwd, NOW(), 0, @faculty, '', 0, 0)";
            cmd.Parameters.AddWithValue("@id",      newId);
            cmd.Parameters.AddWithValue("@fio",     emp.Fio);
            cmd.Parameters.AddWithValue("@fioFull", emp.FioFull ?? "");
            cmd.Parameters.AddWithValue("@level",   emp.LevelOfAccess);
            // The plain password is hashed here, so only the hash reaches the table.
            cmd.Parameters.AddWithValue("@pwd",     RENVENIA.Services.PasswordHasher.Hash(plainPassword));
            cmd.Parameters.AddWithValue("@faculty", emp.Faculty ?? "");
            cmd.ExecuteNonQuery();
        }
        return newId;
    }

    /// <summary>
    /// Changes only the short name, full name, access level and faculty. The password, dismissal
    /// flag and other columns are left untouched. Null FioFull or Faculty is written as an empty
    /// string.
    /// </summary>
    public void UpdateEmployee(Employee emp)
    {
        using var conn = new MySql.Data.MySqlClient.MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = @"UPDATE Employees
                    SET FIO=@fio, FIOFull=@fioFull, LevelOfAccess=@level, Faculty=@faculty
                    WHERE IDEmployee=@id";
        cmd.Parameters.AddWithValue("@fio",     emp.Fio);
        cmd.Parameters.AddWithValue("@fioFull", emp.FioFull ?? "");
        cmd.Parameters.AddWithValue("@level",   emp.LevelOfAccess);
        cmd.Parameters.AddWithValue("@faculty", emp.Faculty ?? "");
        cmd.Parameters.AddWithValue("@id",      emp.IdEmployee);
        conn.Open();
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Stores the flag as 1 or 0. The same method deactivates and restores an employee, and
    /// GetActiveEmployees and GetAllEmployees filter on the result.
    /// </summary>
    public void SetDismissed(int idEmployee, bool dismissed)
    {
        using var conn = new MySql.Data.MySqlClient.MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = "UPDATE Employees SET Dismissed=@d WHERE IDEmployee=@id";
        cmd.Parameters.AddWithValue("@d",  dismissed ? 1 : 0);
        cmd.Parameters.AddWithValue("@id", idEmployee);
        conn.Open();
        cmd.ExecuteNonQuery();
    }
}
