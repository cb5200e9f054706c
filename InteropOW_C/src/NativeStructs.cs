using System.Runtime.InteropServices;

// Native records of the practice files, byte for byte (Pack = 1). Text fields are Windows-1252,
// NUL-padded. Lengths are those the wrappers pass to Init; offsets are those of their
// RowDataMapping where the code gives them.

/// <summary>
/// Patient index record (CLIEINDX.DAT, 0x380 = 896 bytes).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct tag_clie3Indx
{
    public int numero;                  // @0
    public fixed sbyte civil[30];       // @4
    public fixed sbyte nom[80];         // @34
    public fixed sbyte prenom[80];      // @114
    public fixed sbyte numPerso[6];     // @194
    public int payeurNumero;            // @200
    public fixed sbyte payeurCivil[30]; // @204
    public fixed sbyte payeurNom[80];   // @234
    public fixed sbyte payeurPrenom[80];// @314
    public fixed sbyte nomVitale[32];   // @394
    public fixed sbyte prenomVitale[32];// @426
    public fixed sbyte numSS[32];       // @458
    public fixed sbyte adresse1[80];    // @490
    public fixed sbyte adresse2[80];    // @570
    public fixed sbyte codePost[10];    // @650
    public fixed sbyte NumTel1[32];     // @660
    public fixed sbyte NumTel2[32];     // @692
    public fixed sbyte NumTel3[32];     // @724
    public ushort jwCheck;              // @756
    public fixed sbyte reserve[138];    // @758
}

namespace InteropOW_C
{
    /// <summary>
    /// Patient record (CLIENTS.DAT, 1010 bytes). The identity part has the offsets of
    /// tag_clie3Indx (keys 0 numero, 1 nom, 2 numPerso).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CLIENTW
    {
        public uint numero;                 // @0
        public fixed sbyte civil[30];       // @4
        public fixed sbyte nom[80];         // @34
        public fixed sbyte prenom[80];      // @114
        public fixed sbyte numPerso[6];     // @194
        public uint dateNais;               // @200 (année-1900)MMJJ
        public fixed sbyte telPers[32];     // @204
        public fixed sbyte telProf[32];     // @236
        public fixed sbyte numSS[32];       // @268
        public ushort cabinet;              // @300
        public sbyte IsSMS;                 // @302
        public sbyte enTrait;               // @303 'O' / 'N'
        public sbyte planTrait;             // @304 'O' / 'N'
        public uint dateDevis;              // @305
        public uint dateDernSoin;           // @309
        public ushort jwCheck;              // @313
        public fixed sbyte reserve[695];    // @315
    }

    /// <summary>
    /// Record of the Idx file (132 bytes): key 0 numDossierL, key 1 numfiche.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct IdxClientRec
    {
        public fixed sbyte numDossierL[128];
        public int numfiche;
    }

    /// <summary>
    /// Practice details record (CABDETAI.DAT, 4080 bytes): key 0 CabinetDetailsId.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CabinetDetails
    {
        public int CabinetDetailsId;        // @0
        public fixed sbyte CodeClient[64];  // @4
        public fixed sbyte Datas[2048];     // @68   access token
        public fixed sbyte DatasR[1024];    // @2116 refresh token
        public fixed sbyte EmailCabinet[128]; // @3140
        public fixed sbyte reserve[812];    // @3268
    }

    /// <summary>
    /// One appointment inside an agenda day or a log line (92 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct RV_AGENDA
    {
        public ushort Heure;                // @0 HHMM
        public ushort Duree;                // @2 minutes
        public sbyte Fauteuil;              // @4
        public uint Fiche;                  // @5
        public fixed sbyte nom[20];         // @9
        public fixed sbyte prenom[20];      // @29
        public fixed sbyte PhoneNumber[20]; // @49
        public ushort Colors;               // @69
        public sbyte Flags;                 // @71
        public byte DelaiSms;               // @72
        public uint RemarkNumberInAGENDOBS; // @73
        public fixed sbyte reserve[15];     // @77
    }

    /// <summary>
    /// Agenda day (AGENDAnn.DAT, variable length): this fixed part, NbRDV appointments, then 2
    /// bytes. Key 0 Jour, unique.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AGENDA
    {
        public const int MaxRDV = 150;

        public ushort Jour;                 // @0
        public ushort OpenAM;               // @2
        public ushort CloseAM;              // @4
        public ushort OpenPM;               // @6
        public ushort ClosePM;              // @8
        public ushort NbRDV;                // @10
        public fixed byte RDV[MaxRDV * 92 + 2]; // @12 RV_AGENDA[NbRDV]
    }

