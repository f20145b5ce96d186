/*
 * Drives the statements page. A filter bar (section, event, status, documents, date range, search
 * text) feeds GetFilteredStatements, and the result is bound as a DataView. Choosing a section
 * rebuilds the event list through OnSelectedSectionChanged, which puts the «Все мероприятия»
 * placeholder first and selects it. The open, new and delete commands run a dialog or a query and
 * then call Refresh. The three print commands share RunReport, which needs a selected row.
 */
using System.Data;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;
using RENVENIA.Infrastructure;
using RENVENIA.Models;
using RENVENIA.Services;

namespace RENVENIA.ViewModels.Pages;

/// <summary>A filter value for GetFilteredStatements with its caption for the ComboBox.</summary>
public class FilterOption
{
    public string Key     { get; set; } = "";
    public string Caption { get; set; } = "";
}

public partial class StatementsViewModel : ViewModelBase
{
    private readonly IDialogService _dialogs;
    private readonly Employee _employee;
    private readonly string _connectionString;
    private readonly MySqlStatementRepository _repo;

    // ── Фильтры ───────────────────────────────────────────────────────────────

    /// <summary>The first entry (IDSection 0, «Все разделы») means no section filter.</summary>
    public List<Section> Sections { get; } = new() { new Section { Title = "Все разделы" } };

    [ObservableProperty] private Section? _selectedSection;

    /// <summary>The first entry (IdEvent 0, «Все мероприятия») means no event filter.</summary>
    [ObservableProperty] private List<Event> _events = new();

    [ObservableProperty] private Event? _selectedEvent;

    /// <summary>
    /// Keys are what GetFilteredStatements receives; «all» matches the initial value of
    /// StatusFilter and DocsFilter.
    /// </summary>
    public List<FilterOption> StatusOptions { get; } = new()
    {
        new FilterOption { Key = "all",          Caption = "Все" },
        new FilterOption { Key = "active",       Caption = "На рассмотрении" },
        new FilterOption { Key = "refusal",      Caption = "Отказ" },
        new FilterOption { Key = "cancellation", Caption = "Отмена" }
    };

    public List<FilterOption> DocsOptions { get; } = new()
    {
        new FilterOption { Key = "all",      Caption = "Все" },
        new FilterOption { Key = "nodocs",   Caption = "Без документов" },
        new FilterOption { Key = "withdocs", Caption = "С документами" }
    };

    [ObservableProperty] private string _statusFilter = "all";
    [ObservableProperty] private string _docsFilter = "all";
    [ObservableProperty] private DateTime? _dateFrom;
    [ObservableProperty] private DateTime? _dateTo;
    [ObservableProperty] private string _searchText = "";

    // ── Таблица ───────────────────────────────────────────────────────────────

    [ObservableProperty] private DataView? _statements;
    [ObservableProperty] private DataRowView? _selectedRow;

    /// <summary>
    /// Evaluated from the level on every read. DeleteStatement checks it again, so an enabled
    /// button is not the only guard.
    /// </summary>
    public bool CanDelete => AccessLevel.Can(_employee.LevelOfAccess, Permission.DeleteStatements);

    public StatementsViewModel(IDialogService dialogs, Employee employee, string connectionString)
    {
        _dialogs = dialogs;
        _employee = employee;
        _connectionString = connectionString;
        _repo = new MySqlStatementRepository(connectionString);

        // If sections fail to load, only the placeholder remains and the page still opens without
        // a section filter.
        try
        {
            Sections.AddRange(new MySqlSectionRepository(connectionString).GetAllSections());
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // Fills Events with «Все мероприятия» through OnSelectedSectionChanged.
        SelectedSection = Sections[0];

        // Runs after the section assignment, so SelectedEvent is already the placeholder and both
        // filters start as «all».
        Refresh();
    }

    partial void OnSelectedSectionChanged(Section? value)
    {
        var list = new List<Event> { new Event { TitleEvent = "Все мероприятия" } };
        // Only a real section queries events; null or the placeholder yields just «Все
        // мероприятия», and so does a failed query.
        if (value is { IDSection: > 0 })
        {
            try
            {
                list.AddRange(new MySqlEventRepository(_connectionString).GetEventsBySection(value.IDSection));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        Events = list;
        // Reselecting the first entry on every section change keeps an event from another section
        // from staying selected.
        SelectedEvent = list[0];
    }

    [RelayCommand]
    private void Refresh()
    {
        try
        {
            // Ids of 0 or less become null. Example: placeholder section 0 with event 12 gives
            // sectionId null and eventId 12.
            int? sectionId = SelectedSection is { IDSection: > 0 } s ? s.IDSection : null;
            int? eventId = SelectedEvent is { IdEvent: > 0 } e ? e.IdEvent : null;
            Statements = _repo.GetFilteredStatements(sectionId, eventId, StatusFilter,
                DateFrom, DateTo, SearchText, DocsFilter).DefaultView;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// The IdStatement of the selected row, or null after a warning when nothing is selected.
    /// </summary>
    private int? SelectedId()
    {
        // A row whose IdStatement is DBNull counts as no selection.
        if (SelectedRow != null && SelectedRow["IdStatement"] is not DBNull)
            return Convert.ToInt32(SelectedRow["IdStatement"]);
        MessageBox.Show("Выберите заявление из списка.", "Внимание",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
        return null;
    }

    [RelayCommand]
    private void OpenStatement()
    {
        // Refresh runs once ShowEditStatement returns, whether or not anything was saved.
        if (SelectedId() is not int id) return;
        _dialogs.ShowEditStatement(id);
        Refresh();
    }

    [RelayCommand]
    private void NewStatement()
    {
        _dialogs.ShowAddStatement(_employee.IdEmployee);
        Refresh();
    }

    [RelayCommand]
    private void DeleteStatement()
    {
        // Checks run in order: permission, then selection, then confirmation. Refresh still runs
        // when the delete throws, so the table shows what is stored.
        if (!CanDelete) return;
        if (SelectedId() is not int id) return;
        if (!_dialogs.Confirm("Удалить выбранное заявление? Это действие нельзя отменить.")) return;
        try
        {
            _repo.DeleteStatement(id);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        Refresh();
    }

    // ── Печать ────────────────────────────────────────────────────────────────

    [RelayCommand]
    private void PrintToExcel() => RunReport((r, id) => r.PrintStatementToExcel(id));

    [RelayCommand]
    private void PrintDirect() => RunReport((r, id) => r.PrintStatementDirect(id));

    [RelayCommand]
    private void ShowReport() => RunReport((r, id) => r.ShowStatementReport(id));

    /// <summary>
    /// Checks the selection first, builds a new ReportService for each call, and turns any
    /// exception from the report into a message box.
    /// </summary>
    private void RunReport(Action<ReportService, int> run)
    {
        if (SelectedId() is not int id) return;
        try
        {
            run(new ReportService(_connectionString), id);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
