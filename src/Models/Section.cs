/*
 * Data record pairing a section id with its title.
 */
namespace RENVENIA.Models
{
    public class Section
    {
        public int IDSection { get; set; }
        public string Title { get; set; } = "";
    }
}