    /// <summary>
    /// Agenda change log line (AGENLOGnn.DAT, 206 bytes): key 0 JourLog, key 1 JourRDV.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AGENDALOG
    {
        public ushort JourLog;              // @0
        public fixed sbyte HeureLog[6];     // @2 HHmmss
        public ushort JourRDV;              // @8
        public ushort JourDEP;              // @10
        public sbyte CabDEP;                // @12
        public ushort OpenAM;               // @13
        public ushort CloseAM;              // @15
        public ushort OpenPM;               // @17
        public ushort ClosePM;              // @19
        public sbyte TypeLog;               // @21
        public RV_AGENDA RDV;               // @22
        public RV_AGENDA RDVold;            // @114
    }

    /// <summary>
    /// Agenda remark (AGENDOBS.DAT, variable length): 36-byte header then longueur bytes of text.
    /// Key 0 numero, unique.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct OBSAGENDARDV
    {
        public uint numero;                 // @0
        public short longueur;              // @4
        public fixed sbyte reserve[30];     // @6
        public fixed sbyte Remark[32768];   // @36
    }

    /// <summary>
    /// Patient remark (Observ file): numveto @0, taille @4, text @6. The wrapper reads taille
    /// through a pointer moved by 4 bytes, so both fields sit at offset 0 here.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public unsafe struct observW
    {
        [FieldOffset(0)] public int numveto;
        [FieldOffset(0)] public ushort taille;
    }

    /// <summary>
    /// SMS history line (SMSCLIEN.DAT, 227 bytes): key 0 fiche, 1 cabinetid, 2 jourrdv,
    /// 3 SMSCLIENT_CLE (bytes 0..10).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SMSCLIENT
    {
        public int fiche;                   // @0
        public ushort cabinetid;            // @4
        public ushort jourrdv;              // @6
        public ushort hrdv;                 // @8
        public sbyte fauteuil;              // @10
        public sbyte etatenvoi;             // @11
        public ushort duree;                // @12
        public sbyte etatrdv;               // @14
        public fixed sbyte datenvoi[20];    // @15 dd/MM/yyyy
        public fixed sbyte heureenvoi[20];  // @35 HH:mm
        public fixed sbyte telnum[20];      // @55
        public ushort jrpriserdv;           // @75
        public fixed sbyte nomsansfiche[20];   // @77
        public fixed sbyte prenomsansfiche[20];// @97
        public ushort delaisansfiche;       // @117
        public fixed sbyte reserve[108];    // @119
    }

    /// <summary>
    /// Full key of an SMS line (key 3, 11 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMSCLIENT_CLE
    {
        public uint fiche;
        public ushort cabinetid;
        public ushort jourrdv;
        public ushort hrdv;
        public sbyte fauteuil;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct VILLEREC
    {
        public fixed sbyte ville[30];
        public fixed sbyte cp[5];
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct TOWNREC
    {
        public fixed sbyte ville[30];
        public fixed sbyte cp[13];
    }

    /// <summary>
    /// Stat buffer (176 bytes): 16-byte file header, then 16 bytes per key segment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct bfs
    {
        public fixed short data[88];
    }

    /// <summary>
    /// Common part of CONST_W.DAT and CONST_W2.DAT (512 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct FICHECABINET
    {
        public ushort NombreCabinets;       // @0 practitioner slots in use
        public fixed sbyte CodeClient[16];  // @2
        public fixed sbyte Adresse[80];     // @18
        public fixed sbyte CodePostal[10];  // @98
        public fixed sbyte Ville[80];       // @108
        public fixed sbyte reserve[324];    // @188
    }

    /// <summary>
    /// Practitioner of CONST_W.DAT (640 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct PRATICIEN
    {
        public fixed sbyte nom[80];         // @0
        public fixed sbyte titres[160];     // @80
        public fixed sbyte teleph[32];      // @240
        public fixed sbyte reserve[368];    // @272
    }

    /// <summary>
    /// Practitioner of CONST_W2.DAT (960 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CABIDENT
    {
        public fixed sbyte Nom[80];         // @0
        public fixed sbyte Prenom[80];      // @80
        public fixed sbyte Email[128];      // @160
        public fixed sbyte reserve[672];    // @288
    }

    /// <summary>
    /// CONST_W.DAT (flat file, 5632 bytes): common part and 8 practitioners.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CONST_W
    {
        public const int MaxPraticiens = 8;

        public FICHECABINET ParamCommun;
        public fixed byte ParamCabinet[MaxPraticiens * 640]; // PRATICIEN[8]
    }

    /// <summary>
    /// CONST_W2.DAT (flat file, 8192 bytes): common part and 8 practitioners.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CONST_W2
    {
        public const int MaxPraticiens = 8;

        public FICHECABINET ParamCommun;
        public fixed byte ParamCabinet[MaxPraticiens * 960]; // CABIDENT[8]
    }
}
