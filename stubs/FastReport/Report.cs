// Stand-in for the FastReport package, which no registry here serves. It holds only the members that
// RENVENIA.Services.ReportService calls and reads the plain .frx shape of src/Reports/Statement.frx:
// <Report><ReportPage><DataBand DataSource="Table"><TextObject Text="... [Table.Column] ..."/>.
using System.Data;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FastReport.Export.Html;

namespace FastReport;

/// <summary>A registered table; a band prints its rows only while Enabled is true.</summary>
public class ReportDataSource
{
    public ReportDataSource(DataTable table) => Table = table;

    public DataTable Table { get; }
    public bool Enabled { get; set; }
}

public class Report : IDisposable
{
    private XDocument? _document;
    private readonly Dictionary<string, ReportDataSource> _sources = new();
    // One block per printed row, each holding the filled texts of its band in document order.
    private readonly List<List<string>> _blocks = new();

    public void Load(string path) => _document = XDocument.Load(path);

    /// <summary>Each table of the set becomes a data source named after the table.</summary>
    public void RegisterData(DataSet data, string name)
    {
        foreach (DataTable table in data.Tables)
            _sources[table.TableName] = new ReportDataSource(table);
    }

    /// <summary>Throws KeyNotFoundException for a name that no registered table has.</summary>
    public ReportDataSource GetDataSource(string name) => _sources[name];

    /// <summary>
    /// For every row of each band's enabled data source, fills the band's texts, replacing
    /// [Table.Column] with that row's value.
    /// </summary>
    public void Prepare()
    {
        if (_document == null) throw new InvalidOperationException("Отчёт не загружен.");
        _blocks.Clear();
        foreach (var band in _document.Descendants("DataBand"))
        {
            var source = GetDataSource((string?)band.Attribute("DataSource") ?? "");
            if (!source.Enabled) continue;
            foreach (DataRow row in source.Table.Rows)
                _blocks.Add(band.Elements("TextObject")
                    .Select(t => Fill((string?)t.Attribute("Text") ?? "", row))
                    .ToList());
        }
    }

    private static string Fill(string text, DataRow row)
        => Regex.Replace(text, @"\[(\w+)\.(\w+)\]", m => m.Groups[1].Value == row.Table.TableName
            ? Convert.ToString(row[m.Groups[2].Value]) ?? ""
            : m.Value);

    public void Export(HTMLExport export, string path) => export.Write(_blocks, path);

    public void Dispose()
    {
        // Nothing is held open: the file is read whole by Load.
    }
}
