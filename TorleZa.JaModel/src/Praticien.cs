/*
 * Praticien entity extending BaseModel with identity, contact and display data, an optional User
 * link, its fauteuils, and an SMS account, SMS configuration and sent SMS items.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Praticien : BaseModel
    {
        public Praticien()
        {
            // Only Fauteuils is initialized; SmsItems stays null until something assigns it.
            Fauteuils = new List<Fauteuil>();
        }
        public int PraticienId { get; set; }

        public int? UserId { get; set; }
        public virtual User User { get; set; }
        public short IndexPraticienCabinet { get; set; }
        public string Civilite { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Initiales { get; set; }
        public int Couleur { get; set; }
        public Byte[] Avatar { get; set; }
        public string Titre { get; set; }
        public string Observation { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public string PraticienExterneId { get; set; }

        public ICollection<Fauteuil> Fauteuils { get; set; }

        /// <summary>
        /// Nullable, so null means no linked SmsAccount id.
        /// </summary>
        public int? SmsAccountId { get; set; }
        
        public virtual SmsAccount SmsAccount { get; set; }

        public virtual ICollection<SmsItem> SmsItems { get; set; }

        public virtual SmsConfiguration SmsConfiguration { get; set; }

        /// <summary>
        /// Computed on each read, not stored. It is formed like Patient.ToString, so a null
        /// Civilite leaves a leading space.
        /// </summary>
        public string FullName 
        { 
            get
            {
                return $"{Civilite} {Nom} {Prenom}";
            } 
        }
    }

}
