/*
 * Data record for a filed statement. IdStudent is a string because it holds the student number,
 * matching Student.StudentNumber.
 */
namespace RENVENIA.Models
{
    public class Statement
    {
        public int IdStatement { get; set; }
        public DateTime DateOfFiling { get; set; }
        public string IdStudent { get; set; } = "";
        public int IdSection { get; set; }
        public int IdEvent { get; set; }
        public int IdEmployee { get; set; }
    }
}
