/*
 * Reads the Section table into Section objects holding each row's id and title, ordered by
 * IDSection.
 */
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlSectionRepository
{
    private readonly string _connectionString;

    public MySqlSectionRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Opens a fresh connection for each call and reads by column ordinal, so the select list must
    /// keep IDSection first and Title second. An empty table gives an empty list.
    /// </summary>
    public List<Section> GetAllSections()
    {
        var result = new List<Section>();

        using (var connection = new MySqlConnection(_connectionString))
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"SELECT IDSection, Title FROM Section ORDER BY IDSection";

            connection.Open();

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new Section
                    {
                        IDSection = reader.GetInt32(0),
                        Title = reader.GetString(1)
                    });
                }
            }
        }

        return result;
    }
}
