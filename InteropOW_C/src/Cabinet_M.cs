/*
 * Maps the practice records between native and managed form: CabinetDetails both ways, and the
 * constant files CONST_W and CONST_W2 from native only. The two constant files share the practice
 * block, which FicheCabinet_M.From converts. Each string field is copied with a fixed length that
 * matches its native buffer. The practitioner lists are filled with one entry for every slot of
 * the file, so an index into them is a slot number. The remaining classes only hold values and
 * have no conversion of their own.
 */
using System;
using System.Collections.Generic;

namespace InteropOW_C
{
    /// <summary>
    /// Managed CabinetDetails: practice code and the platform's access and refresh tokens.
    /// </summary>
    public class CabinetDetails_M
    {
        public int CabinetDetailsId;
        public string CodeClient;
        public string Datas;
        public string DatasR;
        public string EmailCabinet;
        public string reserve;

        public unsafe bool Fill(CabinetDetails* dst)
        {
            if (dst == null)
                return false;
            dst->CabinetDetailsId = CabinetDetailsId;
            // These lengths (64, 2048, 1024, 128, 812) are the sizes of the native buffers and
            // must stay equal to those used in the explicit operator below, or a round trip would
            // cut or misread fields.
            InteropOWUtils_C.SetCharsFromString(dst->CodeClient, 64, CodeClient);
            InteropOWUtils_C.SetCharsFromString(dst->Datas, 2048, Datas);
            InteropOWUtils_C.SetCharsFromString(dst->DatasR, 1024, DatasR);
            InteropOWUtils_C.SetCharsFromString(dst->EmailCabinet, 128, EmailCabinet);
            InteropOWUtils_C.SetCharsFromString(dst->reserve, 812, reserve);
            return true;
        }

        public static unsafe explicit operator CabinetDetails_M(CabinetDetails* src)
        {
            return new CabinetDetails_M()
            {
                CabinetDetailsId = src->CabinetDetailsId,
                CodeClient = InteropOWUtils_C.GetDefaultStringFromChars(src->CodeClient, 64),
                Datas = InteropOWUtils_C.GetDefaultStringFromChars(src->Datas, 2048),
                DatasR = InteropOWUtils_C.GetDefaultStringFromChars(src->DatasR, 1024),
                EmailCabinet = InteropOWUtils_C.GetDefaultStringFromChars(src->EmailCabinet, 128),
                reserve = InteropOWUtils_C.GetDefaultStringFromChars(src->reserve, 812)
            };
        }
    }

    /// <summary>
    /// Common part of the constant files: the practice.
    /// </summary>
    public class FicheCabinet_M
    {
        public string CodeClient;
        public string Adresse;
        public string CodePostal;
        public string Ville;

        /// <summary>
        /// Used by both constant-file operators, because CONST_W and CONST_W2 start with the same
        /// practice block.
        /// </summary>
        internal static unsafe FicheCabinet_M From(FICHECABINET* src)
        {
            return new FicheCabinet_M()
            {
                CodeClient = InteropOWUtils_C.GetDefaultStringFromChars(src->CodeClient, 16),
                Adresse = InteropOWUtils_C.GetDefaultStringFromChars(src->Adresse, 80),
                CodePostal = InteropOWUtils_C.GetDefaultStringFromChars(src->CodePostal, 10),
                Ville = InteropOWUtils_C.GetDefaultStringFromChars(src->Ville, 80)
            };
        }
    }

    /// <summary>
    /// Practitioner of CONST_W.DAT.
    /// </summary>
    public class Praticiens_M
    {
        public string nom;
        public string titres;
        public string teleph;
    }

    /// <summary>
    /// Name of a practitioner of CONST_W2.DAT.
    /// </summary>
    public class Ident_M
    {
        public string Nom;
        public string Prenom;
    }

    /// <summary>
    /// Practitioner of CONST_W2.DAT.
    /// </summary>
    public class CabIdent_M
    {
        public Ident_M Ident;
        public string Email;
    }

    /// <summary>
    /// Managed CONST_W: the practice and its 8 practitioner slots, in file order (a free slot has
    /// an empty name).
    /// </summary>
    public class CONST_W_M
    {
        public FicheCabinet_M ParamCommun;
        public List<Praticiens_M> ParamCabinet;

        /// <summary>
        /// The structure is passed by value, so the addresses taken below point into the local copy
        /// and not into the caller's data.
        /// </summary>
        public static unsafe explicit operator CONST_W_M(CONST_W value)
        {
            CONST_W_M cst = new CONST_W_M()
            {
                ParamCommun = FicheCabinet_M.From(&value.ParamCommun),
                ParamCabinet = new List<Praticiens_M>()
            };
            // The fixed ParamCabinet buffer is read as an array of PRATICIEN, one element per
            // slot.
            PRATICIEN* prat = (PRATICIEN*)value.ParamCabinet;
            // Every slot is added, including free ones with empty names, so that position i in the
            // list is slot i of the file.
            for (int i = 0; i < CONST_W.MaxPraticiens; i++)
            {
                cst.ParamCabinet.Add(new Praticiens_M()
                {
                    nom = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].nom, 80),
                    titres = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].titres, 160),
                    teleph = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].teleph, 32)
                });
            }
            return cst;
        }
    }

    /// <summary>
    /// Managed CONST_W2: the practice and the identity of its 8 practitioner slots, in the order
    /// of CONST_W.
    /// </summary>
    public class CONST_W2_M
    {
        public FicheCabinet_M ParamCommun;
        public List<CabIdent_M> ParamCabinet;

        public static unsafe explicit operator CONST_W2_M(CONST_W2 value)
        {
            CONST_W2_M cst = new CONST_W2_M()
            {
                ParamCommun = FicheCabinet_M.From(&value.ParamCommun),
                ParamCabinet = new List<CabIdent_M>()
            };
            // Same slot layout as in CONST_W, so index i here and index i in
            // CONST_W_M.ParamCabinet refer to the same practitioner.
            CABIDENT* prat = (CABIDENT*)value.ParamCabinet;
            for (int i = 0; i < CONST_W2.MaxPraticiens; i++)
            {
                // Names take 80 characters each and the email 128, matching the CABIDENT buffers.
                cst.ParamCabinet.Add(new CabIdent_M()
                {
                    Ident = new Ident_M()
                    {
                        Nom = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].Nom, 80),
                        Prenom = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].Prenom, 80)
                    },
                    Email = InteropOWUtils_C.GetDefaultStringFromChars(prat[i].Email, 128)
                });
            }
            return cst;
        }
    }

    /// <summary>
    /// Managed observW: remark of a patient.
    /// </summary>
    public class Observ_M
    {
        /// <summary>
        /// The file itself does no conversion for this class; Lng and Txt are filled by code that
        /// reads the remarks.
        /// </summary>
        public uint Client;
        public ushort Lng;
        public string Txt;
    }
}
