/*
 * Holds the dashboard's figures. The constructor loads four counters, the monthly series and the
 * recent statements from DashboardRepository. It then polls the repository's latest change time
 * through WatchForChanges and runs Load again whenever that time moves.
 */
using System.Data;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using RENVENIA.Data;

namespace RENVENIA.ViewModels.Pages;

/// <summary>One month of GetMonthlyStatements as properties, so it can be bound.</summary>
public class MonthCount
{
    public string Label { get; set; } = "";
    public int    Count { get; set; }
}

public partial class DashboardViewModel : ViewModelBase
{
    private readonly DashboardRepository _repo;

    [ObservableProperty] private int _totalStudents;
    [ObservableProperty] private int _statementsThisMonth;
    [ObservableProperty] private int _activeStatements;
    [ObservableProperty] private int _studentsWithoutDocs;

    /// <summary>
    /// A plain List raises no change events, so Load assigns a new list each time and the property
    /// setter is what refreshes the binding.
    /// </summary>
    [ObservableProperty] private List<MonthCount> _monthly = new();
    [ObservableProperty] private DataView? _recentStatements;

    public DashboardViewModel(string connectionString)
    {
        _repo = new DashboardRepository(connectionString);

        Load();

        // Reloads whenever a student or a statement changes anywhere.
        WatchForChanges(_repo.GetMaxUpdatedAt, Load);
    }

    /// <summary>
    /// Any failure in the three queries shows a message box; properties assigned before the failing
    /// call keep their new values, the rest keep their old ones.
    /// </summary>
    private void Load()
    {
        try
        {
            var s = _repo.GetStats();
            TotalStudents = s.TotalStudents;
            StatementsThisMonth = s.StatementsThisMonth;
            ActiveStatements = s.ActiveStatements;
            StudentsWithoutDocs = s.StudentsWithoutDocs;

            Monthly = _repo.GetMonthlyStatements()
                .Select(m => new MonthCount { Label = m.Label, Count = m.Count })
                .ToList();

            RecentStatements = _repo.GetRecentStatements().DefaultView;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
