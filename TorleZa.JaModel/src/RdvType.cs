/*
 * Appointment type of one praticien: a label, duration, color and note. It has linked appointments
 * and zones, and both lists start empty.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class RdvType : BaseModel
    {
        public RdvType()
        {
            RdvEvenements = new List<RdvEvenement>();
            RdvZoneActes = new List<RdvZoneActe>();
        }
        public int RdvTypeId { get; set; }
        /// <summary>
        /// Non-nullable, so every type carries a praticien id.
        /// </summary>
        public int PraticienId { get; set; }
        public virtual Praticien Praticien { get; set; }
        public string Libelle { get; set; }
        public int Duree { get; set; }
        public int Couleur { get; set; }
        public string Observation { get; set; }

        public virtual IList<RdvEvenement> RdvEvenements { get; set; }

        public virtual IList<RdvZoneActe> RdvZoneActes { get; set; }
    }
}
