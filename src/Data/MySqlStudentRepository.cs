/*
 * Reads, searches and inserts rows of the Student table and reports the table's latest UpdatedAt.
 * Both readers select the same nineteen columns in the same order and pass each row to
 * ReadStudent, which maps them by ordinal. The two select lists and ReadStudent must therefore
 * change together. AddStudent checks for an existing StudentNumber before inserting, and each
 * method uses its own connection only for the length of the call.
 */
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlStudentRepository
{
    private readonly string _connectionString;

    public MySqlStudentRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Returns all students sorted by FIO. An empty table gives an empty list.
    /// </summary>
    public List<Student> GetAllStudents()
    {
        var result = new List<Student>();

        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
                    SELECT StudentNumber, FIO, DateOfEntry, EducationalGroup,
                           AcademicStatus, FinancialStatus, Faculty, Phone,
                           BankAccountNumber, StudentPaid, StudentMustPay,
                           GenitiveFIO, PassportSeries, PassportID,
                           PassportIssuingBy, Registration,
                           PassportIssuingDate, DateOfBirth, Bank
                    FROM Student
                    ORDER BY FIO";
            connection.Open();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) result.Add(ReadStudent(reader));
            }
        }

        return result;
    }

    /// <summary>
    /// Each non-blank argument adds one AND condition, so blank arguments set no limit and
    /// all-blank arguments return every student. Faculty must match exactly, while the other fields
    /// match as substrings: a phone of 123 finds any number containing 123.
    /// </summary>
    public List<Student> SearchStudents(string studentNumber, string fio,
        string @group, string faculty, string phone)
    {
        var result = new List<Student>();

        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            // Only fixed condition text is appended to the query, and every user value goes in as
            // a parameter.
            var where = "WHERE 1=1";
            if (!string.IsNullOrWhiteSpace(studentNumber))
            {
                where += " AND StudentNumber LIKE @studentNumber";
                command.Parameters.AddWithValue("@studentNumber", $"%{studentNumber}%");
            }

            if (!string.IsNullOrWhiteSpace(fio))
            {
                where += " AND FIO LIKE @fio";
                command.Parameters.AddWithValue("@fio", $"%{fio}%");
            }

            if (!string.IsNullOrWhiteSpace(group))
            {
                where += " AND EducationalGroup LIKE @group";
                command.Parameters.AddWithValue("@group", $"%{group}%");
            }

            if (!string.IsNullOrWhiteSpace(faculty))
            {
                where += " AND Faculty = @faculty";
                command.Parameters.AddWithValue("@faculty", faculty);
            }

            if (!string.IsNullOrWhiteSpace(phone))
            {
                where += " AND Phone LIKE @phone";
                command.Parameters.AddWithValue("@phone", $"%{phone}%");
            }

            // The WHERE text is spliced between FROM and ORDER BY, and the order of its conditions
            // does not change the result.
            command.CommandText = @"
                    SELECT StudentNumber, FIO, DateOfEntry, EducationalGroup,
                           AcademicStatus, FinancialStatus, Faculty, Phone,
                           BankAccountNumber, StudentPaid, StudentMustPay,
                           GenitiveFIO, PassportSeries, PassportID,
                           PassportIssuingBy, Registration,
                           PassportIssuingDate, DateOfBirth, Bank
                    FROM Student
                    " + where + @"
                    ORDER BY FIO";
            connection.Open();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(ReadStudent(reader));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Inserts a new student and returns true. Returns false, inserting nothing, when a student
    /// with the same StudentNumber already exists. Empty values of NULL-able columns are stored as
    /// NULL; UpdatedAt is left to its default.
    /// </summary>
    public bool AddStudent(Student s)
    {
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();

            using (var check = connection.CreateCommand())
            {
                check.CommandText = "SELECT COUNT(*) FROM Student WHERE StudentNumber = @studentNumber";
                check.Parameters.AddWithValue("@studentNumber", s.StudentNumber);
                // Convert.ToInt64 accepts the COUNT(*) result whatever integer type the driver
                // returns. Any count above zero ends the call before the insert.
                if (Convert.ToInt64(check.ExecuteScalar()) > 0) return false;
            }

            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                    INSERT INTO Student
                    (
                        StudentNumber, FIO, GenitiveFIO, DateOfEntry, EducationalGroup,
                        AcademicStatus, FinancialStatus, Faculty, Phone,
                        BankAccountNumber, Bank, PassportSeries, PassportID,
                        PassportIssuingBy, Registration, PassportIssuingDate,
                        DateOfBirth, StudentPaid, StudentMustPay
                    )
                    VALUES
                    (
                        @studentNumber, @fio, @genitiveFio, @dateOfEntry, @group,
                        @academicStatus, @financialStatus, @faculty, @phone,
                        @bankAccountNumber, @bank, @passportSeries, @passportId,
                        @passportIssuingBy, @registration, @passportIssuingDate,
                        @dateOfBirth, @studentPaid, @studentMustPay
                    )";
                command.Parameters.AddWithValue("@studentNumber", s.StudentNumber);
                // Text columns sent through ?? "" store an empty string instead of NULL when the
                // value is null. Columns sent through NullIfEmpty store NULL for null or empty,
                // and unset dates are stored as NULL.
                command.Parameters.AddWithValue("@fio", s.Fio ?? "");
                command.Parameters.AddWithValue("@genitiveFio", s.GenitiveFio ?? "");
                command.Parameters.AddWithValue("@dateOfEntry", (object?)s.DateOfEntry ?? DBNull.Value);
                command.Parameters.AddWithValue("@group", s.EducationalGroup ?? "");
                command.Parameters.AddWithValue("@academicStatus", NullIfEmpty(s.AcademicStatus));
                command.Parameters.AddWithValue("@financialStatus", NullIfEmpty(s.FinancialStatus));
                command.Parameters.AddWithValue("@faculty", s.Faculty ?? "");
                command.Parameters.AddWithValue("@phone", NullIfEmpty(s.Phone));
                command.Parameters.AddWithValue("@bankAccountNumber", NullIfEmpty(s.BankAccountNumber));
                command.Parameters.AddWithValue("@bank", NullIfEmpty(s.Bank));
                command.Parameters.AddWithValue("@passportSeries", NullIfEmpty(s.PassportSeries));
                command.Parameters.AddWithValue("@passportId", NullIfEmpty(s.PassportId));
                command.Parameters.AddWithValue("@passportIssuingBy", s.PassportIssuingBy ?? "");
                command.Parameters.AddWithValue("@registration", s.Registration ?? "");
                command.Parameters.AddWithValue("@passportIssuingDate", (object?)s.PassportIssuingDate ?? DBNull.Value);
                command.Parameters.AddWithValue("@dateOfBirth", (object?)s.DateOfBirth ?? DBNull.Value);
                // StudentPaid and StudentMustPay are sent as given and are read back with
                // GetInt32.
                command.Parameters.AddWithValue("@studentPaid", s.StudentPaid);
                command.Parameters.AddWithValue("@studentMustPay", s.StudentMustPay);
                command.ExecuteNonQuery();
            }
        }

        return true;
    }

    /// <summary>
    /// Maps null and the empty string to DBNull.Value and passes any other string unchanged, so a
    /// string of spaces is stored as spaces.
    /// </summary>
    private static object NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? DBNull.Value : value;

    /// <summary>
    /// Returns the latest UpdatedAt across all students, or null when the table is empty or every
    /// UpdatedAt is NULL, because MAX then yields NULL.
    /// </summary>
    public DateTime? GetMaxUpdatedAt()
    {
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT MAX(UpdatedAt) FROM Student";
            connection.Open();
            var result = command.ExecuteScalar();
            return result is DBNull or null ? null : Convert.ToDateTime(result);
        }
    }

    /// <summary>
    /// Maps a reader row by ordinal, in the column order of the select lists above. Columns checked
    /// with IsDBNull may be NULL and come back as null, except Bank, which comes back as an empty
    /// string. The remaining columns are read directly and must not be NULL.
    /// </summary>
    private Student ReadStudent(MySqlDataReader reader)
    {
        return new Student
        {
            StudentNumber = reader.GetString(0),
            Fio = reader.GetString(1),
            DateOfEntry = reader.IsDBNull(2) ? null : reader.GetDateTime(2),
            EducationalGroup = reader.GetString(3),
            AcademicStatus = reader.IsDBNull(4) ? null : reader.GetString(4),
            FinancialStatus = reader.IsDBNull(5) ? null : reader.GetString(5),
            Faculty = reader.GetString(6),
            Phone = reader.IsDBNull(7) ? null : reader.GetString(7),
            BankAccountNumber = reader.IsDBNull(8) ? null : reader.GetString(8),
            StudentPaid = reader.GetInt32(9),
            StudentMustPay = reader.GetInt32(10),
            GenitiveFio = reader.GetString(11),
            PassportSeries = reader.IsDBNull(12) ? null : reader.GetString(12),
            PassportId = reader.IsDBNull(13) ? null : reader.GetString(13),
            PassportIssuingBy = reader.GetString(14),
            Registration = reader.GetString(15),
            PassportIssuingDate = reader.IsDBNull(16) ? null : reader.GetDateTime(16),
            DateOfBirth = reader.IsDBNull(17) ? null : reader.GetDateTime(17),
            Bank = reader.IsDBNull(18) ? "" : reader.GetString(18)
        };
    }
}
