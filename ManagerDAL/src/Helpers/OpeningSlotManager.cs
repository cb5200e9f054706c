/*
 * Stores weekly opening hours for each provider as JSON files in PathManager.PathDirectoryJSon,
 * named ListOpeningSlot followed by the provider index. Each OpeningSlot holds one weekday and its
 * list of opening ranges. SaveOpeningSlot writes the whole list, and GetOpeningSlotinJson reads it
 * back with the same DataContractJsonSerializer type.
 */
namespace ManagerDAL.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using ManagerDAL.Manager;
    using Cyvelix.Core.Diagnostic;
    [DataContract]
    public class OpeningSlot
    {
        [DataMember]
        public DayOfWeek daysfWeek { get; set; }

        [DataMember]
        public List<LapsSlot> ListOpening { get; set; }
    }

    /// <summary>
    /// Has no DataContract attribute, so the serializer writes both public properties, debut and
    /// fin, under their own names.
    /// </summary>
    public class LapsSlot
    {
        public double debut { get; set; }
        public double fin { get; set; }
    }
    public class OpeningSlotManager
    {
        /// <summary>
        /// Overwrites the file for the provider, which is index 1 by default. Any failure is logged
        /// and gives false.
        /// </summary>
        public static bool SaveOpeningSlot(List<OpeningSlot> openingSlot, int providerIndex = 1)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<OpeningSlot>));

                using (FileStream opensJsonFile = File.Create(PathManager.PathDirectoryJSon+"\\ListOpeningSlot"+providerIndex + ".json"))
                {
                    serializer.WriteObject(opensJsonFile, openingSlot);
                }
            } catch
            {
                CyvelixLog.Error("Inpossible d'enregistrer la liste des horaires");
                return false;
            }

            return true;

        }
        /// <summary>
        /// Returns an empty list when the provider has no file. Read or parse errors are not caught
        /// here and reach the caller.
        /// </summary>
        public static List<OpeningSlot> GetOpeningSlotinJson(int providerIndex)
        {
            List<OpeningSlot> openingSlots = new List<OpeningSlot>();
            if (File.Exists(PathManager.PathDirectoryJSon + "\\ListOpeningSlot" + providerIndex + ".json"))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<OpeningSlot>));

                using (FileStream opensJsonFile = new FileStream(PathManager.PathDirectoryJSon + "\\ListOpeningSlot" + providerIndex + ".json", FileMode.OpenOrCreate))
                {
                    StreamReader reader = new StreamReader(opensJsonFile);
                    MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                    openingSlots = (List<OpeningSlot>)serializer.ReadObject(ms1);
                }
            }
            return openingSlots;
        }
    }
}
