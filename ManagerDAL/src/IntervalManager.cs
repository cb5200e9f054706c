using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Cyvelix.Core.Diagnostic;
using JsonModel;

namespace ManagerDAL
{
    public class IntervalManager
    {
        public static bool SaveInterval(Interval interval)
        {

            try
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Interval));

                // File.Create overwrites any earlier Interval.json.
                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\Interval.json"))
                {
                    jsonSerializer.WriteObject(fileStream, interval);
                }
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Inpossible de recupérer les informations de temps",ex);
                return false;
            }
    

    return true;
        }

        public static Interval GetIntervalJson()
        {
            var interval = new Interval();
            try
            {
                if (File.Exists(PathManager.PathDirectoryJSon + "\\Interval.json"))
                {

                   

                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Interval));

                    // The read goes through a MemoryStream so the serializer sees UTF-8 bytes
                    // whatever the file's encoding.
                    using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\Interval.json", FileMode.OpenOrCreate))
                    {
                      
                      
                        //transit depuis le fichier json vers le modele Interval
                        StreamReader reader = new StreamReader(fileStream);
                        var json = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                        interval = (Interval)jsonSerializer.ReadObject(json);



                    }



                    // A loaded interval is always moved forward and saved again before being
                    // returned.
                    UpdateInterval(interval);
                    return interval;
                }
                
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer les informations de temps à partir du fichier JSON",ex);
                // A read or parse error falls back to a 5-day window from now, against 7 days when
                // no file exists.
                return new Interval { NbrJour = 5, DateTimeStart = DateTime.Now, DateTimeEnd = DateTime.Now.AddDays(5) }; ;
            }

          
            return new Interval { NbrJour = 7, DateTimeStart = DateTime.Now, DateTimeEnd = DateTime.Now.AddDays(7) };
        }

        public static bool UpdateInterval(Interval inter)
        {

            //Si un Interval a déjà été recupéré mais qu'il est en cours, il faut refaire une requete au serveur pour avoir les dernieres informations
            if (inter.DateTimeStart <= DateTime.Now.AddDays(inter.Delta))
            {
                inter.DateTimeStart = DateTime.Now.AddDays(inter.Delta);
                // il faut calculer le nombre de jour total pour avoir la date du dernier jour (jour actuel + calcul
                inter.DateTimeEnd = DateTime.Now.Date.AddDays(inter.NbrJour);
            }
            //Sauvegarde de l'intervalle dans le fichier JSON

            SaveInterval(inter);
            // Returns true whether or not the save succeeded.
            return true;
        }
    }
}
