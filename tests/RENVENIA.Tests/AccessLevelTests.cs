/*
 * Checks AccessLevel.Can against a table of level, permission and expected grant. The table
 * includes the raw level 9, which still gets ViewStudents, and the out-of-range permission 99,
 * which is refused even to the head administrator.
 */
namespace RENVENIA.Tests;

public class AccessLevelTests
{
    [Theory]
    [InlineData(AccessLevel.ProfBureauChair, Permission.AddEditStudents, true)]
    [InlineData(AccessLevel.Activist, Permission.AddEditStudents, false)]
    [InlineData(AccessLevel.Activist, Permission.RunCompetition, false)]
    [InlineData(AccessLevel.Activist, Permission.DeleteStatements, true)]
    [InlineData(AccessLevel.Administrator, Permission.EditReceptionHours, true)]
    [InlineData(AccessLevel.CommissionChair, Permission.EditReferences, false)]
    [InlineData(AccessLevel.CommissionChair, Permission.ManageEmployees, false)]
    [InlineData((short)9, Permission.ViewStudents, true)]
    [InlineData(AccessLevel.HeadAdministrator, (Permission)99, false)]
    public void Can_GrantsByLevel(short level, Permission permission, bool expected)
        => Assert.Equal(expected, AccessLevel.Can(level, permission));
}
