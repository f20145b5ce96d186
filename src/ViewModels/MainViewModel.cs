/*
 * Builds the main window's state from the signed-in employee. The constructor derives each
 * permission flag once from the employee's access level. The RelayCommands generated from the
 * private methods name those flags as CanExecute, so a menu command without its permission stays
 * disabled. Page switches go through a NavigationService that is given CreatePage as its factory,
 * and each page view model receives only what it needs: the shared dialog service, the employee,
 * the connection string. Logout does nothing but raise LogoutRequested, and the subscriber decides
 * what follows.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Infrastructure;
using RENVENIA.Models;
using RENVENIA.ViewModels.Pages;
using System;

namespace RENVENIA.ViewModels;

/// <summary>
/// The main window: the signed-in employee's header, page navigation and the menu of dialogs.
/// Each menu entry is shown and enabled only where the employee's level has its permission.
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// The employee's LevelOfAccess fixes every flag below, and its IdEmployee and LevelOfAccess
    /// are passed on to pages and dialogs.
    /// </summary>
    private readonly Employee _employee;
    private readonly string _connectionString;
    /// <summary>
    /// One dialog service is created here and handed to the Students and Statements pages, so menu
    /// dialogs and page dialogs go through the same instance.
    /// </summary>
    private readonly IDialogService _dialogs = new DialogService();
    private readonly NavigationService _navigation;

    [ObservableProperty] private ViewModelBase? _currentPage;

    /// <summary>
    /// With no subscriber the Logout command has no effect.
    /// </summary>
    public event Action? LogoutRequested;

    public string EmployeeFio => _employee.Fio;
    public string AccessLevelName => AccessLevel.GetName(_employee.LevelOfAccess);

    /// <summary>
    /// These flags are set once in the constructor and never change, so the commands gated by them
    /// keep the same CanExecute result for the window's life; a different level needs a new
    /// MainViewModel.
    /// </summary>
    public bool IsHeadAdministrator { get; }
    public bool CanManageEmployees { get; }
    public bool CanRunCompetition { get; }
    public bool CanViewReceptionHours { get; }
    public bool CanEditReferences { get; }
    public bool CanAcceptDocuments { get; }
    public bool CanAddEditStudents { get; }

    public MainViewModel(Employee employee, string connectionString)
    {
        _employee = employee;
        _connectionString = connectionString;

        // Each flag is AccessLevel.Can for one permission, except IsHeadAdministrator, which is an
        // exact level comparison: only that level gets the dashboard, whatever Can grants to other
        // levels.
        short level = employee.LevelOfAccess;
        IsHeadAdministrator = level == AccessLevel.HeadAdministrator;
        CanManageEmployees = AccessLevel.Can(level, Permission.ManageEmployees);
        CanRunCompetition = AccessLevel.Can(level, Permission.RunCompetition);
        CanViewReceptionHours = AccessLevel.Can(level, Permission.ViewReceptionHours);
        CanEditReferences = AccessLevel.Can(level, Permission.EditReferences);
        CanAcceptDocuments = AccessLevel.Can(level, Permission.AcceptDocuments);
        CanAddEditStudents = AccessLevel.Can(level, Permission.AddEditStudents);

        // Must be created after the flags and before the first navigation just below, which uses
        // it; CreatePage is passed as the page factory.
        _navigation = new NavigationService(this, CreatePage);

        // The dashboard is the head administrator's start page; everyone else starts on Students.
        if (IsHeadAdministrator) NavigateToDashboard();
        else NavigateToStudents();
    }

    /// <summary>
    /// Builds a fresh view model for the requested type on every call, so a page's constructor
    /// loads its data again each time it is built. A type not listed here throws ArgumentException
    /// naming the type.
    /// </summary>
    private ViewModelBase CreatePage(Type type)
    {
        if (type == typeof(StudentsViewModel)) return new StudentsViewModel(_dialogs, _employee, _connectionString);
        if (type == typeof(StatementsViewModel)) return new StatementsViewModel(_dialogs, _employee, _connectionString);
        if (type == typeof(ProfileViewModel)) return new ProfileViewModel(_employee, _connectionString);
        if (type == typeof(NotificationsViewModel)) return new NotificationsViewModel(_connectionString);
        if (type == typeof(DashboardViewModel)) return new DashboardViewModel(_connectionString);
        throw new ArgumentException("Неизвестная страница: " + type.Name);
    }

    // Страницы
    [RelayCommand] private void NavigateToStudents() => _navigation.NavigateTo<StudentsViewModel>();
    [RelayCommand] private void NavigateToStatements() => _navigation.NavigateTo<StatementsViewModel>();
    [RelayCommand] private void NavigateToProfile() => _navigation.NavigateTo<ProfileViewModel>();
    [RelayCommand] private void NavigateToNotifications() => _navigation.NavigateTo<NotificationsViewModel>();
    /// <summary>
    /// The constructor calls this method directly rather than through the command, so the
    /// IsHeadAdministrator gate only affects bound controls.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsHeadAdministrator))] private void NavigateToDashboard() => _navigation.NavigateTo<DashboardViewModel>();

    // Меню
    [RelayCommand(CanExecute = nameof(CanManageEmployees))] private void ShowEmployees() => _dialogs.ShowEmployees();
    [RelayCommand(CanExecute = nameof(CanRunCompetition))] private void ShowCompetition() => _dialogs.ShowCompetition();
    /// <summary>
    /// Unlike the other dialogs, the reception dialog is given the employee's level with the call;
    /// viewing is gated here by ViewReceptionHours.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanViewReceptionHours))] private void ShowReception() => _dialogs.ShowReception(_employee.LevelOfAccess);
    /// <summary>
    /// All eight reference-book dialogs from here down share the single EditReferences permission.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowFaculty() => _dialogs.ShowFaculty();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowSections() => _dialogs.ShowSections();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowSocialCategories() => _dialogs.ShowSocialCategories();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowSocialWork() => _dialogs.ShowSocialWork();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowEvents() => _dialogs.ShowEvents();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowEventTemplates() => _dialogs.ShowEventTemplates();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowStudentStatuses() => _dialogs.ShowStudentStatuses();
    [RelayCommand(CanExecute = nameof(CanEditReferences))] private void ShowBanks() => _dialogs.ShowBanks();
    [RelayCommand(CanExecute = nameof(CanAcceptDocuments))] private void ShowUndocumentedStudents() => _dialogs.ShowUndocumentedStudents();
    /// <summary>
    /// Import uses AddEditStudents, the same permission that enables adding students on the
    /// Students page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddEditStudents))] private void ShowImportStudents() => _dialogs.ShowImportStudents();

    [RelayCommand] private void Logout() => LogoutRequested?.Invoke();
}
