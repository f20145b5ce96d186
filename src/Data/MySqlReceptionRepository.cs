/*
 * Stores and reads the employees' reception schedule in ReceptionHours, keyed by week type,
 * weekday and half-hour start time. The static Slots table is the only link between a slot index
 * used by callers and the TIME value stored in the database. The readers turn each row's time back
 * into an index through Slots and fill a grid indexed [day 1–5, slot], each cell holding the names
 * or ids found there. SetSlot replaces one cell by deleting its rows and inserting up to two
 * employees.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace RENVENIA.Data;

/// <summary>Расписание приёма сотрудников. Нечётная/чётная неделя + слоты 30 мин.</summary>
public class MySqlReceptionRepository
{
    private readonly string _connectionString;

    /// Слоты приёма: 11:00–16:00 с шагом 30 мин (10 слотов)
    public static readonly TimeSpan[] Slots;

    /// <summary>
    /// The loop starts at 11:00 and stops before 16:00 in 30-minute steps, giving ten starts from
    /// 11:00 to 15:30. The last slot ends at 16:00.
    /// </summary>
    static MySqlReceptionRepository()
    {
        var list = new List<TimeSpan>();
        for (var t = new TimeSpan(11, 0, 0); t < new TimeSpan(16, 0, 0); t += TimeSpan.FromMinutes(30))
            list.Add(t);
        Slots = list.ToArray();
    }

    /// Метка слота: 11:00–11:30
    public static string SlotLabel(int i)
    {
        // The index must be 0 to 9, or Slots throws. For example, i = 3 gives start 12:30, end
        // 13:00 and the label "12:30–13:00". Minutes are padded to two digits and hours are not.
        var s = Slots[i];
        var e = s + TimeSpan.FromMinutes(30);
        return string.Format("{0}:{1:00}–{2}:{3:00}", s.Hours, s.Minutes, e.Hours, e.Minutes);
    }

    public MySqlReceptionRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    // ── Чтение ────────────────────────────────────────────────────────────────

    /// <returns>[dayOfWeek 1-5, slotIndex 0-9][] = список имён</returns>
    public string[,][] GetSchedule(int weekType)
    {
        var result = InitJagged<string>();

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        // The join drops rows whose employee no longer exists. Because of the ORDER BY on FIO, the
        // names inside each cell come out alphabetical, since Append keeps read order.
        cmd.CommandText = @"
                    SELECT rh.DayOfWeek, rh.TimeSlot, e.FIO
                    FROM ReceptionHours rh
                    JOIN Employees e ON rh.EmployeeId = e.IDEmployee
                    WHERE rh.WeekType = @wt
                    ORDER BY rh.DayOfWeek, rh.TimeSlot, e.FIO";
        cmd.Parameters.AddWithValue("@wt", weekType);
        conn.Open();

        using var r = cmd.ExecuteReader();
        while (r.Read())
            Append(result,
                   Convert.ToInt32(r["DayOfWeek"]),
                   (TimeSpan)r["TimeSlot"],
                   r.GetString(2));
        return result;
    }

    /// <returns>[dayOfWeek, slotIndex][] = список EmployeeId</returns>
    public int[,][] GetScheduleIds(int weekType)
    {
        // Same grid as GetSchedule but holding employee ids. Without the join, every row for the
        // week type is kept.
        var result = InitJagged<int>();

        using var conn = new MySqlConnection(_connectionString);
        using var cmd  = conn.CreateCommand();
        cmd.CommandText = @"
                    SELECT DayOfWeek, TimeSlot, EmployeeId
                    FROM ReceptionHours
                    WHERE WeekType = @wt
                    ORDER BY DayOfWeek, TimeSlot";
        cmd.Parameters.AddWithValue("@wt", weekType);
        conn.Open();

        using var r = cmd.ExecuteReader();
        while (r.Read())
            Append(result,
                   Convert.ToInt32(r["DayOfWeek"]),
                   (TimeSpan)r["TimeSlot"],
                   r.GetInt32(2));
        return result;
    }

    /// <summary>Сохранить слот.</summary>
    public void SetSlot(int weekType, int dayOfWeek, int slotIndex,
                            int? emp1Id, int? emp2Id)
    {
        // The slot is formatted as hh:mm:ss to match the stored TIME value. An index outside Slots
        // throws here, before any database work.
        var ts = Slots[slotIndex].ToString(@"hh\:mm\:ss");
        using var conn = new MySqlConnection(_connectionString);
        conn.Open();

        // All rows for the cell are deleted first, so passing two nulls clears the cell. Passing
        // new ids replaces the old ones rather than adding to them.
        using (var del = conn.CreateCommand())
        {
            del.CommandText = @"DELETE FROM ReceptionHours
                        WHERE WeekType=@wt AND DayOfWeek=@dow AND TimeSlot=@ts";
            del.Parameters.AddWithValue("@wt",  weekType);
            del.Parameters.AddWithValue("@dow", dayOfWeek);
            del.Parameters.AddWithValue("@ts",  ts);
            del.ExecuteNonQuery();
        }

        foreach (var empId in new[] { emp1Id, emp2Id })
        {
            // A null, zero or negative id is skipped. That is how a caller leaves either position
            // empty.
            if (empId is null or <= 0) continue;
            using var ins = conn.CreateCommand();
            // INSERT IGNORE makes MySQL skip a row that would violate a unique key instead of
            // failing the call.
            ins.CommandText = @"INSERT IGNORE INTO ReceptionHours
                            (WeekType, DayOfWeek, TimeSlot, EmployeeId)
                            VALUES (@wt, @dow, @ts, @emp)";
            ins.Parameters.AddWithValue("@wt",  weekType);
            ins.Parameters.AddWithValue("@dow", dayOfWeek);
            ins.Parameters.AddWithValue("@ts",  ts);
            ins.Parameters.AddWithValue("@emp", empId.Value);
            ins.ExecuteNonQuery();
        }
    }

    // ── Хелперы ───────────────────────────────────────────────────────────────

    private static T[,][] InitJagged<T>()
    {
        // The first dimension has 6 entries so days 1 to 5 index directly. Row 0 keeps null cells
        // and must not be read, while every cell for days 1 to 5 starts as an empty array rather
        // than null.
        var arr = new T[6, Slots.Length][];
        for (int d = 1; d <= 5; d++)
            for (int s = 0; s < Slots.Length; s++)
                arr[d, s] = Array.Empty<T>();
        return arr;
    }

    private static void Append<T>(T[,][] arr, int day, TimeSpan ts, T val)
    {
        // Rows whose time is not one of the Slots values, or whose day is outside 1 to 5, are
        // silently dropped.
        int slot = Array.IndexOf(Slots, ts);
        if (day < 1 || day > 5 || slot < 0) return;
        var prev = arr[day, slot];
        // Array.Resize allocates a new array one element longer, so the result is stored back into
        // the grid cell.
        Array.Resize(ref prev, prev.Length + 1);
        prev[^1] = val;
        arr[day, slot] = prev;
    }
}
