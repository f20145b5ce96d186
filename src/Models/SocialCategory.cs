/*
 * Data record for a social category. Money is nullable, so a category may carry no sum, while
 * Priority and Point are short integers.
 */
namespace RENVENIA.Models
{
    public class SocialCategory
    {
        public int ID { get; set; }
        public string Title { get; set; } = "";
        public string FullTitle { get; set; } = "";
        public short Priority { get; set; }
        public short Point { get; set; }
        public decimal? Money { get; set; }
        public bool OldCategory { get; set; }
        public bool Visible { get; set; }
    }
}
