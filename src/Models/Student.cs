/*
 * Data record for a student: identity, group and faculty, contact and bank details, passport data
 * and two payment counters. StudentNumber is the key that statements refer to through IdStudent.
 * All dates are nullable, so an unknown entry, birth or passport date stays null instead of
 * becoming a default date.
 */
namespace RENVENIA.Models
{
    public class Student
    {
        public string StudentNumber { get; set; } = "";
        public string Fio { get; set; } = "";
        public string GenitiveFio { get; set; } = "";
        public DateTime? DateOfEntry { get; set; }
        public string EducationalGroup { get; set; } = "";
        public string AcademicStatus { get; set; } = "";
        public string FinancialStatus { get; set; } = "";
        public string Faculty { get; set; } = "";
        public string Phone { get; set; } = "";
        public string BankAccountNumber { get; set; } = "";
        public string Bank { get; set; } = "";
        public string PassportSeries { get; set; } = "";
        public string PassportId { get; set; } = "";
        public string PassportIssuingBy { get; set; } = "";
        public string Registration { get; set; } = "";
        public DateTime? PassportIssuingDate { get; set; }
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// StudentPaid and StudentMustPay are plain integers; nothing here ties one to the other.
        /// </summary>
        public int StudentPaid { get; set; }
        public int StudentMustPay { get; set; }
    }
}
