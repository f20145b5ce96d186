/*
 * Numbers the employee access levels, gives each a display name and decides which actions a level
 * may perform.
 */
namespace RENVENIA.Models
{
    public static class AccessLevel
    {
        /// <summary>
        /// A lower number means more rights: the checks below use &lt;=, so level 1 passes every
        /// check that level 2 passes.
        /// </summary>
        public const short HeadAdministrator = 1;
        public const short Administrator = 2;
        public const short CommissionChair = 3;
        public const short ProfBureauChair = 4;
        public const short Activist = 5;

        /// <summary>
        /// Levels outside 1–5 get a generic label with the number appended, e.g. 7 gives "Уровень
        /// 7".
        /// </summary>
        public static string GetName(short level) => level switch
        {
            HeadAdministrator => "Главный администратор",
            Administrator => "Администратор",
            CommissionChair => "Председатель комиссии",
            ProfBureauChair => "Председатель профбюро",
            Activist => "Активист",
            _ => "Уровень " + level
        };

        /// <summary>
        /// Example: level 4 may add students and run the competition but may not edit reception
        /// hours, which needs level 2 or lower. Any permission not listed in the switch is denied.
        /// </summary>
        public static bool Can(short level, Permission p) => p switch
        {
            Permission.ViewStudents => true,
            Permission.AddEditStudents => level <= ProfBureauChair,
            Permission.ViewStatements => true,
            Permission.CreateStatements => true,
            Permission.EditStatements => true,
            Permission.DeleteStatements => true,
            Permission.AcceptDocuments => true,
            Permission.RunCompetition => level <= ProfBureauChair,
            Permission.ViewReceptionHours => true,
            Permission.EditReceptionHours => level <= Administrator,
            Permission.EditReferences => level <= Administrator,
            Permission.ManageEmployees => level <= Administrator,
            _ => false
        };
    }
}
