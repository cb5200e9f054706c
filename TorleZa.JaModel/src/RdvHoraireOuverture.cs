/*
 * Opening hours of one fauteuil per weekday, with closed-day and continuous-day flags and optional
 * morning and afternoon open and close times.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class RdvHoraireOuverture : BaseModel
    {
        public int RdvHoraireOuvertureId { get; set; }
        public int FauteuilId { get; set; }
        public Fauteuil Fauteuil { get; set; }
        public bool EstSemainePaire { get; set; }
        public short JourSemaine { get; set; }
        public bool EstJourneeFermee { get; set; }
        public bool EstJourneeContinue { get; set; }
        /// <summary>
        /// Each of these four times may be null.
        /// </summary>
        public DateTime? OuvertureAM { get; set; }
        public DateTime? FermetureAM { get; set; }
        public DateTime? OuverturePM { get; set; }
        public DateTime? FermeturePM { get; set; }
    }

}
