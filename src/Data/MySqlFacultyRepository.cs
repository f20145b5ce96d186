/*
 * Returns every faculty title from the Faculty table in alphabetical order. Each result is a
 * Faculty object with only Title set, and each call opens and disposes its own connection.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlFacultyRepository
{
    private readonly string _connectionString;

    public MySqlFacultyRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    public List<Faculty> GetAllFaculties()
    {
        const string sql = "SELECT Title FROM Faculty ORDER BY Title";

        var list = new List<Faculty>();

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        conn.Open();

        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // Only the title is selected, so other Faculty members keep their defaults.
            list.Add(new Faculty { Title = r.GetString(0) });
        }

        return list;
    }
}
