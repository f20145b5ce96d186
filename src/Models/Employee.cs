/*
 * Plain data record for an employee account. LevelOfAccess follows the numbering in AccessLevel,
 * where lower means more rights. DateTimeLogin is null when no login time is stored.
 */
namespace RENVENIA.Models
{
    public class Employee
    {
        public int IdEmployee { get; set; }
        public string Fio { get; set; } = "";
        public string FioFull { get; set; } = "";
        public short LevelOfAccess { get; set; }
        public string PasswordOfEmployee { get; set; } = "";
        public DateTime DateOfRegistration { get; set; }
        public DateTime? DateTimeLogin { get; set; }
        public bool Dismissed { get; set; }
        public string Faculty { get; set; } = "";
        public string BarCode { get; set; } = "";
        public bool SetMark { get; set; }
        public bool Hostel { get; set; }
    }
}
