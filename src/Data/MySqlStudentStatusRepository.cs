/*
 * Maintains the StudentStatus lookup table, where each row is a title that belongs to a status
 * type and has a sort position. StudentStatusItem carries one row. GetAll returns every row
 * grouped by type, GetTitles returns only the titles of one type, and Save and Delete change rows
 * by Id. Every call opens and closes its own connection.
 */
using MySql.Data.MySqlClient;

namespace RENVENIA.Data;

/// <summary>
/// Holds one StudentStatus row. Id selects the row for Save and Delete, and Save does not use it
/// when inserting.
/// </summary>
public class StudentStatusItem
{
    public int Id { get; set; }
    public string StatusType { get; set; } = "";
    public string Title { get; set; } = "";
    public int SortOrder { get; set; }
}

public class MySqlStudentStatusRepository
{
    private readonly string _connectionString;

    public MySqlStudentStatusRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Returns every status row ordered by type, then SortOrder, then title, so the rows of one
    /// type come together.
    /// </summary>
    public List<StudentStatusItem> GetAll()
    {
        var result = new List<StudentStatusItem>();
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    "SELECT Id, StatusType, Title, SortOrder FROM StudentStatus ORDER BY StatusType, SortOrder, Title";
                using (var r = command.ExecuteReader())
                {
                    while (r.Read())
                        result.Add(new StudentStatusItem
                        {
                            Id = r.GetInt32(0),
                            StatusType = r.GetString(1),
                            Title = r.GetString(2),
                            SortOrder = r.GetInt32(3)
                        });
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the titles of one status type ordered by SortOrder, then alphabetically. An unknown
    /// type gives an empty list.
    /// </summary>
    public List<string> GetTitles(string statusType)
    {
        var result = new List<string>();
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    "SELECT Title FROM StudentStatus WHERE StatusType=@t ORDER BY SortOrder, Title";
                command.Parameters.AddWithValue("@t", statusType);
                using (var r = command.ExecuteReader())
                {
                    while (r.Read()) result.Add(r.GetString(0));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Updates the row whose Id equals item.Id when one exists and inserts a new row otherwise. The
    /// insert does not set Id, so a new item, for example one with Id 0, gets whatever Id the
    /// column assigns, and item.Id is not changed to it.
    /// </summary>
    public void Save(StudentStatusItem item)
    {
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();
            long count;
            using (var check = connection.CreateCommand())
            {
                check.CommandText = "SELECT COUNT(*) FROM StudentStatus WHERE Id=@id";
                check.Parameters.AddWithValue("@id", item.Id);
                count = (long)check.ExecuteScalar();
            }

            using var command = connection.CreateCommand();
            if (count > 0)
                command.CommandText =
                    "UPDATE StudentStatus SET StatusType=@t, Title=@title, SortOrder=@s WHERE Id=@id";
            else
                command.CommandText =
                    "INSERT INTO StudentStatus (StatusType, Title, SortOrder) VALUES (@t, @title, @s)";
            command.Parameters.AddWithValue("@t", item.StatusType);
            command.Parameters.AddWithValue("@title", item.Title);
            command.Parameters.AddWithValue("@s", item.SortOrder);
            command.Parameters.AddWithValue("@id", item.Id);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Deletes by Id. A missing Id changes nothing.
    /// </summary>
    public void Delete(int id)
    {
        using (var connection = new MySqlConnection(_connectionString))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM StudentStatus WHERE Id=@id";
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
        }
    }
}
