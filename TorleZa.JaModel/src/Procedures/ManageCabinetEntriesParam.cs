/*
 * Input to the cabinet-entry procedure: the cabinet GUID and time zone, a praticien count, and the
 * user's GUID, role name, praticien index and display name.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class ManageCabinetEntriesParam
    {
        public Guid CabinetGuid { get; set; }

        public string TimeZone { get; set; }

        public int NbPraticien { get; set; }
        public System.Guid UserGuid { get; set; }

        public string UserRoleName { get; set; }

        public int UserPraticienIndex {get;set;}

        public string UserFriendlyName { get; set; }

    }

}
