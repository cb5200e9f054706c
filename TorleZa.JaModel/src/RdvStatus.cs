/*
 * Maps a status id to a JaRdvStatus and its description.
 */
namespace TorleZa.JaModel
{
    public class RdvStatus
    {
        public int RdvStatusId { get; set; }
        public JaRdvStatus Status { get; set; }
        public string Description { get; set; }
    }
}
