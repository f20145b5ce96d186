/*
 * Data record for one kind of social work, with its point value, its IDCat category id and an
 * old-entry flag.
 */
namespace RENVENIA.Models
{
    public class SocialWork
    {
        public int ID { get; set; }
        public int Point { get; set; }
        public int IDCat { get; set; }
        public bool OldSocialWork { get; set; }
        public string Title { get; set; } = "";
        public string Comment { get; set; } = "";
    }
}
