/*
 * Wraps a Btrieve patient index file whose rows are 0x380 (896) bytes, keeping one current
 * CliIndx_M in cliIndxM that every setter here also stores in the base m_record. IndexNumeroFiche
 * passes a patient number as the key on key 0 to the base IndexBtr. Before insert, update or
 * create it fills the native row buffer from cliIndxM, and after other successful operations it
 * turns the returned row into a new cliIndxM. GetNextRecordNumber proposes the next number from
 * the highest key. UpdtaExistingCliIndx merges input fields into cliIndxM, which a following
 * BUPDATE through IndexNumeroFiche fills into the row. RowDataMapping decodes the same row buffer
 * field by field at fixed byte offsets.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Online.Framework;

namespace InteropOW_C
{
    public class InteropBtrClieIndx_C : InteropBtrBase_C
    {
        /// <summary>
        /// Current record; each assignment in this class stores the same object in m_record too, so
        /// the base class and this field point at one record.
        /// </summary>
        protected CliIndx_M cliIndxM;

        /// <summary>
        /// The 0x380 (896) byte row length matches the last field decoded in RowDataMapping:
        /// reserve starts at offset 758 and its 0x8a (138) bytes end at 896.
        /// </summary>
        public InteropBtrClieIndx_C(string fileFullPath)
        {
            bool flag1 = false;
            // flag1 becomes true only when Init and the record creation both finish; if either
            // throws, the finally block disposes the base before the exception leaves the
            // constructor.
            try
            {
                this.m_iRowDataLen = 0x380;
                base.Init(fileFullPath, 0x380);
                CliIndx_M ex1 = new CliIndx_M();
                this.cliIndxM = ex1;
                this.m_record = ex1;
                flag1 = true;
            }
            finally
            {
                if (!flag1)
                {
                    base.Dispose(true);
                }
            }
        }

        public unsafe StatusBtr IndexNumeroFiche(OpBtr op, uint numero)
        {
            IntPtr ptr1 = IntPtr.Zero;
            try
            {
                global::tag_clie3Indx* iclie3Indx1;
                // The key buffer holds the 4-byte patient number in unmanaged memory and is freed
                // on both the normal path and the exception path.
                IntPtr ptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(numero));
                ptr1 = ptr2;
                Marshal.StructureToPtr(numero, ptr1, false);
                StatusBtr btr9 = StatusBtr.NonDefini;
                bool flag1 = true;
                // Write operations need a row buffer and a current record with a Patient. Without
                // them, or when Fill returns false, Btrieve is not called and NonDefini is
                // returned.
                if ((op == OpBtr.BINSERT) || (op == OpBtr.BUPDATE) || (op == OpBtr.BCREATE))
                {
                    CliIndx_M ex2 = this.cliIndxM;
                    if ((this.m_pRowData != IntPtr.Zero) && (ex2 != null) && (ex2.Patient != null))
                    {
                        iclie3Indx1 = (global::tag_clie3Indx*)(this.m_pRowData.ToPointer());
                        // Only insert zeroes the row buffer before Fill; for update and create,
                        // Fill writes over whatever the buffer already holds.
                        if (op == OpBtr.BINSERT)
                        {
                            IntPtr ptr4 = new IntPtr((void*)iclie3Indx1);
                            InteropOWUtils_C.RAZNonManagedMem(ptr4);
                        }
                        flag1 = this.cliIndxM.Fill(iclie3Indx1);
                    }
                    else
                    {
                        flag1 = false;
                    }
                }
                if (flag1)
                {
                    // Key number 0 is Numero in CleIndex_CliIndx, so the patient number is the key
                    // value for this call.
                    btr9 = base.IndexBtr(op, 0, ptr1);
                    // After a successful read-type operation the native row becomes a new
                    // CliIndx_M that replaces the current record; a missing row buffer turns the
                    // success into NonDefini.
                    if (((btr9 == StatusBtr.B_SUCCESS) && (op != OpBtr.BINSERT)) && (((op != OpBtr.BUPDATE) && (op != OpBtr.BCREATE))))
                    {
                        if (this.m_pRowData != IntPtr.Zero)
                        {
                            iclie3Indx1 = (global::tag_clie3Indx*)(this.m_pRowData.ToPointer());
                            if (iclie3Indx1 != null)
                            {
                                CliIndx_M ex3 = (CliIndx_M)(*iclie3Indx1);
                                this.cliIndxM = ex3;
                                this.m_record = ex3;
                            }
                            else
                            {
                                btr9 = StatusBtr.NonDefini;
                            }
                        }
                        else
                        {
                            btr9 = StatusBtr.NonDefini;
                        }
                    }
                }
                if (ptr1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr1);
                    ptr1 = IntPtr.Zero;
                }
                return btr9;
            }
            catch (Exception exception1)
            {
                // Any exception frees the key buffer, is logged and is reported as NonDefini
                // instead of propagating.
                if (ptr1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr1);
                }
                OnlineLog.Error("BTRV", ("InteropBtrClieIndx_C::IndexNumeroFiche - Failed to read a record of patient Index for " + this.m_btrFilepath), exception1);
                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// Reads only the key of the highest record (BGETHI + BKEY50 = 63, BGETKEYLAST) and returns
        /// its first four bytes plus one. A last number of 41 gives 42, and a failed read, such as
        /// on an empty file, gives 1. Zero comes only from an exception, or from a last key of
        /// uint.MaxValue, where the addition wraps.
        /// </summary>
        public uint GetNextRecordNumber()
        {
            try
            {
                uint num1;
                if (base.IndexBtr(OpBtr.BGETHI + (short)OpBtr.BKEY50, 0, this.m_kbuf) == StatusBtr.B_SUCCESS)
                {
                    num1 = (uint)Marshal.ReadInt32(this.m_kbuf, 0);
                }
                else
                {
                    num1 = 0;
                }
                // Clears the key buffer so the key just read does not stay in m_kbuf for the next
                // operation.
                InteropOWUtils_C.RAZNonManagedMem(this.m_kbuf);
                num1 += 1;
                return num1;
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ("InteropBtrClieIndx_C::GetNextRecordNumber - Failed to get last record number for " + this.m_btrFilepath), exception1);
                return 0;
            }
        }

        public CliIndx_M CliIndx
        {
            get
            {
                return this.cliIndxM;
            }
            set
            {
                this.cliIndxM = value;
                this.m_record = value;
            }
        }

        /// <summary>
        /// Accepts only an object whose exact type is CliIndx_M and silently ignores other types,
        /// subclasses included. A null value throws when GetType is called.
        /// </summary>
        public override object Record
        {
            set
            {
                if (value.GetType() == typeof(CliIndx_M))
                {
                    CliIndx_M ex1 = (CliIndx_M)value;
                    this.cliIndxM = ex1;
                    this.m_record = ex1;
                }
            }
        }

        /// <summary>
        /// Merges the input into the current record only when both have a Patient with the same
        /// numero, and returns true if any stored value changed. Null or empty text fields in the
        /// input keep the stored value. cliIndxM and its numPerso must be non-null here, and so
        /// must its Payeur when the input carries a payer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdtaExistingCliIndx(CliIndx_M @in)
        {
            EtCivEx_M ex1;
            EtCivEx_M ex2 = @in.Patient;
            if (ex2 != null)
            {
                CliIndx_M ex3 = this.cliIndxM;
                ex1 = ex3.Patient;
                if ((ex1 != null) && (ex2.numero == ex1.numero))
                {
                    bool flag1 = false;
                    // An empty or null numPerso keeps the stored one, as for the other text fields.
                    if (!string.IsNullOrEmpty(@in.numPerso) && @in.numPerso != ex3.numPerso)
                    {
                        this.cliIndxM.numPerso = @in.numPerso;
                        flag1 = true;
                    }
                    // {0,6} right-aligns a numPerso shorter than six characters, and ###### has no
                    // effect on a string argument, so "42" becomes four spaces then "42". This
                    // also marks the record as changed.
                    if (this.cliIndxM.numPerso.Length < 6)
                    {
                        this.cliIndxM.numPerso = string.Format("{0,6:######}", this.cliIndxM.numPerso);
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.adresse1) || @in.adresse1.Equals(this.cliIndxM.adresse1)))
                    {
                        this.cliIndxM.adresse1 = @in.adresse1;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.adresse2) || @in.adresse2.Equals(this.cliIndxM.adresse2)))
                    {
                        this.cliIndxM.adresse2 = @in.adresse2;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.NumTel1) || @in.NumTel1.Equals(this.cliIndxM.NumTel1)))
                    {
                        this.cliIndxM.NumTel1 = @in.NumTel1;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.NumTel2) || @in.NumTel2.Equals(this.cliIndxM.NumTel2)))
                    {
                        this.cliIndxM.NumTel2 = @in.NumTel2;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.NumTel3) || @in.NumTel3.Equals(this.cliIndxM.NumTel3)))
                    {
                        this.cliIndxM.NumTel3 = @in.NumTel3;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.Patient.nom) || @in.Patient.nom.Equals(this.cliIndxM.Patient.nom)))
                    {
                        this.cliIndxM.Patient.nom = @in.Patient.nom;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.Patient.prenom) || @in.Patient.prenom.Equals(this.cliIndxM.Patient.prenom)))
                    {
                        this.cliIndxM.Patient.prenom = @in.Patient.prenom;
                        flag1 = true;
                    }
                    if (!(string.IsNullOrEmpty(@in.Patient.civil) || @in.Patient.civil.Equals(this.cliIndxM.Patient.civil)))
                    {
                        this.cliIndxM.Patient.civil = @in.Patient.civil;
                        flag1 = true;
                    }
                    // The payer number is copied whenever it differs, zero included, unlike the
                    // text fields. With no payer in the input, the stored payer is left untouched.
                    ex1 = @in.Payeur;
                    if (ex1 != null)
                    {
                        uint num1 = ex1.numero;
                        if (!num1.Equals(this.cliIndxM.Payeur.numero))
                        {
                            this.cliIndxM.Payeur.numero = @in.Payeur.numero;
                            flag1 = true;
                        }
                        if (!(string.IsNullOrEmpty(@in.Payeur.nom) || @in.Payeur.nom.Equals(this.cliIndxM.Payeur.nom)))
                        {
                            this.cliIndxM.Payeur.nom = @in.Payeur.nom;
                            flag1 = true;
                        }
                        if (!(string.IsNullOrEmpty(@in.Payeur.prenom) || @in.Payeur.prenom.Equals(this.cliIndxM.Payeur.prenom)))
                        {
                            this.cliIndxM.Payeur.prenom = @in.Payeur.prenom;
                            flag1 = true;
                        }
                        if (!(string.IsNullOrEmpty(@in.Payeur.civil) || @in.Payeur.civil.Equals(this.cliIndxM.Payeur.civil)))
                        {
                            this.cliIndxM.Payeur.civil = @in.Payeur.civil;
                            flag1 = true;
                        }
                        return flag1;
                    }
                    else
                    {
                        return flag1;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes the row at fixed offsets. The patient number is at 0, civil at 4 (30 bytes), nom
        /// at 34 (80), prenom at 114 (80) and numPerso at 194 (6). The payer number is at 200, with
        /// its civil at 204, nom at 234 and prenom at 314. Then come numSS at 458, addresses at 490
        /// and 570, codePost at 650, phones at 660, 692 and 724, jwCheck at 756, and reserve from
        /// 758 to 896. Bytes 394 to 457 are not read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool RowDataMapping()
        {
            // Keeps numPerso so the error log can name the file number once it has been decoded.
            string text1 = "";
            try
            {
                global::tag_clie3Indx* iclie3Indx1;
                if (this.m_pRowData == IntPtr.Zero)
                {
                    return false;
                }
                iclie3Indx1 = (global::tag_clie3Indx*)(this.m_pRowData.ToPointer());
                this.cliIndxM.numPerso = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 194, 6, false);
                text1 = this.cliIndxM.numPerso;
                // Patient and Payeur are replaced with new objects, so references to the previous
                // ones held elsewhere do not see the new values.
                this.cliIndxM.Patient = new EtCivEx_M();
                this.cliIndxM.Patient.numero = (uint)(*((int*)iclie3Indx1));
                this.cliIndxM.Patient.civil = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 4, 30);
                this.cliIndxM.Patient.nom = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 34, 80);
                this.cliIndxM.Patient.prenom = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 114, 80);
                this.cliIndxM.Payeur = new EtCivEx_M();
                this.cliIndxM.Payeur.numero = (uint)(*((int*)((sbyte*)iclie3Indx1 + 200)));
                this.cliIndxM.Payeur.civil = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 204, 30);
                this.cliIndxM.Payeur.nom = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 234, 80);
                this.cliIndxM.Payeur.prenom = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 314, 80);
                this.cliIndxM.numSS = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 458, 0x20);
                this.cliIndxM.adresse1 = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 490, 80);
                this.cliIndxM.adresse2 = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 570, 80);
                this.cliIndxM.codePost = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 650, 10);
                this.cliIndxM.NumTel1 = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 660, 0x20);
                this.cliIndxM.NumTel2 = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 692, 0x20);
                this.cliIndxM.NumTel3 = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 724, 0x20);
                this.cliIndxM.jwCheck = *((ushort*)((sbyte*)iclie3Indx1 + 756));
                this.cliIndxM.reserve = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)iclie3Indx1 + 758, 0x8a);
                return true;
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ((("InteropBtrClieIndx_C::RowDataMapping - Failed to map native structure to managed one for " + this.m_btrFilepath) + " (numéro dossier = " + text1) + ")"), exception1);
                return false;
            }
        }
    }
}
