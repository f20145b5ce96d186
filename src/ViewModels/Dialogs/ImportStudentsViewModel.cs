/*
 * Imports student records from the first sheet of an Excel workbook into the MySQL Student table,
 * and can also write a header-only template workbook to the desktop. Import runs RunImport on a
 * thread-pool thread. RunImport maps first-row headers to canonical field names through the static
 * alias table, then upserts each data row with one prepared command inside a single transaction.
 * Counters and the log are observable properties pushed back through the WPF dispatcher:
 * asynchronously after each row, and synchronously at the end. FilePath and IsImporting gate the
 * import command, so no second run can start while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using OfficeOpenXml;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class ImportStudentsViewModel : ViewModelBase
    {
        // Нормализованный заголовок → каноническое имя поля
        private static readonly Dictionary<string, string> _headerMap =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["StudentNumber"]        = "StudentNumber",
                ["Номер студенческого"]   = "StudentNumber",
                ["№ студ. билета"]       = "StudentNumber",
                ["Студенческий"]         = "StudentNumber",
                ["Зачётная книжка"]      = "StudentNumber",

                ["FIO"]                  = "FIO",
                ["ФИО"]                  = "FIO",
                ["Ф.И.О."]              = "FIO",
                ["Фамилия Имя Отчество"] = "FIO",

                ["EducationalGroup"]     = "EducationalGroup",
                ["Группа"]               = "EducationalGroup",
                ["Учебная группа"]       = "EducationalGroup",

                ["Faculty"]              = "Faculty",
                ["Институт"]             = "Faculty",
                ["Факультет"]            = "Faculty",

                ["DateOfEntry"]          = "DateOfEntry",
                ["Дата зачисления"]      = "DateOfEntry",
                ["Дата вступления"]      = "DateOfEntry",

                ["Phone"]                = "Phone",
                ["Телефон"]              = "Phone",

                ["BankAccountNumber"]    = "BankAccountNumber",
                ["Банковский счёт"]      = "BankAccountNumber",
                ["Банк. счёт"]           = "BankAccountNumber",
                ["Расчётный счёт"]       = "BankAccountNumber",

                ["FinancialStatus"]      = "FinancialStatus",
                ["Фин. статус"]          = "FinancialStatus",
                ["Финансовый статус"]    = "FinancialStatus",

                ["AcademicStatus"]       = "AcademicStatus",
                ["Акад. статус"]         = "AcademicStatus",
                ["Академический статус"] = "AcademicStatus",

                ["GenitiveFIO"]          = "GenitiveFIO",
                ["ФИО (Р.п.)"]          = "GenitiveFIO",
                ["ФИО в род. падеже"]   = "GenitiveFIO",
            };

        /// <summary>
        /// Kept unchanged; each import copies it with UseAffectedRows switched on, so other users
        /// of the same string are unaffected.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Changing the path re-evaluates CanImport, so the import command enables once a non-blank
        /// path is chosen.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
        private string _filePath    = "";
        [ObservableProperty] private string _resultLog   = "";
        /// <summary>
        /// Import sets this true for the duration of a run; the notification disables the import
        /// command until the finally block clears it.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
        private bool   _isImporting;
        /// <summary>
        /// Counters written only through the dispatcher while a run is in progress; Import resets
        /// them all to zero before each run.
        /// </summary>
        [ObservableProperty] private int    _inserted;
        [ObservableProperty] private int    _updated;
        [ObservableProperty] private int    _unchanged;
        [ObservableProperty] private int    _errors;
        /// <summary>
        /// Total is the sheet's used row count minus the header row, so it can include blank rows
        /// inside the used range.
        /// </summary>
        [ObservableProperty] private int    _total;
        /// <summary>
        /// Processed counts rows skipped for an empty student number and rows that failed, as well
        /// as rows that succeeded.
        /// </summary>
        [ObservableProperty] private int    _processed;

        public ImportStudentsViewModel(string connectionString)
        {
            _connectionString = connectionString;
        }

        [RelayCommand]
        private void Browse()
        {
            var dlg = new OpenFileDialog
            {
                Title  = "Выберите файл Excel",
                Filter = "Excel файлы (*.xlsx)|*.xlsx|Все файлы|*.*"
            };
            // ShowDialog returns bool?, and only an explicit true replaces the path, so cancelling
            // keeps the previous selection.
            if (dlg.ShowDialog() == true)
                FilePath = dlg.FileName;
        }

        [RelayCommand]
        private void DownloadTemplate()
        {
            try
            {
                // EPPlus requires a license context before any ExcelPackage is created; both
                // commands set it because either may run first.
                ExcelPackage.License.SetNonCommercialPersonal("RENVENIA");
                var savePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "Шаблон_импорта_студентов.xlsx");

                using var pkg = new ExcelPackage();
                var ws = pkg.Workbook.Worksheets.Add("Студенты");

                // These are canonical keys of _headerMap, so every column of a filled template is
                // recognised on import; GenitiveFIO is not included.
                string[] headers =
                {
                    "StudentNumber", "FIO", "EducationalGroup", "Faculty",
                    "DateOfEntry",   "Phone", "FinancialStatus", "AcademicStatus",
                    "BankAccountNumber"
                };
                for (int i = 0; i < headers.Length; i++)
                {
                    var cell = ws.Cells[1, i + 1];
                    cell.Value = headers[i];
                    cell.Style.Font.Bold = true;
                }
                // Column 5 is DateOfEntry. Import reads the cell's displayed text, so this format
                // yields text like 05.09.2023, which ParseDate's first pattern accepts.
                ws.Column(5).Style.Numberformat.Format = "dd.MM.yyyy";
                ws.Cells[1, 1, 1, headers.Length].AutoFitColumns();

                pkg.SaveAs(new FileInfo(savePath));
                // Shell execute opens the saved workbook in whatever application is associated
                // with .xlsx.
                Process.Start(new ProcessStartInfo(savePath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Template failures are shown only in a message box and never reach ResultLog.
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand(CanExecute = nameof(CanImport))]
        private async Task Import()
        {
            IsImporting = true;
            Inserted = Updated = Unchanged = Errors = Total = Processed = 0;
            ResultLog = "";
            // Task.Run keeps workbook reading and database calls off the UI thread; the finally
            // block re-enables the command even if the task faults.
            try   { await Task.Run(RunImport); }
            finally { IsImporting = false; }
        }

        private bool CanImport() => !string.IsNullOrWhiteSpace(FilePath) && !IsImporting;

        private void RunImport()
        {
            ExcelPackage.License.SetNonCommercialPersonal("RENVENIA");
            var sb = new StringBuilder();

            try
            {
                using var package = new ExcelPackage(new FileInfo(FilePath));
                // Only the first worksheet is read; any further sheets are ignored.
                var ws = package.Workbook.Worksheets[0];

                // Dimension is null when the sheet has no used cells, so this also catches a sheet
                // that exists but is empty.
                if (ws == null || ws.Dimension == null)
                {
                    AppendLog(sb, "Ошибка: файл пустой или не содержит листов.");
                    return;
                }

                int colCount = ws.Dimension.Columns;
                var colMap = new Dictionary<int, string>();
                for (int col = 1; col <= colCount; col++)
                {
                    // Text is the cell's displayed value, trimmed, and matched case-insensitively
                    // against the aliases; any header with no alias is silently ignored.
                    string raw = ws.Cells[1, col].Text?.Trim() ?? "";
                    if (_headerMap.TryGetValue(raw, out string? canonical))
                        colMap[col] = canonical;
                }

                // StudentNumber and FIO are the only required columns. The other fields fall back
                // to empty strings, which the upsert treats as "keep the existing value" for most
                // columns.
                if (!colMap.ContainsValue("StudentNumber"))
                {
                    AppendLog(sb, "Ошибка: не найден столбец с номером студенческого билета.");
                    AppendLog(sb, "Допустимые заголовки: StudentNumber, Номер студенческого, № студ. билета");
                    return;
                }
                if (!colMap.ContainsValue("FIO"))
                {
                    AppendLog(sb, "Ошибка: не найден столбец ФИО.");
                    AppendLog(sb, "Допустимые заголовки: FIO, ФИО, Ф.И.О., Фамилия Имя Отчество");
                    return;
                }

                int rowCount = ws.Dimension.Rows;
                // For example, a used range of 101 rows gives Total = 100 data rows.
                Total = rowCount - 1;

                // With affected-rows semantics, MySQL reports 1 for an insert, 2 for an update
                // that changed values and 0 when a duplicate row is left as it was. The counters
                // below depend on that distinction.
                var importConnectionString = new MySqlConnectionStringBuilder(_connectionString) { UseAffectedRows = true }.ConnectionString;
                using var conn = new MySqlConnection(importConnectionString);
                conn.Open();

                int ins = 0, upd = 0, unch = 0, err = 0, proc = 0;

                // One transaction covers the whole file. Row errors are caught inside the loop, so
                // the remaining rows are still committed; only an exception that escapes the loop
                // rolls everything back.
                using var transaction = conn.BeginTransaction();
                using var cmd = BuildUpsertCommand(conn, transaction);
                // The command is prepared once and reused; each row only replaces parameter
                // values.
                cmd.Prepare();
                try
                {
                    for (int row = 2; row <= rowCount; row++)
                    {
                        // Only mapped fields are put in the dictionary; FillUpsertParams supplies
                        // empty strings for the rest.
                        var data = new Dictionary<string, string>(StringComparer.Ordinal);
                        foreach (var (col, field) in colMap)
                            data[field] = ws.Cells[row, col].Text?.Trim() ?? "";

                        string sn = data.GetValueOrDefault("StudentNumber") ?? "";
                        // A row without a student number is counted as both an error and
                        // processed, and never reaches the database.
                        if (string.IsNullOrEmpty(sn))
                        {
                            err++;
                            proc++;
                            AppendLog(sb, $"Строка {row}: пустой номер студенческого — пропущена.");
                            PostCounters(ins, upd, unch, err, proc);
                            continue;
                        }

                        try
                        {
                            FillUpsertParams(cmd, data);
                            int aff = cmd.ExecuteNonQuery();
                            // Example: a new number returns 1 (inserted); a known number with a
                            // changed phone returns 2 (updated); an identical row returns 0
                            // (unchanged).
                            if (aff == 1)       ins++;
                            else if (aff == 2)  upd++;
                            else                unch++;
                        }
                        catch (Exception ex)
                        {
                            // Per-row failures are logged with the row number and student number,
                            // and the loop moves on to the next row.
                            err++;
                            AppendLog(sb, $"Строка {row} ({sn}): {ex.Message}");
                        }

                        proc++;
                        PostCounters(ins, upd, unch, err, proc);
                    }

                    // Commit runs only after every row has been attempted.
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }

                // Invoke blocks until the UI thread has applied the final totals, so these are in
                // place before the summary line is logged.
                FlushCounters(ins, upd, unch, err, proc);
                AppendLog(sb, $"\nГотово.  Добавлено: {ins},  обновлено: {upd},  без изменений: {unch},  ошибок: {err}");
            }
            catch (Exception ex)
            {
                // This catches file-open, header, connection and rolled-back failures alike. The
                // counters keep whatever values were last posted.
                AppendLog(sb, "Критическая ошибка: " + ex.Message);
            }
        }

        /// <summary>
        /// New rows get zero payment amounts and empty passport and registration fields. On a
        /// duplicate key, FIO, group and faculty are always overwritten, even with empty text,
        /// while the other fields change only when the sheet supplies a non-empty value or a
        /// non-null date.
        /// </summary>
        private static MySqlCommand BuildUpsertCommand(MySqlConnection conn, MySqlTransaction transaction)
        {
            var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"
INSERT INTO Student
    (StudentNumber, FIO, EducationalGroup, Faculty, DateOfEntry,
     Phone, BankAccountNumber, FinancialStatus, AcademicStatus, GenitiveFIO,
     StudentPaid, StudentMustPay, PassportIssuingBy, Registration)
VALUES
    (@sn, @fio, @grp, @fac, @doe,
     @ph, @ban, @fs, @ac, @gfio,
     0, 0, '', '')
ON DUPLICATE KEY UPDATE
    FIO              = VALUES(FIO),
    EducationalGroup = VALUES(EducationalGroup),
    Faculty          = VALUES(Faculty),
    DateOfEntry      = IF(VALUES(DateOfEntry) IS NOT NULL, VALUES(DateOfEntry), DateOfEntry),
    Phone            = IF(VALUES(Phone) <> '',             VALUES(Phone),             Phone),
    BankAccountNumber= IF(VALUES(BankAccountNumber) <> '', VALUES(BankAccountNumber), BankAccountNumber),
    FinancialStatus  = IF(VALUES(FinancialStatus)  <> '', VALUES(FinancialStatus),  FinancialStatus),
    AcademicStatus   = IF(VALUES(AcademicStatus)   <> '', VALUES(AcademicStatus),   AcademicStatus),
    GenitiveFIO      = IF(VALUES(GenitiveFIO)       <> '', VALUES(GenitiveFIO),       GenitiveFIO)";

            // Types are declared before any values exist so Prepare can run. @doe is DateTime so a
            // DBNull value becomes SQL NULL.
            cmd.Parameters.Add("@sn",   MySqlDbType.VarChar);
            cmd.Parameters.Add("@fio",  MySqlDbType.VarChar);
            cmd.Parameters.Add("@grp",  MySqlDbType.VarChar);
            cmd.Parameters.Add("@fac",  MySqlDbType.VarChar);
            cmd.Parameters.Add("@doe",  MySqlDbType.DateTime);
            cmd.Parameters.Add("@ph",   MySqlDbType.VarChar);
            cmd.Parameters.Add("@ban",  MySqlDbType.VarChar);
            cmd.Parameters.Add("@fs",   MySqlDbType.VarChar);
            cmd.Parameters.Add("@ac",   MySqlDbType.VarChar);
            cmd.Parameters.Add("@gfio", MySqlDbType.VarChar);
            return cmd;
        }

        private static void FillUpsertParams(MySqlCommand cmd, Dictionary<string, string> data)
        {
            // Returns "" for any field whose column was not found in the header row.
            string Get(string key) => data.TryGetValue(key, out string? v) ? v : "";
            DateTime? date = ParseDate(Get("DateOfEntry"));

            cmd.Parameters["@sn"].Value   = Get("StudentNumber");
            cmd.Parameters["@fio"].Value  = Get("FIO");
            cmd.Parameters["@grp"].Value  = Get("EducationalGroup");
            cmd.Parameters["@fac"].Value  = Get("Faculty");
            // An empty or unparseable date becomes NULL, which the update clause treats as "keep
            // the existing DateOfEntry".
            cmd.Parameters["@doe"].Value  = date.HasValue ? (object)date.Value : DBNull.Value;
            cmd.Parameters["@ph"].Value   = Get("Phone");
            cmd.Parameters["@ban"].Value  = Get("BankAccountNumber");
            cmd.Parameters["@fs"].Value   = Get("FinancialStatus");
            cmd.Parameters["@ac"].Value   = Get("AcademicStatus");
            cmd.Parameters["@gfio"].Value = Get("GenitiveFIO");
        }

        private static DateTime? ParseDate(string text)
        {
            // Exact patterns are tried first, in order, with the current culture; a general
            // current-culture parse is the fallback. Example: "5.9.2023" fails dd.MM.yyyy, which
            // needs two digits, but matches d.M.yyyy, giving 5 September 2023.
            if (string.IsNullOrWhiteSpace(text)) return null;
            string[] fmts = { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd", "dd/MM/yyyy", "M/d/yyyy" };
            if (DateTime.TryParseExact(text, fmts, null, System.Globalization.DateTimeStyles.None, out var dt))
                return dt;
            if (DateTime.TryParse(text, out dt))
                return dt;
            return null;
        }

        /// <summary>
        /// Fire-and-forget: the worker does not wait for the UI. The values passed in are a
        /// snapshot of the counters at that row.
        /// </summary>
        private void PostCounters(int ins, int upd, int unch, int err, int proc)
            => Application.Current.Dispatcher.BeginInvoke(() =>
                { Inserted = ins; Updated = upd; Unchanged = unch; Errors = err; Processed = proc; });

        /// <summary>
        /// Same assignments as PostCounters, but synchronous, so the caller waits for the UI
        /// thread.
        /// </summary>
        private void FlushCounters(int ins, int upd, int unch, int err, int proc)
            => Application.Current.Dispatcher.Invoke(() =>
                { Inserted = ins; Updated = upd; Unchanged = unch; Errors = err; Processed = proc; });

        /// <summary>Накапливает строки лога и обновляет ResultLog целиком — строки не перетирают друг друга.</summary>
        private void AppendLog(StringBuilder sb, string line)
        {
            sb.AppendLine(line);
            // The text is built on the worker thread, so the UI thread only receives the finished
            // string. The builder is local to one run, so logs from earlier runs are not carried
            // over.
            string text = sb.ToString();
            Application.Current.Dispatcher.Invoke(() => ResultLog = text);
        }
    }
}
