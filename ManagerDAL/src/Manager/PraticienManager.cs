/*
 * Provides the list of practitioners as Providers objects, taken either from the Btrieve store
 * under PathManager.PathCyvelix or from ListProviders.json in PathManager.PathDirectoryJSon. Once
 * that JSON file exists, it is the source for both GetAllPraticiens and GetAllPraticiensinJson.
 * Before that, both build the list from the store on each call. SavePraticienToJSON writes the
 * file, so any save, including the one inside deletePraticiens, switches later reads to the JSON
 * copy. The room count is read directly from the store for each practitioner.
 */
using JsonModel;
using ManagerDAL.Helpers;
using System.IO;
using Business.Data.Helpers;
using Business.Data.BTR;
using InteropOW_C;
using System;
using System.Collections.Generic;
using Cyvelix.Core.Diagnostic;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ManagerDAL.Manager
{
    public class PraticienManager
    {

        /// <summary>
        /// Ids are assigned from 1 in the order ConstHelper.AllPraticien returns practitioners, so
        /// three practitioners get "1", "2" and "3". These ids are rebuilt on every call until the
        /// list is saved to JSON.
        /// </summary>
        public static List<Providers> GetAllPraticiens()
        {
            try
            {
                if (!File.Exists(PathManager.PathDirectoryJSon + "\\ListProviders.json"))
                {

                    List<Providers> listPraticien = new List<Providers>();

                    List<ProvidersInfo> ListPraticienBtr = ManagerDAL.Helpers.ConstHelper.AllPraticien(PathManager.PathCyvelix);

                    int index = 1;

                    foreach (var item in ListPraticienBtr)
                    {
                        Providers prat = new Providers(index.ToString(), item, null);
                        listPraticien.Add(prat);
                        index++;
                    }
                    return listPraticien;
                }
                else
                    return GetAllPraticiensinJson();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la liste des praticiens", ex);
                return null;
            }


        }

        /// <summary>
        /// When the file is missing, it falls back to GetAllPraticiens, which also finds no file
        /// and builds the list from the store.
        /// </summary>
        public static List<Providers> GetAllPraticiensinJson()
        {
            try
            {

                List<Providers> listPraticien = new List<Providers>();
                if (File.Exists(PathManager.PathDirectoryJSon + "\\ListProviders.json"))
                {
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<Providers>));

                    using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\ListProviders.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(fileStream);
                        MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));


                        listPraticien = (List<Providers>)jsonSerializer.ReadObject(ms);
                    }
                }
                else
                    listPraticien = GetAllPraticiens();


                return listPraticien;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la liste des praticiens depuis la source JSON", ex);
                return null;
            }
        }


        /// <summary>
        /// File.Create replaces the whole file with ListPrat. A null list returns false without
        /// touching the file, and there is no try here, so IO errors reach the caller.
        /// </summary>
        public static bool SavePraticienToJSON(List<Providers> ListPrat)
        {
            if (ListPrat == null) return false;

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<Providers>));
            using (FileStream fs = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\ListProviders.json"))
            {
                serializer.WriteObject(fs, ListPrat);
            }

            return true;
        }

        public static int getNumberOfPraticien()
        {
            var listPrat = GetAllPraticiens();
            return listPrat.Count;
        }


        /// <summary>
        /// Looks up an exact string id in the JSON-backed list. A null id or no match gives null,
        /// and a failure is logged and also gives null.
        /// </summary>
        public static Providers getPraticienById(string id)
        {
            if (id == null) return null;
            try
            {
                var listPrat = GetAllPraticiensinJson();
                Providers prat = listPrat.Find(i => i.id == id);

                return prat;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec lors de la récupération du praticien", ex);
                return null;
            }
        }

        /// <summary>
        /// Update is called before NumberOfRoom is read; the room count for that practitioner id
        /// comes back as a byte.
        /// </summary>
        public static byte getNumberOfFauteuilbyPraticien(int praticienId)
        {
            var _providerInfo = new ProviderInfo(PathManager.PathCyvelix, praticienId);
            _providerInfo.Update();
            return _providerInfo.NumberOfRoom;
        }

        /// <summary>
        /// RemoveAll drops every entry with that id, and the list is saved even when nothing
        /// matched, so true only means no exception was thrown.
        /// </summary>
        public static bool deletePraticiens(string idPraticien)
        {
            try
            {
                List<Providers> listPrat = GetAllPraticiensinJson();
                listPrat.RemoveAll(i => i.id == idPraticien);

                SavePraticienToJSON(listPrat);
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la liste des praticiens", ex);
                return false;
            }
        }
    }
}
