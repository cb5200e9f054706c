/*
 * Declares the native Btrieve entry points and the byte-exact layouts of the practice's records,
 * with helpers that move those structures to and from the buffers handed to btrCall.
 * StructureToPtr zeroes the destination and lets the runtime marshal the structure. It then
 * rewrites every char[] field, including those in nested structures and structure arrays, as
 * Windows-1252 bytes. PtrToStructure does the reverse after the runtime read. Both helpers walk
 * fields by reflection at Marshal.OffsetOf positions, so field order and SizeConst values decide
 * where each byte lands.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace BtrNetLib.Interop
{
    /// <summary>
    /// Entry points of the Btrieve engine and the records of the practice's files. On Linux the
    /// engine is the stand-in stubs/btrieve (libjwbtrv.so, copied beside this assembly). Record
    /// layouts are byte-exact (Pack = 1) and those of InteropOW_C's NativeStructs for the files
    /// both read; offsets in the comments are C# offsets (Btrieve key positions are offset + 1, see
    /// stubs/btrieve/schema.txt). Text is Windows-1252.
    /// </summary>
    public static class InteropBtrieve
    {
        /// <summary>
        /// The native library resolved by the runtime loader for every entry point below.
        /// </summary>
        private const string BtrDll = "libjwbtrv.so";

        /// <summary>
        /// Returns a Btrieve status; the init string is passed as a raw pointer.
        /// </summary>
        [DllImport(BtrDll)]
        public static extern short btrInit(IntPtr initString);

        [DllImport(BtrDll)]
        public static extern short btrStop();

        /// <summary>dataLen points to a 4-byte cell; the engine reads and writes its low 16 bits.</summary>
        [DllImport(BtrDll)]
        public static extern int btrCall(short op, IntPtr posBlock, IntPtr dataBuf, IntPtr dataLen, IntPtr keyBuf, byte keyLen, char keyNum);

        #region Marshalling of the char[] fields

        /// <summary>
        /// On .NET Core and later, GetEncoding(1252) throws unless CodePagesEncodingProvider is
        /// registered first, and a failure here makes the whole class unusable through a
        /// TypeInitializationException.
        /// </summary>
        internal static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        /// <summary>
        /// Marshal.StructureToPtr, with the record zeroed first (arrays left null are written as
        /// zeros, as .NET does) and the char[] fields written as Windows-1252 bytes (Mono writes them
        /// as UTF-8).
        /// </summary>
        public static void StructureToPtr(object data, IntPtr ptr)
        {
            // The marshalled size of the type, e.g. 896 for btrClients3Data, so ptr must point to
            // at least that many writable bytes.
            var size = Marshal.SizeOf(data.GetType());
            Marshal.Copy(new byte[size], 0, ptr, size);
            // fDeleteOld is false because the buffer was just zeroed and holds no earlier
            // marshalled data to free.
            Marshal.StructureToPtr(data, ptr, false);
            // Runs after the runtime marshal so its Windows-1252 bytes overwrite what the runtime
            // wrote for the char[] fields.
            CopyChars(data.GetType(), data, ptr, true);
        }

        /// <summary>Marshal.PtrToStructure, with the char[] fields read as Windows-1252 bytes.</summary>
        public static object PtrToStructure(IntPtr ptr, Type type)
        {
            var data = Marshal.PtrToStructure(ptr, type);
            // Replaces each char[] the runtime produced with one decoded from the same bytes as
            // Windows-1252.
            CopyChars(type, data, ptr, false);
            return data;
        }

        private static void CopyChars(Type type, object data, IntPtr ptr, bool toNative)
        {
            // Private fields are included, so every field of the layout is visited.
            foreach (var fi in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Offsets are relative to the current type and ptr already points at the nested
                // structure, so they add up: Payeur is at 200 in btrClients3Data and its nom at
                // 34, so it is written at 234.
                var p = IntPtr.Add(ptr, (int)Marshal.OffsetOf(type, fi.Name));
                var ft = fi.FieldType;
                if (ft == typeof(char[]))
                {
                    // Every char[] field needs MarshalAs with SizeConst, which gives n, the byte
                    // count of the field.
                    var n = fi.GetCustomAttribute<MarshalAsAttribute>().SizeConst;
                    var chars = (char[])fi.GetValue(data);
                    var bytes = new byte[n];
                    if (toNative)
                    {
                        // A null array is skipped, so its bytes stay as the zeros written by
                        // StructureToPtr.
                        if (chars == null) continue;
                        // Windows-1252 uses one byte per char, so longer text is cut at n chars
                        // and shorter text leaves zero bytes at the end.
                        Ansi.GetBytes(chars, 0, Math.Min(n, chars.Length), bytes, 0);
                        // All n bytes are copied, trailing zeros included, so nothing the runtime
                        // wrote for this field remains.
                        Marshal.Copy(bytes, 0, p, n);
                    }
                    else
                    {
                        Marshal.Copy(p, bytes, 0, n);
                        // Gives exactly n chars; trailing zero bytes become '\0' chars and are not
                        // trimmed.
                        fi.SetValue(data, Ansi.GetChars(bytes));
                    }
                }
                else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum)
                {
                    // GetValue returns a boxed copy of the nested structure, so changes made by
                    // the recursive call land in that box.
                    var inner = fi.GetValue(data);
                    CopyChars(ft, inner, p, toNative);
                    // On read, the changed box is stored back; without this the decoded text would
                    // be lost. On write nothing changes, so nothing is stored.
                    if (!toNative) fi.SetValue(data, inner);
                }
                else if (ft.IsArray && ft.GetElementType().IsValueType && !ft.GetElementType().IsPrimitive)
                {
                    // A null array is skipped, leaving its bytes zero on write.
                    var arr = (Array)fi.GetValue(data);
                    var et = ft.GetElementType();
                    // Element stride, e.g. 92 for btrAgendaRV: slot 3 of RDV starts at 12 + 3*92 =
                    // 288 from the day's start.
                    var size = Marshal.SizeOf(et);
                    for (int i = 0; arr != null && i < arr.Length; i++)
                    {
                        var inner = arr.GetValue(i);
                        CopyChars(et, inner, IntPtr.Add(p, i * size), toNative);
                        // Arrays of structures also return boxed copies, so each decoded element
                        // is written back at its index.
                        if (!toNative) arr.SetValue(inner, i);
                    }
                }
            }
        }

        #endregion

        #region File specification (stat / create buffers)

        /// <summary>Key segment, 16 bytes as in Btrieve's stat and create buffers.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrKey
        {
            /// <summary>
            /// A field at C# offset 10 has Position 11.
            /// </summary>
            public short Position;          // 1-based
            public short Length;
            public short IndexFlag;
            /// <summary>
            /// 4 bytes; the whole segment is 2+2+2+4+1+1+2+1+1 = 16 bytes.
            /// </summary>
            public int UniqueValues;
            public byte Type;               // extended key type
            public byte NullValue;
            public short Reserved;
            public byte NumKey;             // manual key number
            public byte Acs;
        }

        /// <summary>Stat / create buffer: 16-byte header, then the key segments.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrFileSpec
        {
            /// <summary>
            /// Record length in bytes; the header is 2+2+2+4+2+2+2 = 16 bytes.
            /// </summary>
            public short Length;
            public short PageSize;
            public short NumberIndex;
            public int NumberRecords;
            public short FileFlags;
            public short Reserved;
            public short PreAllocation;
            /// <summary>
            /// 24 segments of 16 bytes: 384 bytes after the header, 400 bytes in all.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public btrKey[] arKeys;
        }

        /// <summary>Any record read as raw bytes.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrGeneric8Ko
        {
            /// <summary>
            /// As a char[], it is decoded through CopyChars like any text field: one char per byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8192)]
            public char[] data;
        }

        #endregion

        #region Patients: Clients.dat, Clients2.dat, Clieindx.dat, Clients4.dat, Cliemut.dat

        /// <summary>Civil state, 194 bytes.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrEtatCivil
        {
            /// <summary>
            /// 4 + 30 + 80 + 80 = 194 bytes; nom starts at 34.
            /// </summary>
            public uint numero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] civil;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] nom;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] prenom;
        }

        /// <summary>Clients.dat, 1010 bytes: key 0 numero @0, key 1 nom @34, key 2 numPerso @194.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrClientsData
        {
            public btrEtatCivil etCiv;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] numPerso;
            /// <summary>
            /// 194 + 6 + 810 = 1010 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 810)]
            public byte[] reserve;
        }

        /// <summary>
        /// Clients2.dat: 716-byte fixed part, then the variable zone (13 x 4-byte field table at 716,
        /// data from 768, see ClientZoneVariable). Key 0 numero @0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrClients2Data
        {
            public btrEtatCivil etCiv;
            /// <summary>
            /// 194 + 520 = 714, the offset of NombreChampsSupp.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)]
            public byte[] reserve;
            public short NombreChampsSupp;                  // @714
            /// <summary>
            /// Raw bytes, not decoded as text; the whole record is 716 + 2048 = 2764 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            public byte[] ArrayData;                        // @716
        }

        /// <summary>Clieindx.dat, 896 bytes (the same layout as InteropOW_C's tag_clie3Indx).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrClients3Data
        {
            public btrEtatCivil Patient;                    // @0
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] numPerso;                         // @194
            /// <summary>
            /// A second civil-state block, for the payer, from 200 to 394.
            /// </summary>
            public btrEtatCivil Payeur;                     // @200
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] nomVitale;                        // @394
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] prenomVitale;                     // @426
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] numSS;                            // @458
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] adresse1;                         // @490
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] adresse2;                         // @570
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public char[] codePost;                         // @650
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] NumTel1;                          // @660
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] NumTel2;                          // @692
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] NumTel3;                          // @724
            public ushort jwCheck;                          // @756
            /// <summary>
            /// 758 + 138 = 896 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 138)]
            public byte[] reserve;                          // @758
        }

        /// <summary>Clients4.dat, 256 bytes: key 0 numero @0.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrClients4Data
        {
            /// <summary>
            /// 4 + 252 = 256 bytes.
            /// </summary>
            public uint numero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
            public byte[] reserve;
        }

        /// <summary>Cliemut.dat, 256 bytes: key 0 numero @0.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrClientMutuelle
        {
            public uint numero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
            public byte[] reserve;
        }

        /// <summary>Period of rights (long dates).</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrDatePeriode
        {
            /// <summary>
            /// Both are JDATL ints; a period takes 8 bytes.
            /// </summary>
            public int debut;
            public int fin;
        }

        /// <summary>
        /// 4 + 4 + 4 = 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrCouverturePeriode
        {
            public int debut;
            public int fin;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] code;
        }

        /// <summary>Rights periods, stored in the Clients2 variable zone (112 bytes).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrPeriodeDroit
        {
            /// <summary>
            /// 4*8 + 4*8 + 4*12 = 32 + 32 + 48 = 112 bytes; each array is created at its full
            /// length of 4.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public btrDatePeriode[] amc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public btrDatePeriode[] amo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public btrCouverturePeriode[] couv;
        }

        /// <summary>
        /// 11 + 30 + 30 = 71 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrIdentPraticien
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public char[] numero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] nom;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] prenom;
        }

        /// <summary>Care pathway (parcours de soins), stored in the Clients2 variable zone (77 bytes).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrSitParcours
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] situation;
            /// <summary>
            /// At offset 2; dateDeclaration follows at 73, giving 77 bytes.
            /// </summary>
            public btrIdentPraticien medecinTraitant;
            public int dateDeclaration;
        }

        #endregion

        #region Care records: Soins.dat, Soins2.dat, question.dat

        /// <summary>
        /// Soins.dat, 128 bytes: key 0 client @6; key 1 (date @10, numSoin @90); key 2 (client,
        /// date, numSoin) added by SoinRepository.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrSoinsData
        {
            /// <summary>
            /// These 6 header bytes put client at offset 6, so key 0 has Btrieve position 7.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] entete;
            public uint client;                             // @6
            public int date;                                // @10 long date
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] codeActe;                         // @14
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
            public char[] libelle;                          // @30
            /// <summary>
            /// Int hundredths (JMONT).
            /// </summary>
            public int montant;                             // @86 hundredths
            public uint numSoin;                            // @90
            /// <summary>
            /// 94 + 34 = 128 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 34)]
            public byte[] reserve;
        }

        /// <summary>Soins2.dat, 256 bytes: key 0 (Date @0, numSoin @4) unique.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrSoins2Data
        {
            /// <summary>
            /// JDATL; with numSoin, it is the unique 8-byte key; 4 + 4 + 248 = 256 bytes.
            /// </summary>
            public int Date;
            public uint numSoin;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 248)]
            public char[] observation;
        }

        /// <summary>question.dat, 256 bytes: key 0 client, key 1 (client @0, date @4).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrQuestMed
        {
            /// <summary>
            /// 4 + 4 + 248 = 256 bytes.
            /// </summary>
            public int client;
            public int date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 248)]
            public char[] reponses;
        }

        #endregion

        #region Quotes: devis.dat, devis2.dat, obsdevis.dat (key 0 = the 16 first bytes)

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrDevis
        {
            /// <summary>
            /// Key fields: 2 + 4 + 2 + 2 + 4 + 2 = 16 bytes, the same in all three quote records.
            /// </summary>
            public short cabinet;                           // @0
            public uint numPatient;                         // @2
            public short numDev;                            // @6
            public short numProp;                           // @8
            public int date;                                // @10
            public short numLigne;                          // @14
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] codeActe;                         // @16
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public char[] libelle;                          // @32
            /// <summary>
            /// 32 + 60 = 92; with the 160-byte reserve the record is 256 bytes.
            /// </summary>
            public int montant;                             // @92
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public byte[] reserve;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrDevis2
        {
            public short cabinet;
            public uint numPatient;
            public short numDev;
            public short numProp;
            public int date;
            public short numLigne;
            /// <summary>
            /// 16 + 4 + 236 = 256 bytes.
            /// </summary>
            public int montantRembourse;                    // @16
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 236)]
            public byte[] reserve;
        }

        /// <summary>obsdevis.dat: variable length, 16-byte fixed part (the key) then the text.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrDevisObservation
        {
            /// <summary>
            /// The stored length decides how much of the 240-char text follows the 16-byte key.
            /// </summary>
            public short cabinet;
            public uint numPatient;
            public short numDev;
            public short numProp;
            public int date;
            public short numLigne;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 240)]
            public char[] texte;
        }

        #endregion

        #region Practice: cabdetai.dat, CONST_W.DAT, CONST_W2.DAT

        /// <summary>cabdetai.dat, 4080 bytes: key 0 CabinetDetailsId @0.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrCabinetDetails
        {
            /// <summary>
            /// Int key, then the text fields; 3268 + 812 = 4080 bytes.
            /// </summary>
            public int CabinetDetailsId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] CodeClient;                       // @4
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            public char[] Datas;                            // @68 access token
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public char[] DatasR;                           // @2116 refresh token
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] EmailCabinet;                     // @3140
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 812)]
            public byte[] reserve;                          // @3268
        }

        /// <summary>CONST_W.DAT (flat, 5632 bytes): this 512-byte block, then 8 x constWCabinet.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct constWCommun
        {
            /// <summary>
            /// The block is 188 + 324 = 512 bytes, and 512 + 8*640 = 5632 bytes for the whole file.
            /// </summary>
            public ushort NombreCabinets;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] CodeClient;                       // @2
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] Adresse;                          // @18
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public char[] CodePostal;                       // @98
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] Ville;                            // @108
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 324)]
            public byte[] reserve;                          // @188
        }

        /// <summary>One practitioner of CONST_W.DAT, 640 bytes.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct constWCabinet
        {
            /// <summary>
            /// 80 + 160 + 32 + 368 = 640 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] nom;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public char[] titres;                           // @80
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] teleph;                           // @240
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 368)]
            public byte[] reserve;                          // @272
        }

        /// <summary>CONST_W2.DAT (flat, 8192 bytes): this 512-byte header (a copy of constWCommun), then 8 x constW2Cabinet.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct constW2Entete
        {
            /// <summary>
            /// Kept as raw bytes, so none of the copied header fields are decoded here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] reserve;
        }

        /// <summary>One practitioner of CONST_W2.DAT, 960 bytes.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct constW2Cabinet
        {
            /// <summary>
            /// 80 + 80 + 128 + 672 = 960 bytes, and 512 + 8*960 = 8192 for the file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] Nom;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] Prenom;                           // @80
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] Email;                            // @160
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 672)]
            public byte[] reserve;                          // @288
        }

        #endregion

        #region Acts: paract.dat, famactes.dat

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrDepasCMU
        {
            /// <summary>
            /// 8 + 4 = 12 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] CodeCCAM;
            /// <summary>
            /// Int hundredths (JMONT).
            /// </summary>
            public int plafond;
        }

        /// <summary>paract.dat, 256 bytes: key 0 (cabinet @0, code @10), key 1 (cabinet @0, Fam @2).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrParamActe
        {
            public ushort cabinet;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] Fam;                              // @2
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] code;                             // @10
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public char[] libelle;                          // @26
            public int prix;                                // @86
            /// <summary>
            /// 90 + 12 = 102, where the reserve starts; 102 + 154 = 256 bytes.
            /// </summary>
            public btrDepasCMU depasCMU;                    // @90
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 154)]
            public byte[] reserve;                          // @102
        }

        /// <summary>famactes.dat, 128 bytes: key 0 code @0.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrFamilleActe
        {
            /// <summary>
            /// 8 + 40 + 80 = 128 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] libelle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public byte[] reserve;
        }

        #endregion

        #region Agenda: agendaNN.dat (variable length: fixed part + NbRDV x btrAgendaRV + 2)

        /// <summary>One appointment, 92 bytes.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrAgendaRV
        {
            /// <summary>
            /// BCD: 09:05 is held as 0x0905.
            /// </summary>
            public ushort Heure;                            // BCD HHMM
            public ushort Duree;                            // minutes
            public sbyte Fauteuil;
            /// <summary>
            /// After 2 + 2 + 1 bytes, with no padding because Pack = 1.
            /// </summary>
            public uint Fiche;                              // @5
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public char[] nom;                              // @9
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public char[] prenom;                           // @29
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public char[] telephone;                        // @49
            public ushort Colors;                           // @69
            public sbyte Flags;                             // @71
            public byte DelaiSms;                           // @72
            public uint NumRemarque;                        // @73 remark number in AGENDOBS.DAT
            /// <summary>
            /// 77 + 15 = 92 bytes per slot.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public byte[] RemarqRDV;                        // @77
        }

        /// <summary>Fixed part of a day, 12 bytes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct btrAgendaFixe
        {
            /// <summary>
            /// The same six fields that begin btrAgendaDay, so a day's header can be read without
            /// its slots.
            /// </summary>
            public ushort Jour;
            public ushort OpenAM;
            public ushort CloseAM;
            public ushort OpenPM;
            public ushort ClosePM;
            public ushort NbRDV;
        }

        /// <summary>A day of a practitioner's agenda: key 0 Jour @0 (days since 1980-01-01), unique.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct btrAgendaDay
        {
            public ushort Jour;
            public ushort OpenAM;
            public ushort CloseAM;
            public ushort OpenPM;
            public ushort ClosePM;
            public ushort NbRDV;
            /// <summary>
            /// 150 * 92 = 13800 bytes; the whole structure is 12 + 13800 + 2 = 13814 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 150)]
            public btrAgendaRV[] RDV;
            /// <summary>
            /// At 13812 in this structure; a stored day with 3 appointments is 12 + 3*92 + 2 = 290
            /// bytes long.
            /// </summary>
            public ushort Fin;
        }

        #endregion
    }
}
