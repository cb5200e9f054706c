/*
 * Zone within a Country: a code and a description, with a required CountryId.
 */
using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Zone
    {
        public Zone()
        {

        }

        public int ZoneId { get; set; }
        public int CountryId {get; set;}
        public string Code { get; set; }

        public string Description { get; set; }
        
        public virtual Country Country { get; set; }
    }

}
