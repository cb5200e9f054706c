/*
 * Fauteuil entity extending BaseModel with a name, room, note, avatar bytes and color. It is tied
 * to one Praticien by PraticienId and also holds a Praticien list and its RdvZoneActe entries.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Fauteuil : BaseModel
    {
        public Fauteuil()
        {
            // Both lists start empty rather than null.
            Praticiens = new List<Praticien>();
            RdvZoneActes = new List<RdvZoneActe>();
        }
        public int FauteuilId { get; set; }
        public string Nom { get; set; }
        public string Salle { get; set; }
        public string Observation { get; set; }
        public int PraticienId { get; set; }
        public Praticien Praticien { get; set; }
        public Byte[] Avatar { get; set; }
        public int Couleur { get; set; }
        public int IndexFauteuilPerPraticienId { get; set; }

        public IList<Praticien> Praticiens { get; set; }

        public IList<RdvZoneActe> RdvZoneActes { get; set; }
    }

}
