/*
 * These tests check the employee repository together with AuthService against the freshly reset
 * database. They cover sign-in by short name and password, changing a password, creating an
 * employee with the next id and a hashed password, updating details without touching the password
 * or dismissal, and dismissal hiding an employee from active lists. The seeded administrator, id
 * 1, is the only employee when each test starts.
 */
namespace RENVENIA.Tests;

public class EmployeeTests : DbTest
{
    /// <summary>
    /// One repository is built per test instance on the shared connection string.
    /// </summary>
    private readonly MySqlEmployeeRepository _repo = new(Cs);

    [Fact]
    public void SignIn_WithSeededHeadAdministrator()
    {
        var emp = new AuthService(_repo).Login("Администратор", "admin");
        Assert.Equal(AccessLevel.HeadAdministrator, emp?.LevelOfAccess);
    }

    [Fact]
    public void SignIn_FailsForWrongPasswordDismissedUnknownOrUnhashed()
    {
        var auth = new AuthService(_repo);
        var id = _repo.CreateEmployee(new Employee { Fio = "Петров" }, "pw");
        _repo.SetDismissed(id, true);
        // This row is inserted directly with a plain-text password, so the stored value is not a
        // hash and Login must still refuse it.
        Exec("INSERT INTO Employees (IDEmployee, FIO, PasswordOfEmployee) VALUES (9, 'Сидоров', 'pw')");
        // These cover four refusals in order: a wrong password, a dismissed employee, a stored
        // password that is not hashed, and an unknown name.
        Assert.Null(auth.Login("Администратор", "wrong"));
        Assert.Null(auth.Login("Петров", "pw"));
        Assert.Null(auth.Login("Сидоров", "pw"));
        Assert.Null(auth.Login("Никто", "pw"));
    }

    [Fact]
    public void ChangePassword_ChecksCurrentAndStoresNewHash()
    {
        var auth = new AuthService(_repo);
        Assert.False(auth.ChangePassword("Администратор", "wrong", "new"));
        Assert.True(auth.ChangePassword("Администратор", "admin", "new"));
        Assert.Null(auth.Login("Администратор", "admin"));
        Assert.NotNull(auth.Login("Администратор", "new"));
    }

    [Fact]
    public void CreateEmployee_NextIdWithHashedPassword()
    {
        var id = _repo.CreateEmployee(new Employee { Fio = "Петров", FioFull = "Петров Пётр", LevelOfAccess = 3, Faculty = "ИТ" }, "secret");
        var emp = new AuthService(_repo).Login("Петров", "secret")!;
        // The new employee gets id 2 because the seeded administrator holds id 1. The tuple checks
        // that the full name, access level and faculty are stored.
        Assert.Equal((2, "Петров Пётр", (short)3, "ИТ"), (id, emp.FioFull, emp.LevelOfAccess, emp.Faculty));
    }

    [Fact]
    public void UpdateEmployee_KeepsPasswordAndDismissal()
    {
        var id = _repo.CreateEmployee(new Employee { Fio = "Петров", LevelOfAccess = 5 }, "pw");
        _repo.SetDismissed(id, true);
        // This Employee object carries no password and no Dismissed value. The assertions below
        // show that both keep their earlier state.
        _repo.UpdateEmployee(new Employee { IdEmployee = id, Fio = "Иванов", FioFull = "Иванов И.", LevelOfAccess = 2, Faculty = "ФМ" });
        var emp = _repo.GetById(id)!;
        Assert.Equal(("Иванов", "Иванов И.", (short)2, "ФМ", true), (emp.Fio, emp.FioFull, emp.LevelOfAccess, emp.Faculty, emp.Dismissed));
        Assert.True(PasswordHasher.Verify("pw", emp.PasswordOfEmployee));
    }

    [Fact]
    public void Dismissed_LeaveActiveListsUntilReturned()
    {
        var id = _repo.CreateEmployee(new Employee { Fio = "Петров", LevelOfAccess = 5 }, "pw");
        _repo.SetDismissed(id, true);
        Assert.Equal(["Администратор"], new AuthService(_repo).GetActiveEmployees().Select(e => e.Fio));
        // Without the flag, GetAllEmployees leaves out dismissed employees. Its columns use
        // display headers such as "ФИО".
        Assert.Equal(["Администратор"], Col(_repo.GetAllEmployees(), "ФИО"));
        var all = _repo.GetAllEmployees(includeDismissed: true);
        // With includeDismissed, the administrator comes first. Role and status come back as
        // display text, and access level 5 shows as "Активист".
        Assert.Equal(["Главный администратор", "Активист"], Col(all, "Роль"));
        Assert.Equal(["Активен", "Деактивирован"], Col(all, "Статус"));
        _repo.SetDismissed(id, false);
        // Clearing the flag puts the employee back into GetActiveEmployees.
        Assert.Equal(2, _repo.GetActiveEmployees().Count);
    }
}
