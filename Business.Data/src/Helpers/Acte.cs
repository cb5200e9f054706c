/*
 * Holds an act's description text and its duration as an integer.
 */
namespace Business.Data.Helpers
{
    public class Acte
    {
        public string  Description { get; set; }
        public int Duration { get; set; }
    }
}
