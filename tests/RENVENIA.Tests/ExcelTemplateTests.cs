/*
 * These tests run ExcelTemplateEngine against a workbook built in a temporary directory that
 * belongs to one test instance and is deleted in Dispose. The template contains a spaced "{{ FIO
 * }}", a lower-case "{{fio}}", a "{{Group}}" that no value fills, a number, and a second empty
 * sheet. Between them they cover trimming, duplicates, placeholders with no value, and cells that
 * are not text.
 */
using OfficeOpenXml;

namespace RENVENIA.Tests;

public sealed class ExcelTemplateTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own directory, so the files of one test never meet those of
    /// another.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Template()
    {
        // EPPlus needs a license setting before any package is created.
        ExcelPackage.License.SetNonCommercialPersonal("RENVENIA");
        var path = Path.Combine(_dir, "template.xlsx");
        using var pkg = new ExcelPackage();
        var ws = pkg.Workbook.Worksheets.Add("Заявление");
        ws.Cells["A1"].Value = "{{ FIO }}, группа {{Group}}";
        ws.Cells["A2"].Value = "{{fio}}";
        ws.Cells["B1"].Value = 42;
        pkg.Workbook.Worksheets.Add("Пустой");
        pkg.SaveAs(new FileInfo(path));
        return path;
    }

    /// <summary>
    /// The expected list names each placeholder once, trimmed of spaces and sorted, and "{{fio}}"
    /// adds no entry of its own.
    /// </summary>
    [Fact]
    public void Placeholders_TrimmedOnceEachSorted()
        => Assert.Equal(["FIO", "Group"], ExcelTemplateEngine.GetPlaceholders(Template()));

    [Fact]
    public void Fill_ReplacesEveryPlaceholderOverExistingOutput()
    {
        var output = Path.Combine(_dir, "out.xlsx");
        // A stale file already sits at the output path and must be overwritten.
        File.WriteAllText(output, "old");
        ExcelTemplateEngine.FillTemplate(Template(), output, new Dictionary<string, string> { ["FIO"] = "Иванова Анна" });
        using var pkg = new ExcelPackage(new FileInfo(output));
        var ws = pkg.Workbook.Worksheets[0];
        // A1 loses the Group placeholder, which has no value, to empty text, and A2 becomes empty.
        // The number in B1 reads back as the double 42.
        Assert.Equal(new object?[] { "Иванова Анна, группа ", "", 42d }, new[] { ws.Cells["A1"].Value, ws.Cells["A2"].Value, ws.Cells["B1"].Value });
        // Filling also sets the printer paper size to A4.
        Assert.Equal(ePaperSize.A4, ws.PrinterSettings.PaperSize);
    }

    [Fact]
    public void MissingTemplate_Throws()
    {
        var missing = Path.Combine(_dir, "missing.xlsx");
        Assert.Throws<FileNotFoundException>(() => ExcelTemplateEngine.GetPlaceholders(missing));
        Assert.Throws<FileNotFoundException>(() => ExcelTemplateEngine.FillTemplate(missing, Path.Combine(_dir, "out.xlsx"), new Dictionary<string, string>()));
    }
}
