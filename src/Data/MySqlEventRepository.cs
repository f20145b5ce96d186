/*
 * Loads the events that belong to one section from the Events table, latest event date first. Each
 * row is mapped by column position into an Event object. Every call opens and disposes its own
 * connection, and a section with no events yields an empty list.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using RENVENIA.Models;

namespace RENVENIA.Data;

public class MySqlEventRepository
{
    private readonly string _connectionString;

    public MySqlEventRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    public List<Event> GetEventsBySection(int idSection)
    {
        const string sql = @"
                    SELECT IdEvent, TitleEvent, DateOfEvent, IDSection, NumberOfPlaces
                    FROM Events
                    WHERE IDSection = @section
                    ORDER BY DateOfEvent DESC";

        var list = new List<Event>();

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@section", idSection);
        conn.Open();

        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // The indexes follow the SELECT column order, and every column is read as a non-null
            // value.
            list.Add(new Event
            {
                IdEvent        = r.GetInt32(0),
                TitleEvent     = r.GetString(1),
                DateOfEvent    = r.GetDateTime(2),
                IDSection      = r.GetInt32(3),
                NumberOfPlaces = r.GetInt32(4)
            });
        }

        return list;
    }
}
