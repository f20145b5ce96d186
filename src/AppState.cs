/*
 * Holds one process-wide connection string, null until something assigns it.
 */
namespace RENVENIA;
public static class AppState
{
    public static string? ConnectionString { get; set; }
}
