/*
 * Loads booking reasons and saves edited lists back to JSON. Reasons come either from JSON files
 * in the JSON directory or from the AGENDA section of a CABINET INI file. There are two JSON
 * stores. ListBooking{id}.json holds one practitioner's list; getBookingreasons reads it and
 * SavetoJson writes it. The shared ListBooking.json is read by getBookingreasonsGeneral,
 * GetIdByName and GetIdColorByIdexterne, and written by SaveGeneraltoJson. Both JSON readers
 * assign the static ListBooking field, so it holds whichever list was read last.
 * GetIdColorByIdexterne turns an external reason id into an index into ColorActes, which
 * AppointementManager.AddAppointement then shifts into a colour bit.
 */
using Ini;
using JsonModel;
using Cyvelix.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ManagerDAL.Manager
{
   /// <summary>
   /// Manages the booking reasons (acts) and maps each one to a diary colour.
   /// </summary>
   public class BookingreasonsManager
    {
        /// <summary>
        /// Shared cache written and returned as the same instance by both JSON readers; nothing in
        /// this class reads it back, so every lookup rereads the file.
        /// </summary>
        static List<Booking> ListBooking;
        /// <summary>
        /// The position in this array is the colour index used by the diary, so the order must not
        /// change.
        /// </summary>
        public static string[] ColorActes = new string[] { "Noir", "Rouge", "Vert", "Maron", "Bleu", "Magenta", "Cyan", "Gris", "Gris clair", "Rouge clair", "Vert Clair",
        "Jaune", "Bleu Clair", "Magenta Clair", "Cyan clair", "Blanc" };
        /// <summary>
        /// Prefers the per-practitioner JSON file and falls back to the AGENDA section of
        /// CABINET{id}.INI. The fallback always returns 16 entries, one per colour.
        /// </summary>
        public static List<Booking> getBookingreasons(int id = 1)
        {
            // The per-id file wins whenever it exists, even when it fails to parse. In that case
            // null is returned and the INI is never consulted.
            if (ifJsonExist(id))
            {
                return getBookingreasonsJson(id);

            }
            else
            {
                List<Booking> ListBook = new List<Booking>();
                try
                {


                    // The INI path is built from the same id, so id 2 reads CABINET2.INI in the
                    // practice folder.
                    Ini.IniFile ini = new IniFile(PathManager.PathCyvelix + "\\CABINET" + id + ".INI");
                    // i follows the position in ColorActes, so each entry's Id equals its colour
                    // index: "Noir" gets 0 and "Blanc" gets 15.
                    int i = 0;
                    foreach (string item in ColorActes)
                    {
                        // An INI entry reads "name,minutes". An empty name or a missing comma
                        // gives a colour-only entry with no act.
                        string[] book = ini.IniReadValue("AGENDA", item).Split(',');
                        // For a value such as "Soin,30" the split gives ["Soin", "30"]; any fields
                        // after the second are ignored.
                        if (book.Length > 1 && book[0] != "")
                        {
                            // A non-numeric minutes field makes int.Parse throw, and the catch
                            // then discards the whole list and returns null.
                            ListBook.Add(new Booking { Id = i, NameActe = book[0], TimeActe = int.Parse(book[1]), ColorActe = item });

                        }
                        else
                        {
                            ListBook.Add(new Booking { Id = i, ColorActe = item });

                        }
                        i++;
                    }

                    return ListBook;



                }
                catch (Exception ex)
                {
                    CyvelixLog.Error("Echec lors de la récupération de la liste des booking", ex);

                    return null;
                }
            }
           
        }

        /// <summary>
        /// Without ListBooking.json this returns six built-in defaults. With the file, only entries
        /// marked JULIEMAILAPP are returned.
        /// </summary>
        public static List<Booking> getBookingreasonsGeneral()
        {
           List< Booking> ListBook = new List<Booking>();
            List<Booking> newListBook = new List<Booking>();
            // -1 selects the shared ListBooking.json rather than a per-practitioner file.
            if (ifJsonExist(-1))
            {
                // If the file cannot be read this is null, the foreach below throws, and the
                // second catch returns null.
                ListBook = getBookingreasonsJsonGeneral();

            }

            else
            {
                try
                {
                    // These defaults are returned as they are, without the JULIEMAILAPP filter
                    // below, and they are never written to disk.
                    ListBook.Add(new Booking { Id = 0,NameActe="Rendez - vous de contrôle", TimeActe = 45 , ColorActe = "noir"  });
                    ListBook.Add(new Booking{ Id = 1,NameActe = "Rendez - vous 1ère fois", TimeActe = 45 , ColorActe = "Gris" });
                    ListBook.Add(new Booking { Id = 2, NameActe = "Détartrage", TimeActe = 45, ColorActe = "Bleu" });
                    ListBook.Add(new Booking { Id = 3, NameActe = "Urgence / gêne / douleur", TimeActe = 45, ColorActe = "rouge" });
                    ListBook.Add(new Booking { Id = 4, NameActe = "Plan de traitement", TimeActe = 60, ColorActe = "vert" });
                    ListBook.Add(new Booking { Id = 5, NameActe = "Consultation enfant", TimeActe = 30, ColorActe = "maron" });
                    
                    return ListBook;
                }
                catch (Exception ex)
                {

                    CyvelixLog.Error("Impossible de récupérer la liste des booking", ex);
                    return null;
                }
            }
            try
            {
                foreach (var book in ListBook )
                {
                    // Entries with any other dayMiddle value are left out of the result but stay
                    // in the file.
                    if (book.dayMiddle == DayMiddle.JULIEMAILAPP)
                    {
                        newListBook.Add(book);

                    }
                   
                }

                return newListBook;
            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible de récupérer la liste des raisons", ex);
                return null;
            }

        }

        /// <summary>
        /// Retourne la liste des Booking reason
        /// </summary>
        private static List<Booking> getBookingreasonsJsonGeneral()
        {
            try
            {
                // The field is reset first, so after a failed read it holds an empty list while
                // the method returns null.
                ListBooking = new List<Booking>();

                MemoryStream ms = new MemoryStream();
                DataContractJsonSerializer js2 = new DataContractJsonSerializer(typeof(List<JsonModel.Booking>));
                // This stream is closed by hand but not on exceptions; FileMode.Open fails if the
                // file is missing.
                FileStream stream = new FileStream(PathManager.PathDirectoryJSon + "\\ListBooking.json", FileMode.Open) { Position = 0 };

                StreamReader reader = new StreamReader(stream);
                // The whole file is read as text and re-encoded as UTF-8, so the serializer works
                // from memory rather than from the file.
                MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                stream.Close();


                // GetIdByName, GetIdColorByIdexterne and SaveGeneraltoJson use this result
                // directly, so a null return surfaces as an exception that those callers catch.
                ListBooking = (List<Booking>)js2.ReadObject(ms2);
                return ListBooking;
            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible de récupérer la liste des raison depuis le JSON", ex);
                return null;
            }
            
        }
        private static List<Booking> getBookingreasonsJson(int id=1)
        {
            try
            {

                // The check and the read below both use the per-id file.
                if (!File.Exists(PathManager.PathDirectoryJSon + "\\ListBooking" + id + ".json"))
                {
                    CyvelixLog.Error("Le fichier n'existe pas : ListBooking" + id + ".json");
                    return null;

                }
                DataContractJsonSerializer js2 = new DataContractJsonSerializer(typeof(List<JsonModel.Booking>));
                // The using block closes the stream even when ReadObject throws.
                using (FileStream stream = new FileStream(PathManager.PathDirectoryJSon + "\\ListBooking" + id + ".json", FileMode.OpenOrCreate))
                {
                    StreamReader reader = new StreamReader(stream);
                    MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                    // On a parse failure ListBooking keeps the list from the previous read, while
                    // this method returns null.
                    ListBooking = (List<Booking>)js2.ReadObject(ms2);
                }

                return ListBooking;
            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible de récupérer la liste des raison depuis le JSON", ex);
                return null;
            }
        }


        /// <summary>
        /// -1 means the shared ListBooking.json. Any other value, including 0, names a per-id file,
        /// so 3 checks ListBooking3.json.
        /// </summary>
        private static bool ifJsonExist(int id = -1)
        {
            if (id == -1)
            {
                if (File.Exists(PathManager.PathDirectoryJSon + "\\ListBooking.json"))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                if (File.Exists(PathManager.PathDirectoryJSon + "\\ListBooking" + id + ".json"))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

        }

        /// <summary>
        /// Returns -1 when no reason has that name, because Find returns null and accessing .Id
        /// throws.
        /// </summary>
        public static int GetIdByName(string NameActe)
        {
            try
            {
             // Names are compared with ==, so matching is exact and case-sensitive, and with
             // duplicate names the first in file order wins. The file is reread on every call.
             return   getBookingreasonsJsonGeneral().Find(i => i.NameActe == NameActe).Id;
            }
            catch (Exception ex)
            { 
             CyvelixLog.Error("Impossible de récupérer l'id de la raison :"+ NameActe,ex);
                return -1;
            }
        }


        /// <summary>
        /// Returns the position of the reason's colour in ColorActes, comparing case-insensitively,
        /// so "rouge" gives 1. An unknown colour returns 16, which falls outside the array; a
        /// missing reason returns -1.
        /// </summary>
        public static int GetIdColorByIdexterne(int id)
        {
            int index = 0;
            try
            {
                CyvelixLog.Info("GetIdColorByIdexterne", "Id de la raison :" + id);
                // A null list from the reader or an id not present both end in an exception and
                // the -1 return.
                Booking book= getBookingreasonsJsonGeneral().Find(i => i.Id == id);
                foreach (string item in ColorActes)
                {
                    // index is bumped before the compare, so a match on "Noir", the first entry,
                    // returns 0, and a match on "Bleu", the fifth, returns 4. AddAppointement then
                    // uses 1 << 4 = 16 as the colour bit.
                    index++;
                    if (book.ColorActe.ToUpper()==item.ToUpper())
                    {

                        CyvelixLog.Info("GetIdColorByIdexterne", string.Format("La couleur détéctée :  {0}",book.ColorActe.ToUpper()));
                        return (index - 1);
                    }
                }
            CyvelixLog.Info("GetIdColorByIdexterne", "id de la raison fin:"+index);
            return (index);
}
            catch (Exception ex)
            {

                CyvelixLog.Error("GetIdColorByIdexterne", "Impossible de récupérer l'id de la raison ", ex);
                return -1;
            }
        }


        /// <summary>
        /// Only active reasons are kept, and they are renumbered from 1 in list order. The
        /// renumbering changes the Id on the caller's objects.
        /// </summary>
        public static bool SavetoJson(List<Booking> bookinglist, int id = 1)
        {
            List<Booking> liste = new List<Booking>();
            try
            {
                // Numbering counts only kept entries: for A active, B inactive and C active, A
                // gets Id 1 and C gets Id 2.
                int indexSave = 1;
                foreach (var book in bookinglist)
                {

                    if (book.Actif)
                    {
                        book.Id = indexSave;
                        liste.Add(book);
                        indexSave++;
                    }
                }

                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(List<JsonModel.Booking>));

                // File.Create truncates the existing per-id file, so inactive reasons dropped
                // above are gone from disk.
                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\ListBooking" + id + ".json"))
                {
                    js.WriteObject(fileStream, liste);
                }
            }
            catch
            {
                // Any failure, including a null list, lands here and returns false. If it happens
                // before File.Create, the old file is left as it was.
                CyvelixLog.Error("Impossible de sauvegarder la liste des bookings");
                return false;
            }
            return true;
        }

        public static bool SaveGeneraltoJson(List<Booking> bookinglist)
        {
            List<Booking> liste = new List<Booking>();
            List<Booking> listeGeneral = new List<Booking>();
            ;
            try
            {
                // Only the incoming active entries are renumbered from 1; carried-over entries
                // keep the Ids they had in the file.
                int indexSave = 1;
                foreach (var book in bookinglist)
                {

                    if (book.Actif)
                    {
                        book.Id = indexSave;
                        liste.Add(book);
                        indexSave++;
                    }
                }
                // Entries that are not JULIEMAILAPP are carried over from the existing file, so
                // saving the booking-app list does not drop them.
                if (ifJsonExist(-1))
                {
                    // The existing file is read here, before File.Create below truncates it. If
                    // this read returns null, the foreach throws and nothing is written.
                    foreach (var book in getBookingreasonsJsonGeneral())
                    {
                        if (book.dayMiddle != DayMiddle.JULIEMAILAPP)
                        {
                            // Carried-over entries are appended after the incoming ones, and the
                            // incoming list itself is not filtered by dayMiddle.
                            liste.Add(book);
                        }

                    }
                }
                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(List<JsonModel.Booking>));

                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\ListBooking.json"))
                {
                    js.WriteObject(fileStream, liste);
                }

            }
            catch
            {
                CyvelixLog.Error("Impossible de sauvegarder la liste des bookings");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reasons are matched by name only.
        /// </summary>
        public static bool ifExists(List<Booking> bookinglist, Booking book)
        {

            try
            {
                // An empty list gives false. A null list, or a null book with a non-empty list,
                // throws, and the catch also returns false.
                foreach (var lBook in bookinglist)
                {
                    if (lBook.NameActe == book.NameActe)
                    {
                        return true; ;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de détermine l'existence de cette raison", ex);
                return false;
            }
        }
    }
}
