/*
 * Data record for an event: title, date, the id of its section and its number of places.
 */
namespace RENVENIA.Models
{
    public class Event
    {
        public int IdEvent { get; set; }
        public string TitleEvent { get; set; } = "";
        public DateTime DateOfEvent { get; set; }
        public int IDSection { get; set; }
        public int NumberOfPlaces { get; set; }
    }
}
