/*
 * Loads, builds, saves and uploads the root JSON model of the cabinet. The stored file at
 * PathManager.PathJSon is read in several variants, each replacing a different part of the stored
 * data with fresh data from CabinetManager and PraticienManager. sendConfiguration fills every
 * provider's dates from SlotManager and posts the root through RequestHelper.
 * sendConfigurationByUpdate refreshes one provider, and CompareDate turns the difference between
 * stored and new days into per-day delete and add requests. The instance field root is shared
 * state: the constructor fills it, and the send, save and update methods read it.
 */
using Business.Data.Helpers;
using JsonModel;
using ManagerDAL.Helpers;
using Cyvelix.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ManagerDAL.Manager
{
    //Ce manager joue un rôle de chef d'orchestre

    public class RootManager
    {
        /// <summary>
        /// Only GetRootJSON and GetUpdateRootJSON assign this field, and each closes it right after
        /// reading the file.
        /// </summary>
        private FileStream stream;
        private static byte room;

        /// <summary>
        /// The in-memory model. The constructor sets it, either from the file or as a new object,
        /// and the send, save and update methods need it to be non-null.
        /// </summary>
        public RootObject root;

        /// <summary>
        /// Returns the id stored in the JSON file. When the file can't be read (GetRootSansSlot
        /// returns null) or has no id, the id comes from ConstHelper, read from the Cyvelix path.
        /// </summary>
        public static string GetIDCabinet()
        {
            RootObject temp = GetRootSansSlot();

            if (temp != null && temp.id != null)
                return temp.id;
            else
                return ManagerDAL.Helpers.ConstHelper.GetIDCabinet(PathManager.PathCyvelix);
        }

        public RootManager()
        {
            // After construction the JSON file exists and root is set. A failed read inside
            // GetRootJSON is only logged, because its boolean is ignored here.
            ifexistorCreateRoot();
        }
        
        
        public bool GetRootJSON()
        {
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                // OpenOrCreate creates an empty file if none exists. The whole content is copied
                // into a MemoryStream as UTF-8 and the file is closed before deserialising, so the
                // file isn't held open while ReadObject runs.
                stream = new FileStream(PathManager.PathJSon, FileMode.OpenOrCreate);
                StreamReader sr = new StreamReader(stream);
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(sr.ReadToEnd()));
                stream.Close();


                root = new RootObject();
                root = (RootObject)ser.ReadObject(ms);
                // Model.Id takes the stored id, so later code that reads Model.Id sees the id from
                // the file.
                Model.Id = root.id;
                // The stored info and providers are thrown away and replaced with current data
                // from the managers. Only id and any other stored members survive from the file.
                root.info = CabinetManager.GetInfoCabinetinJson();
                root.providers = PraticienManager.GetAllPraticiensinJson();
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Problème lors de recupération du JSON rootObject", e);
                return false;
            }
             return true;
        }

        public bool GetUpdateRootJSON()
        {
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                stream = new FileStream(PathManager.PathJSon, FileMode.OpenOrCreate);
                StreamReader sr = new StreamReader(stream);
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(sr.ReadToEnd()));
                stream.Close();
                
                root = new RootObject();
                root = (RootObject)ser.ReadObject(ms);
                Model.Id = root.id;
              
                // Unlike GetRootJSON, info is cleared rather than reloaded, so only the provider
                // list is refreshed.
                root.info = null;
                root.providers = PraticienManager.GetAllPraticiensinJson();
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Problème lors de recupération du JSON rootObject", e);
                return false;
            }
            return true;
        }

        public static RootObject GetRootWithSlot()
        {
            // Returns null on any read or parse failure. Callers such as CompareDate and
            // UpdateRootToJSON check for that or hit a NullReferenceException.
            RootObject root = new RootObject();
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                FileStream stream = new FileStream(PathManager.PathJSon, FileMode.OpenOrCreate);
                StreamReader sr = new StreamReader(stream);
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(sr.ReadToEnd()));
                stream.Close();

                root = new RootObject();
                root = (RootObject)ser.ReadObject(ms);
                // The stored providers, including their saved dates, are kept as read. Only info
                // is cleared.
                root.info = null;
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Problème lors de recupération du JSON rootObject", e);
                return null;
            }
            return root;
        }

        public static RootObject GetRootSansSlot()
        {
            RootObject root = new RootObject();
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                FileStream stream = new FileStream(PathManager.PathJSon, FileMode.OpenOrCreate);
                StreamReader sr = new StreamReader(stream);
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(sr.ReadToEnd()));
                stream.Close();

                root = new RootObject();
                root = (RootObject)ser.ReadObject(ms);
                root.info = null;
                // The stored providers are replaced with the current list from PraticienManager,
                // and info is cleared.
                root.providers = PraticienManager.GetAllPraticiensinJson();
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Problème lors de recupération du JSON rootObject", e);
                return null;
            }
            return root;
        }

        /// <summary>
        /// num indexes root.providers and Praticien is the practitioner number passed to
        /// SlotManager. Returns false when root is missing, Praticien is 0, slot retrieval throws,
        /// or CompareDate yields null.
        /// </summary>
        public bool sendConfigurationByUpdate(int num, int Praticien, byte room = 1)
        {
            if (root == null || Praticien == 0)
                return false;
          
            try
            {
                // Fetches fresh slots for the practitioner. CompareDate then sends the per-day
                // changes against the stored file and returns the list assigned to this provider.
                root.providers[num].dates = CompareDate(SlotManager.GetSlotModelCyvelix(IntervalManager.GetIntervalJson(), Praticien, false), num);
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Impossible de récupérer les slots de cyvelix disponible", e);
                return false;
            }
            // CompareDate returns null when the stored file has no dates for this index, so a
            // first refresh of a provider ends here with false.
            if (root.providers[num].dates == null)
                return false;

            return true;
        }

        /// <summary>
        /// Fills the dates of the first numberOfPraticien providers, then uploads root. Returns
        /// false if root is null, the count is 0, or any provider's slots fail. A bad upload
        /// response is only logged, and the method still returns true.
        /// </summary>
        public bool sendConfiguration(int numberOfPraticien)
        {
            if (root == null || numberOfPraticien == 0)
                return false;
            
            //Remplie root 
            try
            {
                int temp = 0;

                // i only counts iterations, and temp is the index actually used. For
                // numberOfPraticien = 3, i runs 1, 2, 3 while temp runs 0, 1, 2. root.providers
                // and GetAllPraticiens() must both have at least that many entries in the same
                // order.
                for (int i = 1; i < numberOfPraticien + 1; i++)
                {
                    try
                    {
                        // The practitioner's id is parsed from the string id of the matching entry
                        // in GetAllPraticiens. A non-numeric id throws, which ends the whole
                        // method with false.
                        root.providers[temp].dates = SlotManager.GetSlotModelCyvelix(IntervalManager.GetIntervalJson(), int.Parse(PraticienManager.GetAllPraticiens()[temp].id),false);
                        CyvelixLog.Info("Nombre de jour envoyée " + IntervalManager.GetIntervalJson().NbrJour);
                        temp++;
                    }
                    catch (Exception e)
                    {
                        CyvelixLog.Error("Impossible de récupérer les slots de cyvelix disponible", e);
                        return false;
                    }
                }

                // The entire root, with every provider's freshly filled dates, is posted in one
                // request. The returned string is expected to be JSON matching UploadReponse.
                string uploadresponse = RequestHelper.SendConfigTime(root);
               
                // This inner catch keeps a response that can't be parsed from failing the call.
                // The upload has already happened, so only the summary log is lost.
                try
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UploadReponse));

                    System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(uploadresponse));

                    UploadReponse reponse = (UploadReponse)ser.ReadObject(ms);

                    CyvelixLog.Info("il y a " + reponse.slotsStored + " créneau horaire envoyée dont " + reponse.Slot_Warnings + " de problèmatique");
                }
                catch (Exception e)
                {
                    CyvelixLog.Error("Problème lors l'envoi du modelUpload et des slots", e);
                }
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Problème lors l'envoi du modelUpload et des slots", e);                
                return false;
            }
            return true;
        }

        public bool ifexistorCreateRoot()
        {
            // A file that exists but has length 0 counts as missing, so it is rebuilt rather than
            // parsed.
            if (File.Exists(PathManager.PathJSon) && new FileInfo(PathManager.PathJSon).Length != 0)
            {
                GetRootJSON();
                return true;
            }
            else
            {
                // A new root carries only the cabinet id. It is written immediately so that later
                // reads of PathJSon find a valid JSON object.
                root = new RootObject();
                root.id = CabinetManager.GetIdCabinet();
                Model.Id = root.id;
                // The directory is created first because File.Create fails when the parent
                // directory is absent.
                if (!Directory.Exists(PathManager.PathDirectoryJSon))
                    Directory.CreateDirectory(PathManager.PathDirectoryJSon);
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                using (FileStream fs = File.Create(PathManager.PathJSon))
                {
                    ser.WriteObject(fs, root);
                }
            }
            return true;
        }

        /// <summary>
        /// Overwrites the JSON file with the current root, including any dates filled by
        /// sendConfiguration. Returns false if root is null or writing throws.
        /// </summary>
        public bool SaveRootToJSON()
        {
            if (root == null)
                return false;
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                // File.Create truncates an existing file, so the previous content is fully
                // replaced rather than merged.
                using (FileStream fs = File.Create(PathManager.PathJSon))
                {
                    ser.WriteObject(fs, root);
                }
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Impossible d'enregistrer le Json principale", e);
                return false;

            }

            return true;
        }

        /// <summary>
        /// Static variant that serialises the given object instead of root. Its path is built from
        /// the directory and a fixed file name rather than from PathManager.PathJSon.
        /// </summary>
        public static bool SaveTestRootToJSON(RootObject testRoot)
        {
            if (testRoot == null)
                return false;
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                using (FileStream fs = File.Create(PathManager.PathDirectoryJSon + "\\root.json"))
                {
                    ser.WriteObject(fs, testRoot);
                }
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Impossible d'enregistrer le Json principale", e);
                return false;

            }

            return true;
        }

        /// <summary>
        /// Compares the new days with those stored for index provider. Stored days missing from the
        /// new list are deleted through RequestHelper, and new or changed days are re-sent with
        /// AddByday. The method returns the new list when stored dates exist. Otherwise it returns
        /// Listnewdate, which is only assigned inside that branch and so is null there.
        /// </summary>
        public static List<Date> CompareDate(List<Date> ListNewdate, int provider)
        {
            CyvelixLog.Info("Comparaison des dates");
            List<Date> Listolddates;
            List<Date> Listnewdate = null;

            if (ListNewdate == null)
                return null;

            try
            {
                RootObject rootold = RootManager.GetRootWithSlot();
                // This checks that the list is non-empty but not that provider is in range. An
                // out-of-range index throws and is handled by the catch below.
                if (rootold != null && rootold.providers.Count > 0 && rootold.providers[provider].dates != null)
                {

                    Listnewdate = rootold.providers[provider].dates;
                    CyvelixLog.Info("récupération des dates pour le praticien N°" + provider + Listnewdate?.Count);
                    if (Listnewdate != null)
                        Listolddates = new List<Date>(Listnewdate);
                    else
                        Listolddates = new List<Date>();
                    /// on supprime l'ancienne date et le slot de patient existant dans le json et dans cyvelix
                    Boolean existdate = false;
                    // Listnewdate holds the stored dates here. Each stored day whose date string
                    // matches none of the new days is deleted by day. Matching is exact string
                    // equality, so both lists must use the same date format.
                    foreach (Date Olddate in Listnewdate)
                    {
                        existdate = false;
                        foreach (Date i in ListNewdate)
                        {
                            if (Olddate.date == i.date)
                                existdate = true;
                        }
                        if (!existdate)
                        {
                            // The stored string is parsed with DateTime.Parse. A string that can't
                            // be parsed throws and ends the comparison through the catch.
                            RequestHelper.DeleteByday(DateTime.Parse(Olddate.date), provider);
                            Listolddates.RemoveAll(i => i.date == Olddate.date);
                        }
                    }
                    /// compare les creneaux et rajoute une date ou un creneau
                    foreach (Date j in ListNewdate)
                    {
                        // Each new day is matched against the stored days by date string. New days
                        // with no stored match are sent whole through AddByday further down.
                        existdate = false;

                        foreach (Date Olddate in Listnewdate)
                        {
                            if (Olddate.date == j.date)
                            {
                                existdate = true;
                                // The ?. means a day whose slots are null on both sides counts as
                                // equal (null == null), and the loop below then does nothing.
                                if (Olddate.slots?.Count == j.slots?.Count)
                                {
                                    // Slots are compared pairwise by position. AddByday runs once
                                    // for every mismatching pair, so a day with two changed slots
                                    // is sent twice.
                                    for (int num = 0; num < Olddate.slots?.Count; num++)
                                    {
                                        if (Olddate.slots[num].start != j.slots[num].start || Olddate.slots[num].end != j.slots[num].end)
                                        {
                                            RequestHelper.AddByday(j,provider);
                                            Listolddates.RemoveAll(i => i.date == Olddate.date);
                                            Listolddates.Add( j);
                                        }
                                    }
                                }
                                else
                                {
                                    // A differing slot count means the day changed, so the whole
                                    // new day is sent once.
                                    RequestHelper.AddByday(j, provider);
                                    Listolddates.RemoveAll(i => i.date == Olddate.date);
                                    Listolddates.Add( j);
                                }
                            }
                        }
                        if (!existdate)
                        {
                            RequestHelper.AddByday(j, provider);
                            Listolddates.Add(j);
                        }
                    }
                    // The new list is returned even when delete or add requests were issued, so
                    // the caller stores exactly what SlotManager produced.
                    return ListNewdate;
                }
                else
                {
                    CyvelixLog.Info("Envoi de l'ancienne liste");
                return Listnewdate;
                }
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Envoi de l'ancienne liste", e);
                return Listnewdate;
            }

        }
       
        /// <summary>
        /// Rewrites the file from a fresh read of the stored root, copying in only the dates of
        /// root.providers[idPraticien]. Every other provider keeps its stored content.
        /// </summary>
        public bool UpdateRootToJSON(int idPraticien)
        {
            if (root == null)
                return false;

            RootObject rootold = RootManager.GetRootWithSlot();
            // This lookup is outside the try, so an out-of-range idPraticien throws to the caller
            // instead of returning false.
            var temp = root.providers?[idPraticien].dates;
            CyvelixLog.Info("Debut de la mise à jour du json");
            try
            {
                if (temp != null)
                {
                    // If GetRootWithSlot returned null, this throws and the catch returns false.
                    rootold.providers[idPraticien].dates = temp;
                }

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

                // The reread stored object is written, not root. Changes held in root for other
                // providers or for info are not saved here.
                using (FileStream fs = File.Create(PathManager.PathJSon))
                {
                    ser.WriteObject(fs, rootold);
                }
            }

            catch (Exception e)
            {
               CyvelixLog.Error("Impossible d'enregistrer le Json principale", e);
                return false;

            }

            return true;
        }
    }
}
