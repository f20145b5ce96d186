/*
 * Declares lookups of active employees or one employee by FIO, and password updates.
 */
using RENVENIA.Models;

namespace RENVENIA.Data;

public interface IEmployeeRepository
{
    List<Employee> GetActiveEmployees();
    Employee? GetByFio(string fio);
    void UpdatePassword(int idEmployee, string hashedPassword);
}
