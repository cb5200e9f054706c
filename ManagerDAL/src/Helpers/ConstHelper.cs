/*
 * Reads practice and practitioner settings from the two constant files in a data directory,
 * CONST_W.DAT and CONST_W2.DAT, and maps them to ProvidersInfo and Info. GetConstData does the
 * merge, and AllPraticien and GetCabinet each call it and keep one of its two outputs.
 * GetIDCabinet and GetVilleData read only the second file, and GetVilleData reads it from
 * PathManager.PathCyvelix rather than from a given path.
 */
using InteropOW_C;
using System.Collections.Generic;
using JsonModel;
using Cyvelix.Core.Diagnostic;
using System;
using Business.Data;

namespace ManagerDAL.Helpers
{
    public static class ConstHelper
    {
        public static List<ProvidersInfo> AllPraticien(string strConnection)
        {
            List<ProvidersInfo> listprats = null;
            Info infocab = null;
            GetConstData(strConnection, out infocab, out listprats);
            return listprats;
        }

        public static Info GetCabinet(string strConnection)
        {
            List<ProvidersInfo> listprats = null;
            Info infocab = null;
            GetConstData(strConnection, out infocab, out listprats);
            return infocab;
        }
        public static string GetIDCabinet(string strConnection)
        {
            var masterData = new ConstModel2(strConnection + @"\CONST_W2.DAT");
            masterData.ReadCabAndPratien();
            return masterData.Cabinet.CodeClient;
        }

        /// <summary>
        /// Returns the city from the second constant file, or null when the read reports failure or
        /// throws.
        /// </summary>
        public static string GetVilleData()
        {
            try
            {
                var masterData = new ConstModel2(PathManager.PathCyvelix + @"\CONST_W2.DAT");
                if (masterData.ReadCabAndPratien())
                {
                    return masterData.Cabinet.Ville;
                }
            }catch(Exception)
            {
                CyvelixLog.Error("Impossible de récupérer le nom de la ville");
                return null;
            }
            return null;
        }
        /// <summary>
        /// Pairs practitioners by position: entry i of CONST_W.DAT gives the name, phone and
        /// qualifications, and entry i of CONST_W2.DAT gives the email. When the first file cannot
        /// be read, prats stays empty and cab stays null.
        /// </summary>
        public static void GetConstData(string strConnection, out Info cab, out List<ProvidersInfo> prats)
        {
            var modele1 = new ConstModel1(strConnection + @"\CONST_W.DAT");
            var modele2 = new ConstModel2(strConnection + @"\CONST_W2.DAT");

            prats = new List<ProvidersInfo>();
            cab = null;
            if (modele1.ReadCabAndPratien())
            {
                for (int iNbprat = 0; iNbprat < modele1.Praticiens.Count; iNbprat++)
                {
                    Praticiens_M praticien = modele1.Praticiens[iNbprat];
                    CabIdent_M praticien2 = null;
                    if (modele2.ReadCabAndPratien())
                    {
                        praticien2 = modele2.Praticiens[iNbprat];
                    }

                    ProvidersInfo prat = new ProvidersInfo
                    {
                        name = praticien.nom,
                        email = "",
                        mobilePhone = praticien.teleph,
                        qualifications = praticien.titres
                    };
					if(praticien2!= null)
						prat.email = praticien2.Email;

                    // Entries with an empty name are dropped, but the index still advances, so the
                    // pairing with the second file stays aligned.
                    if (prat.name != "")
                        prats.Add(prat);
                }
                // address2 joins the postal code and the city with one space.
                cab = new Info
                {
                    address1 = modele2.Cabinet.Adresse,
                    address2 = modele2.Cabinet.CodePostal + " " + modele2.Cabinet.Ville,
                    email = ""
                };
            }
        }
    }
}
