// Stand-in for the FastReport package, which no registry here serves. The options are only kept:
// the output is always one self-contained HTML page.
using System.Net;
using System.Text;

namespace FastReport.Export.Html;

public class HTMLExport
{
    public bool EmbedPictures { get; set; }
    public bool SinglePage { get; set; }
    public bool SubFolder { get; set; }
    public bool Layers { get; set; }
    public bool Navigator { get; set; }

    /// <summary>Writes one div per prepared block and one paragraph per text, HTML-encoded.</summary>
    internal void Write(List<List<string>> blocks, string path)
    {
        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html><head><meta charset=\"utf-8\"><title>Отчёт</title></head><body>");
        foreach (var block in blocks)
        {
            html.AppendLine("<div>");
            foreach (var text in block)
                html.AppendLine("<p>" + WebUtility.HtmlEncode(text) + "</p>");
            html.AppendLine("</div>");
        }
        html.AppendLine("</body></html>");
        File.WriteAllText(path, html.ToString());
    }
}
