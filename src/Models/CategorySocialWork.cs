/*
 * Data record for a social-work category: an id, a title and an OldCategory flag.
 */
namespace RENVENIA.Models
{
    public class CategorySocialWork
    {
        public int Id { get; set; }
        public string Title { get; set; } = "";
        public bool OldCategory { get; set; }
    }
}
