/*
 * Data record for a faculty, identified only by its title, which starts empty.
 */
namespace RENVENIA.Models
{
    public class Faculty
    {
        public string Title { get; set; }

        public Faculty()
        {
            Title = "";
        }
    }
}
