/*
 * Declares the dialog calls the rest of the program makes; each Show method receives only the ids,
 * student data or access level its window needs, and Confirm returns the user's answer.
 */
namespace RENVENIA.Infrastructure;

public interface IDialogService
{
    void ShowAddStudent();
    /// <summary>
    /// This overload carries the student's number, name, group and faculty, while the next overload
    /// passes only the employee id.
    /// </summary>
    void ShowAddStatement(int employeeId, string studentNumber, string fio, string group, string faculty);
    void ShowAddStatement(int employeeId);
    void ShowEditStatement(int statementId);
    void ShowStudentCard(Models.Student student, int employeeId, short accessLevel);
    void ShowEmployees();
    void ShowCompetition();
    void ShowReception(short accessLevel);
    void ShowFaculty();
    void ShowSections();
    void ShowSocialCategories();
    void ShowEvents();
    void ShowEventTemplates();
    void ShowUndocumentedStudents();
    void ShowStudentStatuses();
    void ShowSocialWork();
    void ShowImportStudents();
    void ShowBanks();
    bool Confirm(string message, string title = "Подтверждение");
}
