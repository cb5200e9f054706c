/*
 * Managed copies of the native patient records. Cli_M maps CLIENTW and CliIndx_M maps
 * tag_clie3Indx. Each of the two converts both ways: Fill writes into a native record through a
 * pointer, and an explicit operator builds a managed object from a record passed by value. Text
 * goes through the InteropOWUtils_C helpers with the byte length of each fixed array. Identity
 * fields sit in EtCivil_M or EtCivEx_M objects, which Fill requires for the patient part. CliIdx_M
 * only holds text and has no conversion here.
 */
using System;

namespace InteropOW_C
{
    /// <summary>
    /// Identity of a patient in the patients file.
    /// </summary>
    public class EtCivil_M
    {
        public uint numero;
        public string civil;
        public string nom;
        public string prenom;
    }

    /// <summary>
    /// Identity of a patient or of its payer in the patient index file.
    /// </summary>
    public class EtCivEx_M
    {
        public uint numero;
        public string civil;
        public string nom;
        public string prenom;
    }

    /// <summary>
    /// Managed CLIENTW. Dates are stored as (year-1900)MMDD (0 = none); DateNaissance, DateDevis and
    /// DateDernierSoin read and write them as dates.
    /// </summary>
    public class Cli_M
    {
        /// <summary>
        /// Fill refuses to run while this is null. Its four fields become numero, civil, nom and
        /// prenom at the same offsets the index file uses.
        /// </summary>
        public EtCivil_M etCiv;
        public string numPerso;
        /// <summary>
        /// This is the encoded value that Fill copies unchanged. A date only reaches the record
        /// after it has been stored here, either directly or through DateNaissance.
        /// </summary>
        public uint dateNais;
        public string telPers;
        public string telProf;
        public string numSS;
        public ushort cabinet;
        public sbyte IsSMS;
        public sbyte enTrait;
        public sbyte planTrait;
        public uint dateDevis;
        public uint dateDernSoin;
        public ushort jwCheck;

        /// <summary>
        /// Reading gives null when the stored value is 0 or does not decode to a real date. Writing
        /// null, or a year before 1900, stores 0.
        /// </summary>
        public DateTime? DateNaissance
        {
            get { return ToDate(dateNais); }
            set { dateNais = FromDate(value); }
        }

        public DateTime? DateDevis
        {
            get { return ToDate(dateDevis); }
            set { dateDevis = FromDate(value); }
        }

        public DateTime? DateDernierSoin
        {
            get { return ToDate(dateDernSoin); }
            set { dateDernSoin = FromDate(value); }
        }

        /// <summary>
        /// Splits the value into year offset, month and day. For example, 1230415 gives
        /// 1230415/10000 = 123, so the year is 2023; 12304 % 100 = 4 for April; 1230415 % 100 = 15
        /// for the day.
        /// </summary>
        private static DateTime? ToDate(uint val)
        {
            int month = (int)(val / 100 % 100), day = (int)(val % 100);
            // The day is checked against the decoded year's month length, so February 29 survives
            // only in leap years. 1000229 decodes to 2000-02-29, while 1010229 returns null. Zero
            // returns null before any DateTime is built.
            if (val == 0 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(1900 + (int)(val / 10000), month))
                return null;
            return new DateTime(1900 + (int)(val / 10000), month, day);
        }

        /// <summary>
        /// This is the inverse of ToDate. 2023-04-15 gives 123*10000 + 4*100 + 15 = 1230415. Years
        /// before 1900 collapse to 0, which is the same as no date.
        /// </summary>
        private static uint FromDate(DateTime? dt)
        {
            if (dt == null || dt.Value.Year < 1900)
                return 0;
            return (uint)((dt.Value.Year - 1900) * 10000 + dt.Value.Month * 100 + dt.Value.Day);
        }

        /// <summary>
        /// Returns false and writes nothing if dst or etCiv is null. Otherwise it overwrites every
        /// mapped field of dst, and the reserve bytes keep their previous content.
        /// </summary>
        public unsafe bool Fill(CLIENTW* dst)
        {
            if (dst == null || etCiv == null)
                return false;
            dst->numero = etCiv.numero;
            InteropOWUtils_C.SetCharsFromString(dst->civil, 30, etCiv.civil);
            InteropOWUtils_C.SetCharsFromString(dst->nom, 80, etCiv.nom);
            InteropOWUtils_C.SetCharsFromString(dst->prenom, 80, etCiv.prenom);
            InteropOWUtils_C.SetCharsFromString(dst->numPerso, 6, numPerso);
            dst->dateNais = dateNais;
            InteropOWUtils_C.SetCharsFromString(dst->telPers, 32, telPers);
            InteropOWUtils_C.SetCharsFromString(dst->telProf, 32, telProf);
            InteropOWUtils_C.SetCharsFromString(dst->numSS, 32, numSS);
            dst->cabinet = cabinet;
            dst->IsSMS = IsSMS;
            dst->enTrait = enTrait;
            dst->planTrait = planTrait;
            dst->dateDevis = dateDevis;
            dst->dateDernSoin = dateDernSoin;
            dst->jwCheck = jwCheck;
            return true;
        }

