/*
 * Loads every SocialWork row, sorted by title, into SocialWork objects over a connection opened
 * and closed within the call.
 */
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlSocialWorkRepository
{
    private readonly string _connectionString;

    public MySqlSocialWorkRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    public List<SocialWork> GetAllSocialWorks()
    {
        var result = new List<SocialWork>();
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            // IFNULL turns a NULL Comment into an empty string, so the GetString(3) read below
            // never meets a NULL. The other columns are read without a NULL check, so they must
            // hold values.
            command.CommandText = @"
                    SELECT ID, Title, Point, IFNULL(Comment,''), IDCat, OldSocialWork
                    FROM SocialWork
                    ORDER BY Title";
            command.Connection.Open();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    result.Add(new SocialWork
                    {
                        ID = reader.GetInt32(0),
                        Title = reader.GetString(1),
                        Point = reader.GetInt32(2),
                        Comment = reader.GetString(3),
                        IDCat = reader.GetInt32(4),
                        OldSocialWork = reader.GetBoolean(5)
                    });
        }

        return result;
    }
}
