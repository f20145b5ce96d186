using RENVENIA.Data;
using RENVENIA.Models;

namespace RENVENIA.Services;

/// <summary>
/// Sign-in by FIO and password, and the password change of the Profile page.
/// </summary>
public class AuthService
{
    private readonly IEmployeeRepository _repo;

    public AuthService(IEmployeeRepository repo) => _repo = repo;

    /// <summary>The employees offered for sign-in, ordered by FIO.</summary>
    public List<Employee> GetActiveEmployees() => _repo.GetActiveEmployees();

    /// <summary>
    /// Returns the employee, or null for an unknown FIO, a dismissed employee or a wrong password.
    /// </summary>
    public Employee? Login(string fio, string password)
    {
        var emp = _repo.GetByFio(fio);
        if (emp == null || emp.Dismissed) return null;
        return PasswordHasher.Verify(password, emp.PasswordOfEmployee) ? emp : null;
    }

    /// <summary>
    /// Stores the hash of the new password when the current one is right; returns false otherwise.
    /// </summary>
    public bool ChangePassword(string fio, string currentPassword, string newPassword)
    {
        var emp = _repo.GetByFio(fio);
        if (emp == null || !PasswordHasher.Verify(currentPassword, emp.PasswordOfEmployee)) return false;
        _repo.UpdatePassword(emp.IdEmployee, PasswordHasher.Hash(newPassword));
        return true;
    }
}
