/*
 * Opens every modal window of the application. Each method builds a view model from its arguments
 * and the connection string held in AppState, and sets it as the DataContext of a new window. It
 * then calls ShowDialog, which blocks the caller until that window closes, so callers can refresh
 * data right after the call returns. Confirm is the one method that opens no window of its own; it
 * asks a yes/no question through a message box.
 */
using System.Windows;
using RENVENIA.ViewModels.Dialogs;
using RENVENIA.Views.Dialogs;

namespace RENVENIA.Infrastructure
{
    public class DialogService : IDialogService
    {
        public void ShowAddStudent()
        {
            // The connection string is read on every call, so a change to
            // AppState.ConnectionString applies to the next dialog opened.
            var vm = new AddStudentViewModel(AppState.ConnectionString);
            var win = new AddStudentDialog { DataContext = vm };
            // The view model has no reference to its window; it closes the dialog only by raising
            // RequestClose, which this handler turns into Close.
            vm.RequestClose += () => win.Close();
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the statement dialog with the student's number, name, group and faculty already
        /// supplied by the caller.
        /// </summary>
        public void ShowAddStatement(int employeeId, string studentNumber, string fio, string group, string faculty)
        {
            var vm = new AddStatementViewModel(employeeId, studentNumber, fio, group, faculty, AppState.ConnectionString);
            new AddStatementDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowAddStatement(int employeeId)
        {
            // Uses the same dialog, built from the employee id alone with the fromJournal flag set
            // and no student details.
            var vm = new AddStatementViewModel(employeeId, AppState.ConnectionString, fromJournal: true);
            new AddStatementDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowEditStatement(int statementId)
        {
            // Editing reuses the add-statement dialog and view model, built from the statement id
            // alone.
            var vm = new AddStatementViewModel(statementId, AppState.ConnectionString);
            new AddStatementDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowStudentCard(Models.Student student, int employeeId, short accessLevel)
        {
            // The employee id and access level are forwarded as given; this method does no
            // permission check of its own.
            var vm = new StatementCardViewModel(student, employeeId, accessLevel, AppState.ConnectionString);
            new StatementCardDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowEmployees()
        {
            var vm = new EmployeesViewModel(AppState.ConnectionString);
            new EmployeesWindow { DataContext = vm }.ShowDialog();
        }

        public void ShowCompetition()
        {
            var vm = new CompetitionViewModel(AppState.ConnectionString);
            new CompetitionWindow { DataContext = vm }.ShowDialog();
        }

        public void ShowReception(short accessLevel)
        {
            // accessLevel is passed through unchanged, so any limits on this window depend on the
            // view model.
            var vm = new ReceptionViewModel(accessLevel, AppState.ConnectionString);
            new ReceptionWindow { DataContext = vm }.ShowDialog();
        }

        public void ShowFaculty()
        {
            var vm = new FacultyViewModel(AppState.ConnectionString);
            new FacultyDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowSections()
        {
            var vm = new SectionViewModel(AppState.ConnectionString);
            new SectionDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowSocialCategories()
        {
            var vm = new SocialCategoryViewModel(AppState.ConnectionString);
            new SocialCategoryDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowEvents()
        {
            var vm = new EventsViewModel(AppState.ConnectionString);
            new EventsDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowEventTemplates()
        {
            var vm = new EventTemplateViewModel(AppState.ConnectionString);
            new EventTemplateDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowUndocumentedStudents()
        {
            var vm = new UndocumentedStudentsViewModel(AppState.ConnectionString);
            new UndocumentedStudentsDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowStudentStatuses()
        {
            var vm = new StudentStatusViewModel(AppState.ConnectionString);
            new StudentStatusDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowSocialWork()
        {
            var vm = new SocialWorkViewModel(AppState.ConnectionString);
            new SocialWorkDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowImportStudents()
        {
            var vm = new ImportStudentsViewModel(AppState.ConnectionString);
            new ImportStudentsDialog { DataContext = vm }.ShowDialog();
        }

        public void ShowBanks()
        {
            var vm = new BankViewModel(AppState.ConnectionString);
            new BankDialog { DataContext = vm }.ShowDialog();
        }

        /// <summary>
        /// Returns true only when the user chooses Yes; any other result counts as a refusal.
        /// </summary>
        public bool Confirm(string message, string title = "Подтверждение")
            => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }
}