        /// <summary>
        /// Receives the struct by value, so it reads a copy of the record. It always builds a new
        /// EtCivil_M, so etCiv is never null on the result.
        /// </summary>
        public static unsafe explicit operator Cli_M(CLIENTW src)
        {
            return new Cli_M()
            {
                etCiv = new EtCivil_M()
                {
                    numero = src.numero,
                    civil = InteropOWUtils_C.GetDefaultStringFromChars(src.civil, 30),
                    nom = InteropOWUtils_C.GetDefaultStringFromChars(src.nom, 80),
                    prenom = InteropOWUtils_C.GetDefaultStringFromChars(src.prenom, 80)
                },
                numPerso = InteropOWUtils_C.GetDefaultStringFromChars(src.numPerso, 6, false),
                dateNais = src.dateNais,
                telPers = InteropOWUtils_C.GetDefaultStringFromChars(src.telPers, 32),
                telProf = InteropOWUtils_C.GetDefaultStringFromChars(src.telProf, 32),
                numSS = InteropOWUtils_C.GetDefaultStringFromChars(src.numSS, 32),
                cabinet = src.cabinet,
                IsSMS = src.IsSMS,
                enTrait = src.enTrait,
                planTrait = src.planTrait,
                dateDevis = src.dateDevis,
                dateDernSoin = src.dateDernSoin,
                jwCheck = src.jwCheck
            };
        }
    }

    /// <summary>
    /// Managed tag_clie3Indx, with the fields of InteropBtrClieIndx_C.RowDataMapping.
    /// </summary>
    public class CliIndx_M
    {
        public EtCivEx_M Patient;
        public EtCivEx_M Payeur;
        public string numPerso;
        public string numSS;
        public string adresse1;
        public string adresse2;
        public string codePost;
        public string NumTel1;
        public string NumTel2;
        public string NumTel3;
        public ushort jwCheck;
        public string reserve;

        /// <summary>
        /// Only Patient is required. If Payeur is null, the payer fields of dst keep whatever they
        /// held before.
        /// </summary>
        public unsafe bool Fill(global::tag_clie3Indx* dst)
        {
            if (dst == null || Patient == null)
                return false;
            // The uint numero is cast to int without a check, so values above int.MaxValue are
            // stored as negative numbers. The reverse cast in the operator restores them.
            dst->numero = (int)Patient.numero;
            InteropOWUtils_C.SetCharsFromString(dst->civil, 30, Patient.civil);
            InteropOWUtils_C.SetCharsFromString(dst->nom, 80, Patient.nom);
            InteropOWUtils_C.SetCharsFromString(dst->prenom, 80, Patient.prenom);
            InteropOWUtils_C.SetCharsFromString(dst->numPerso, 6, numPerso);
            if (Payeur != null)
            {
                dst->payeurNumero = (int)Payeur.numero;
                InteropOWUtils_C.SetCharsFromString(dst->payeurCivil, 30, Payeur.civil);
                InteropOWUtils_C.SetCharsFromString(dst->payeurNom, 80, Payeur.nom);
                InteropOWUtils_C.SetCharsFromString(dst->payeurPrenom, 80, Payeur.prenom);
            }
            InteropOWUtils_C.SetCharsFromString(dst->numSS, 32, numSS);
            InteropOWUtils_C.SetCharsFromString(dst->adresse1, 80, adresse1);
            InteropOWUtils_C.SetCharsFromString(dst->adresse2, 80, adresse2);
            InteropOWUtils_C.SetCharsFromString(dst->codePost, 10, codePost);
            InteropOWUtils_C.SetCharsFromString(dst->NumTel1, 32, NumTel1);
            InteropOWUtils_C.SetCharsFromString(dst->NumTel2, 32, NumTel2);
            InteropOWUtils_C.SetCharsFromString(dst->NumTel3, 32, NumTel3);
            dst->jwCheck = jwCheck;
            return true;
        }

        /// <summary>
        /// Always creates a Payeur object, even when payeurNumero is 0, so Payeur is never null
        /// after this conversion. The 138 reserve bytes are read as text, but Fill does not write
        /// them back.
        /// </summary>
        public static unsafe explicit operator CliIndx_M(global::tag_clie3Indx src)
        {
            return new CliIndx_M()
            {
                Patient = new EtCivEx_M()
                {
                    numero = (uint)src.numero,
                    civil = InteropOWUtils_C.GetDefaultStringFromChars(src.civil, 30),
                    nom = InteropOWUtils_C.GetDefaultStringFromChars(src.nom, 80),
                    prenom = InteropOWUtils_C.GetDefaultStringFromChars(src.prenom, 80)
                },
                Payeur = new EtCivEx_M()
                {
                    numero = (uint)src.payeurNumero,
                    civil = InteropOWUtils_C.GetDefaultStringFromChars(src.payeurCivil, 30),
                    nom = InteropOWUtils_C.GetDefaultStringFromChars(src.payeurNom, 80),
                    prenom = InteropOWUtils_C.GetDefaultStringFromChars(src.payeurPrenom, 80)
                },
                numPerso = InteropOWUtils_C.GetDefaultStringFromChars(src.numPerso, 6, false),
                numSS = InteropOWUtils_C.GetDefaultStringFromChars(src.numSS, 32),
                adresse1 = InteropOWUtils_C.GetDefaultStringFromChars(src.adresse1, 80),
                adresse2 = InteropOWUtils_C.GetDefaultStringFromChars(src.adresse2, 80),
                codePost = InteropOWUtils_C.GetDefaultStringFromChars(src.codePost, 10),
                NumTel1 = InteropOWUtils_C.GetDefaultStringFromChars(src.NumTel1, 32),
                NumTel2 = InteropOWUtils_C.GetDefaultStringFromChars(src.NumTel2, 32),
                NumTel3 = InteropOWUtils_C.GetDefaultStringFromChars(src.NumTel3, 32),
                jwCheck = src.jwCheck,
                reserve = InteropOWUtils_C.GetDefaultStringFromChars(src.reserve, 138)
            };
        }
    }

    /// <summary>
    /// Managed IdxClientRec: only the file number text is mapped.
    /// </summary>
    public class CliIdx_M
    {
        /// <summary>
        /// Holds the text of the 128-byte numDossierL key. The record's numfiche field has no
        /// counterpart here.
        /// </summary>
        public string numDossierL;
    }
}
