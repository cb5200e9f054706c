/*
 * Status record with an id and a description, plus JaRdvStatus codes numbered 0 to 4.
 */
namespace TorleZa.JaModel
{
    public class RdvService
    {
        public int RdvServiceId { get; set; }
        public JaRdvStatus Status { get; set; }
        public string Description { get; set; }
    }
    public enum JaRdvStatus
    {
        Missed = 0,
        Excused = 1,
        Arrived = 2,
        Planned = 3,
        Confirmed = 4,
        /// <summary>
        /// These aliases share values, e.g. Arrive, ArrivedAndWait and Arrived are all 2.
        /// </summary>
        Manque = Missed,
        Excuse = Excused,
        Arrive = Arrived,
        ArrivedAndWait = Arrived
    }
}
