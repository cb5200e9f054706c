/*
 * Result of the cabinet-entry procedure: the cabinet and user, whether anything changed, creation
 * and update flags, and praticien counts for creations, deletions and activations.
 */
namespace TorleZa.JaModel.Procedures
{
    public class ManageCabinetEntries
    {
        public ManageCabinetEntries()
        {

        }
        public Cabinet Cabinet { get; set; }
        public User User {get;set;}
        public bool HasChanged { get; set; }

        public bool CabinetHasBeenCreated { get; set; }
        public bool CabinetHasBeenUpdated { get; set; }
        public bool UserHasBeenCreated { get; set; }
        public bool UserHasBeenUpdated { get; set; }
        public int NbPraticiensCreated { get; set; }
        public int NbPraticiensDeletions { get; set; }
        public int NbPraticiensActivations { get; set; }
    }
}
