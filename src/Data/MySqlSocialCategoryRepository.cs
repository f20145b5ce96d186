using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

/// <summary>
/// Gives read access to social categories. A hidden category is returned only when asked for by id.
/// </summary>
public class MySqlSocialCategoryRepository
{
    private readonly string _connectionString;

    public MySqlSocialCategoryRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Only rows with Visible = 1 are returned, and the row keepId names even when it is hidden, so
    /// that a statement being edited keeps its category. They are sorted by Priority first and then
    /// by Title, so categories with equal priority appear alphabetically.
    /// </summary>
    public List<SocialCategory> GetVisibleCategories(int? keepId = null)
    {
        var result = new List<SocialCategory>();
        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
                    SELECT ID, Title, FullTitle, Priority, Point, Money,
                           OldCategory, Visible
                    FROM SocialCategory
                    WHERE Visible = 1 OR ID = @keepId
                    ORDER BY Priority, Title";
            command.Parameters.AddWithValue("@keepId", (object?)keepId ?? DBNull.Value);
            command.Connection.Open();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    result.Add(new SocialCategory
                    {
                        ID = reader.GetInt32(0),
                        Title = reader.GetString(1),
                        FullTitle = reader.GetString(2),
                        Priority = reader.GetInt16(3),
                        Point = reader.GetInt16(4),
                        Money = reader.IsDBNull(5) ? null : reader.GetDecimal(5),
                        OldCategory = reader.GetBoolean(6),
                        Visible = reader.GetBoolean(7)
                    });
        }

        return result;
    }
}
