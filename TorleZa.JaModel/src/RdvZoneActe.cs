/*
 * Named zone that links a fauteuil to one RdvType on a weekday, between an optional start and an
 * optional end.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class RdvZoneActe : BaseModel
    {
        public int RdvZoneActeId { get; set; }
        public int FauteuilId { get; set; }
        public Fauteuil Fauteuil { get; set; }
        public string Nom { get; set; }
        public int RdvTypeId { get; set; }
        public RdvType RdvType { get; set; }
        public short JourSemaine { get; set; }
        /// <summary>
        /// Either end may be null.
        /// </summary>
        public DateTime? DebutZone { get; set; }
        public DateTime? FinZone { get; set; }
    }

}
