/*
 * Fills Excel templates by replacing {{NAME}} markers in text cells with supplied values, and
 * lists the marker names a template contains. Both methods open the workbook with EPPlus, walk the
 * used range of every non-empty worksheet, and apply the same pattern to each string cell.
 * GetPlaceholders only reads. FillTemplate rewrites changed cells, sets every sheet to A4
 * portrait, and saves to outputPath.
 */
using System.Text.RegularExpressions;
using OfficeOpenXml;

namespace RENVENIA;

/// <summary>
/// Подстановка значений в плейсхолдеры вида {{ПОЛЕ}} в шаблонах Excel (.xlsx),
/// сохраняя стили, ширины столбцов и объединения ячеек.
/// </summary>
public static class ExcelTemplateEngine
{
    /// <summary>
    /// Matches double braces around text that has no braces inside. Group 1 is the raw name,
    /// trimmed later, so "{{ NAME }}" yields NAME.
    /// </summary>
    private static readonly Regex PlaceholderRegex = new(@"\{\{([^{}]+)\}\}", RegexOptions.Compiled);

    public static List<string> GetPlaceholders(string templatePath)
    {
        if (templatePath == null) throw new ArgumentNullException(nameof(templatePath));

        if (!File.Exists(templatePath))
            throw new FileNotFoundException("Файл шаблона не найден", templatePath);

        // EPPlus needs its license context set before a package is opened.
        ExcelPackage.License.SetNonCommercialPersonal("RENVENIA");

       // The set is case-insensitive, so {{Name}} and {{NAME}} are reported once.
       var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        using (var pkg = new ExcelPackage(new FileInfo(templatePath)))
        {
            foreach (var ws in pkg.Workbook.Worksheets)
            {
                // A sheet with no used cells has a null Dimension and is skipped.
                if (ws.Dimension == null) continue;

                foreach (var cell in ws.Cells[ws.Dimension.Address])
                {
                    if (cell.Value is not string s || string.IsNullOrEmpty(s)) continue;

                    foreach (Match match in PlaceholderRegex.Matches(s))
                    {
                        if (match.Groups.Count <= 1) continue;

                        var name = match.Groups[1].Value.Trim();
                        if (!string.IsNullOrEmpty(name))
                            names.Add(name);
                    }
                }
            }
        }

        return names.OrderBy(x => x).ToList();
    }

    public static void FillTemplate(string templatePath, string outputPath, IDictionary<string, string> values)
    {
        if (templatePath == null) throw new ArgumentNullException(nameof(templatePath));
        if (outputPath == null) throw new ArgumentNullException(nameof(outputPath));
        if (values == null) throw new ArgumentNullException(nameof(values));

        if (!File.Exists(templatePath))
            throw new FileNotFoundException("Файл шаблона не найден", templatePath);

        ExcelPackage.License.SetNonCommercialPersonal("RENVENIA");

        using (var pkg = new ExcelPackage(new FileInfo(templatePath)))
        {
            foreach (var ws in pkg.Workbook.Worksheets)
            {
                if (ws.Dimension == null) continue;

                foreach (var cell in ws.Cells[ws.Dimension.Address])
                {
                    if (cell.Value is not string s || string.IsNullOrEmpty(s)) continue;

                    var replaced = PlaceholderRegex.Replace(s, m =>
                    {
                        if (m.Groups.Count <= 1)
                            return m.Value;

                        var name = m.Groups[1].Value.Trim();
                        // The lookup uses the caller's dictionary comparer. A name with no entry,
                        // or with a null value, becomes an empty string, so no marker is left in
                        // the output.
                        if (!values.TryGetValue(name, out var v))
                            v = string.Empty;

                        return v ?? string.Empty;
                    });

                    // Only cells whose text changed are written back, so every other cell keeps
                    // its value untouched.
                    if (!Equals(s, replaced))
                        cell.Value = replaced;
                }
            }

            foreach (var ws in pkg.Workbook.Worksheets)
            {
                ws.PrinterSettings.PaperSize = OfficeOpenXml.ePaperSize.A4;
                ws.PrinterSettings.Orientation = OfficeOpenXml.eOrientation.Portrait;
                // FitToPage turns on the fit settings. Width 1 with height 0 prints one page wide
                // and as many pages tall as needed.
                ws.PrinterSettings.FitToPage = true;
                ws.PrinterSettings.FitToWidth = 1;
                ws.PrinterSettings.FitToHeight = 0;
            }

            var fi = new FileInfo(outputPath);
            // Any existing output file is deleted first, so SaveAs writes a fresh file.
            if (fi.Exists)
                fi.Delete();

            pkg.SaveAs(fi);
        }
    }
}
