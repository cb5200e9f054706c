/*
 * Builds the practitioner list and the cabinet address from two constants files in the
 * strConnection folder, CONST_W.DAT and CONST_W2.DAT. AllPraticien and GetCabinet each rerun
 * GetConstData in full and keep one of its two outputs.
 */
using InteropOW_C;
using System.Collections.Generic;

namespace Business.Data.Helpers
{
    /// <summary>
    /// CyvelixCabName, Phone and Title come from the first constants file; the rest come from the
    /// second, when it is there.
    /// </summary>
    public class Praticien
    {
        public string CyvelixCabName { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// Adds the separating space only when FirstName is set. "Ana" and "Roy" give "Ana Roy";
        /// Name alone gives "Roy"; FirstName alone gives "Ana " with a trailing space; neither
        /// gives "".
        /// </summary>
        public string FullName
        {
            get
            {
                string strFullName = "";
                if (!string.IsNullOrEmpty(FirstName))
                    strFullName = FirstName + " ";
                if (!string.IsNullOrEmpty(Name))
                    strFullName += Name;
                return strFullName;
            }
        }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Title { get; set; }
    }

    public class Cabinet
    {
        public string Mail { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
    }

    public static class ConstHelper
    {
        public static List<Praticien> AllPraticien(string strConnection)
        {
            List<Praticien> pratList = null;
            Cabinet cab = null;

            GetConstData(strConnection, out cab, out pratList);

            return pratList;
        }

        public static Cabinet GetCabinet(string strConnection)
        {
            List<Praticien> pratList = null;
            Cabinet cab = null;

            GetConstData(strConnection, out cab, out pratList);

            return cab;
        }

        /// <summary>
        /// Practitioner i of the first file is paired by position with entry i of the second. If
        /// the first file fails to read, prats is empty and cab is null. The second file is read
        /// only after the first succeeds; if it fails, Name, FirstName and Email stay null. cab is
        /// set only inside the loop, so with no practitioners in the first file it stays null even
        /// when the second file has a cabinet.
        /// </summary>
        public static void GetConstData(string strConnection, out Cabinet cab, out List<Praticien> prats )
        {
            ConstModel1 cstModel1 = new ConstModel1(strConnection + "\\CONST_W.DAT");
            ConstModel2 cstModel2 = new ConstModel2(strConnection + "\\CONST_W2.DAT");


            prats = new List<Praticien>();
            cab = null;
            if (cstModel1.ReadCabAndPratien() )
            {
                int p1Count = 0;
                if (cstModel1.Praticiens != null)
                    p1Count = cstModel1.Praticiens.Count;
                bool hasD2 = cstModel2.ReadCabAndPratien();
                for (int i = 0; i < p1Count; i++)
                {
                    Praticiens_M pCyvelix = cstModel1.Praticiens[i];
                    CabIdent_M pCab = null;

                    if (hasD2)
                    {
                        pCab = cstModel2.Praticiens[i];

                        // The cabinet is rebuilt with the same values on every pass, and the last
                        // one is kept. Mail takes the second file's Adresse field.
                        if (cstModel2.Cabinet != null)
                            cab = new Cabinet()
                            {
                                Mail = cstModel2.Cabinet?.Adresse,
                                ZipCode = cstModel2.Cabinet?.CodePostal,
                                City = cstModel2.Cabinet?.Ville
                            };
                    }

                    Praticien prat = new Praticien()
                    {
                        CyvelixCabName = pCyvelix.nom,
                        Name = pCab?.Ident.Nom,
                        FirstName = pCab?.Ident.Prenom,
                        Email = pCab?.Email,
                        Phone = pCyvelix.teleph,
                        Title = pCyvelix.titres
                    };

                    prats.Add(prat);

                }
            }
        }
    }
}
