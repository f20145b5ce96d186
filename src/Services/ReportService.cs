/*
 * Produces documents for a single statement. PreviewStatement and PrintStatementDirect share
 * BuildFilledTemplate, which reads the student, category, amount, dean and the event's template
 * path from MySQL and fills that Excel template into a temp file. It returns the file's path, or
 * null after warning the user, and the shell then opens or prints the file. ShowStatementReport
 * takes a separate route: it loads the statement into a DataSet, runs the FastReport layout over
 * it and opens the exported HTML. Each method opens its own connection from the stored string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using FastReport;
using FastReport.Export.Html;   // для HTML экспорта
using System.Diagnostics;

namespace RENVENIA.Services
{
    public class ReportService
    {
        /// <summary>
        /// Kept for the object's lifetime; a fresh connection is opened from it on each call and
        /// none stays open between calls.
        /// </summary>
        private readonly string _connectionString;

        public ReportService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void PreviewStatement(int idStatement)
        {
            var path = BuildFilledTemplate(idStatement);
            if (path == null) return;
            Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
        }

        /// <summary>
        /// Cancelling the dialog stops printing. Otherwise the file goes, once per chosen copy, to
        /// the shell "printto" verb with the chosen printer, or to the "print" verb (the default
        /// printer) where its handler offers no "printto", with a hidden window.
        /// </summary>
        public void PrintStatementDirect(int idStatement)
        {
            var path = BuildFilledTemplate(idStatement);
            if (path == null) return;
            var dialog = new PrintDialog();
            if (!(dialog.ShowDialog() == true)) return;
            // The verb list comes from the handlers registered for the file's type and is compared
            // without regard to case.
            bool printTo = new ProcessStartInfo(path).Verbs.Contains("printto", StringComparer.OrdinalIgnoreCase);
            var start = new ProcessStartInfo
            {
                FileName = path,
                Verb = printTo ? "printto" : "print",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // printto takes the printer name as its argument; the plain print verb gets none and
            // uses the default printer.
            if (printTo) start.ArgumentList.Add(dialog.PrintQueue.FullName);
            // A null CopyCount counts as one copy.
            for (int copy = 0; copy < (dialog.PrintTicket.CopyCount ?? 1); copy++)
                Process.Start(start);
        }

        /// <summary>
        /// Delegates to PreviewStatement, so the filled workbook is only opened.
        /// </summary>
        public void PrintStatementToExcel(int idStatement)
        {
            PreviewStatement(idStatement);
        }

        private string? BuildFilledTemplate(int idStatement)
        {
            string fio, group, category;
            DateTime date;
            decimal amount;
            string dean, templatePath;

            // With using var, the connection and reader stay open until the method returns,
            // including during the template fill.
            using var conn = new MySqlConnection(_connectionString);
            conn.Open();
            // Only the Student join is inner, so a statement without a matching student returns no
            // row. A missing category, faculty or event gives empty strings. Money takes the
            // statement's MoneyCategory first, then the category's Money, then 0.
            using var command = new MySqlCommand(@"
                    SELECT st.FIO,
                           st.EducationalGroup,
                           COALESCE(sc.Title, '') AS Category,
                           s.DateOfFiling,
                           COALESCE(s.MoneyCategory, sc.Money, 0) AS Money,
                           COALESCE(f.Dean, '')              AS Dean,
                           COALESCE(e.TemplatePath, '')      AS TemplatePath
                    FROM Statement s
                    JOIN Student          st ON s.IdStudent        = st.StudentNumber
                    LEFT JOIN SocialCategory sc ON s.IDSocialCategory = sc.ID
                    LEFT JOIN Faculty        f  ON st.Faculty         = f.Title
                    LEFT JOIN Events         e  ON s.IdEvent          = e.IdEvent
                    WHERE s.IdStatement = @id", conn);
            command.Parameters.AddWithValue("@id", idStatement);
            using var r = command.ExecuteReader();
            // No row means the id is unknown or its student is missing; the user is warned, and
            // null tells both callers to stop.
            if (!r.Read())
            {
                MessageBox.Show("Заявление не найдено.", "Печать", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            // A DBNull value turns into an empty string through ToString.
            fio = r["FIO"].ToString()!;
            group = r["EducationalGroup"].ToString()!;
            category = r["Category"].ToString()!;
            date = Convert.ToDateTime(r["DateOfFiling"]);
            amount = r["Money"] == DBNull.Value ? 0 : Convert.ToDecimal(r["Money"]);
            dean = r["Dean"].ToString()!;
            templatePath = r["TemplatePath"].ToString()!;

            // An empty path (no event, or none set) and a path to a missing file get the same
            // warning.
            if (string.IsNullOrEmpty(templatePath) || !File.Exists(templatePath))
            {
                MessageBox.Show("Шаблон для этого мероприятия не задан или файл не найден.\n" +
                                 "Укажите путь к шаблону через меню «Настройки → Шаблоны документов».", "Печать", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            // Dates use a fixed dd.MM.yyyy form. The amount uses two decimals with the current
            // culture's separator, so 1500 gives "1500,00" under a Russian culture.
            var values = new Dictionary<string, string>
            {
                { "ФИО", fio },
                { "ГРУППА", group },
                { "КАТЕГОРИЯ", category },
                { "ДАТА", date.ToString("dd.MM.yyyy") },
                { "СУММА", amount.ToString("0.00") },
                { "ДИРЕКТОР", dean }
            };

            // The timestamp has one-second resolution, so repeated prints of one statement get
            // separate files unless they fall in the same second; nothing here deletes them.
            string tempFile = Path.Combine(Path.GetTempPath(), $"Statement_{idStatement}_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
            ExcelTemplateEngine.FillTemplate(templatePath, tempFile, values);
            return tempFile;
        }

        public void ShowStatementReport(int idStatement)
        {
            var ds = new System.Data.DataSet();
            using (var conn = new MySqlConnection(_connectionString))
            {
                conn.Open();
                // Both joins are inner, so a statement lacking its student or its event yields no
                // row and the message below.
                using var adapter = new MySqlDataAdapter(
                    @"SELECT s.IdStatement, s.DateOfFiling, s.SumPoint, s.Comment,
                        st.StudentNumber, st.FIO, st.EducationalGroup, st.Faculty,
                        e.TitleEvent
                FROM Statement s
                JOIN Student st ON s.IdStudent = st.StudentNumber
                JOIN Events e ON s.IdEvent = e.IdEvent
                WHERE s.IdStatement = @id", conn);
                adapter.SelectCommand.Parameters.AddWithValue("@id", idStatement);
                adapter.Fill(ds, "Statement");
            }

            if (ds.Tables["Statement"].Rows.Count == 0)
            {
                MessageBox.Show("Не найдено данных для выбранного заявления.", "Печать",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            using var report = new FastReport.Report();
            // The report ships in the application folder, whatever the working directory is.
            report.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", "Statement.frx"));
            // The DataSet is registered as Data, and its table named Statement becomes the data
            // source, which must be enabled before Prepare for the report to use it.
            report.RegisterData(ds, "Data");
            report.GetDataSource("Statement").Enabled = true;
            report.Prepare();

            // Produces one self-contained page with embedded pictures and no subfolder or
            // navigator, so the single file opens on its own.
            var htmlExport = new HTMLExport
            {
                EmbedPictures = true,
                SinglePage = true,
                SubFolder = false,
                Layers = true,
                Navigator = false
            };

            string reportsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");
            if (!Directory.Exists(reportsDir)) Directory.CreateDirectory(reportsDir);
            // The name depends only on the id, so showing the same statement again overwrites the
            // earlier HTML.
            string outputPath = Path.Combine(reportsDir, $"Statement_{idStatement}.html");
            report.Export(htmlExport, outputPath);

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = outputPath,
                UseShellExecute = true
            });
        }
    }
}
