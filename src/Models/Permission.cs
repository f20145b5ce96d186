/*
 * Each member has an explicit number, so reordering or inserting members leaves existing
 * permission values unchanged.
 */
namespace RENVENIA.Models;

/// <summary>
/// Перечень операций, которые можно запретить сотруднику.
/// </summary>
public enum Permission
{
    ViewStudents = 0,
    AddEditStudents = 1,
    ViewStatements = 2,
    CreateStatements = 3,
    EditStatements = 4,
    DeleteStatements = 5,
    AcceptDocuments = 6,
    RunCompetition = 7,
    ViewReceptionHours = 8,
    EditReceptionHours = 9,
    EditReferences = 10,
    ManageEmployees = 11,
}
