/*
 * Reads and writes client records of 1010 bytes in an indexed file through the base class's
 * IndexBtr, and keeps the current record both as the typed cliM and as the base field m_record.
 * IndexNumeroFiche looks up by key 0 with a uint number, and IndexNom looks up by key 1 with a
 * name. Each passes the key through a block of unmanaged memory. When a read succeeds, the row
 * buffer m_pRowData is converted into a new Cli_M, which replaces both fields. For insert, update
 * and create, IndexNumeroFiche first writes cliM into the row buffer and does not read it back.
 * GetNextRecordNumber derives the next free number from the last key-0 entry, and
 * UpdateExistingCliM merges new values into cliM in memory only.
 */
using InteropOW_C;
using Online.Framework;
using System;
using System.Runtime.InteropServices;

namespace InteropOW_C
{
    public class InteropBtrClient_C : InteropBtrBase_C
    {
        ///#region TAttributes
        protected Cli_M cliM;
        ///#endregion

        public InteropBtrClient_C(string fileFullPath)
        {
            // bRet stays false unless every step completes. In that case the finally block calls
            // base.Dispose(true) to release whatever Init allocated, and the exception still
            // propagates to the caller.
            bool bRet = false;
            try
            {
                // The row length is set here and also passed to Init, which sizes the row buffer
                // from it.
                m_iRowDataLen = 1010;
                Init(fileFullPath, 1010);

                // Starts with an empty Cli_M and assigns the same instance to cliM and m_record.
                // Every later assignment in this class keeps these two fields pointing at one
                // object.
                Cli_M pcliM = new Cli_M();
                this.cliM = pcliM;
                this.m_record = pcliM;
                bRet = true;
            }
            finally
            {
                if (bRet == false)
                {
                    base.Dispose(true);
                }
            }
        }

        ///#region public members

        /// <summary>
        /// utile pour historique ficheClient (ficheClosePage) -
        /// on remplit une partie du record et on interroge l'index #0 (CODE_FICHE)
        /// </summary>
        public unsafe StatusBtr IndexNumeroFiche(OpBtr op, uint numero)
        {
            StatusBtr iRetStatus, retVal;
            IntPtr pNumeroFiche = IntPtr.Zero;
            IntPtr pDataLocal;
            Cli_M recCliTemp;

            try
            {
                // IndexBtr takes the key as a pointer, so the 4-byte uint is copied into unmanaged
                // memory. The block is freed in the exit region or in the catch.
                IntPtr pNumFiche = Marshal.AllocHGlobal(Marshal.SizeOf(numero));
                
                pNumeroFiche = pNumFiche;

                Marshal.StructureToPtr(numero, pNumeroFiche, false);

                iRetStatus = StatusBtr.NonDefini;

                // si on doit remplir le data buffer, on écrase ce qui a été retourné par le btrieve.
                /// (uniquement pour INSERT/UPDATE/CREATE)
                if (  op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    IntPtr pNullWrite = IntPtr.Zero;
                    if (m_pRowData == pNullWrite)
                    {
                        retVal = StatusBtr.NonDefini;
                        return retVal;
                    }

                    if (this.cliM != null )
                    {
                        if (this.cliM.etCiv != null )
                        {
                            CLIENTW* pDataWrite = (CLIENTW*)m_pRowData.ToPointer();
                            // il faut initialiser le buffer avant de le remplir.
                            if (op == OpBtr.BINSERT)
                            { // pour INSERT seulement
                                // Only INSERT zeroes the whole buffer first. UPDATE and CREATE
                                // keep the bytes already in the buffer for any part that Fill does
                                // not write.
                                IntPtr pTmp = new IntPtr(pDataWrite);
                                InteropOWUtils_C.RAZNonManagedMem(pTmp);
                            }

                            if (cliM.Fill(pDataWrite) == false)
                            {
                                retVal = StatusBtr.NonDefini;
                                return retVal;
                            }
                        }
                        else
                        {
                            retVal = StatusBtr.NonDefini;
                            return retVal;
                        }
                    }
                    else
                    {
                        retVal = StatusBtr.NonDefini;
                        return retVal;
                    }
                }

                // Key number 0 is the index queried with the record number.
                iRetStatus = IndexBtr(op, 0, pNumeroFiche);

                //Interdit la recopie des données dans le cas d'un UPDATE/INSERT
                //car le buffer de l'objet pas forcement a jour.
                if(
                    (iRetStatus == StatusBtr.OK) &&
                    op != OpBtr.BINSERT &&
                    op != OpBtr.BUPDATE &&
                    op != OpBtr.BCREATE
                )
                {
                    // After a successful read, the row is converted to a new Cli_M through the
                    // explicit CLIENTW conversion, and it replaces cliM and m_record. A reference
                    // obtained earlier through m_cliM still points at the previous object.
                    IntPtr pNullRow = IntPtr.Zero;
                    if (m_pRowData == pNullRow)
                    {
                        iRetStatus = StatusBtr.NonDefini;
                    }
                    else
                    {
                        CLIENTW* pDataRead = (CLIENTW*)m_pRowData.ToPointer();
                        if (pDataRead != null)
                        {
                            recCliTemp = (Cli_M)(*(pDataRead));
                            this.cliM = recCliTemp;
                            this.m_record = recCliTemp;
                        }
                        else
                        {
                            iRetStatus = StatusBtr.NonDefini;
                        }
                    }
                }

                ///#region exit
                IntPtr pNullExit = IntPtr.Zero;
                // Frees the key block and clears both locals, so the catch below cannot free it a
                // second time.
                if (pNumFiche != pNullExit)
                {
                    Marshal.FreeHGlobal(pNumFiche);
                    pDataLocal = IntPtr.Zero;
                    pNumFiche = pDataLocal;
                    pNumeroFiche = IntPtr.Zero;
                }
                ///#endregion
                retVal = iRetStatus;

                return retVal;
            }
            catch (System.Exception eException)
            {
                // Free the unmanaged memory.
                IntPtr pNullCatch = IntPtr.Zero;
                // pNumeroFiche is non-zero here only if the exception happened after the
                // allocation and before the exit region cleared it.
                if (pNumeroFiche != pNullCatch)
                {
                    Marshal.FreeHGlobal(pNumeroFiche);
                }
                // Exceptions are logged and turned into NonDefini, so callers only ever see a
                // status.
                OnlineLog.Error("BTRV", "InteropBtrClient_C::IndexNumeroFiche - Failed to read a record - " + m_btrFilepath, eException);

                retVal = StatusBtr.NonDefini;
                return retVal;
            }
        }

        /// <summary>
        /// Looks up through key 1 using the name as the key. Unlike IndexNumeroFiche, it never
        /// fills the row buffer before the call. A write operation here therefore sends whatever
        /// the buffer already holds, and on OK the buffer is read back into cliM and m_record
        /// whatever the operation.
        /// </summary>
        public unsafe StatusBtr IndexNom(OpBtr op, string strNom)
        {
            StatusBtr iRetStatus, retVal;
            IntPtr pNom = IntPtr.Zero;
            IntPtr pDataLocal;
            Cli_M recCliTemp;

            try
            {
                // The name is marshalled as a null-terminated Windows-1252 string, the encoding of
                // the records. A null name gives a zero pointer, which is passed on unchanged.
                IntPtr pNomClient = InteropOWUtils_C.StringToHGlobal1252(strNom);
                pNom = pNomClient;
                // The name block is freed in the exit region below or in the catch.
                iRetStatus = IndexBtr(op, 1, pNom);

                if (iRetStatus == StatusBtr.OK) /// 0 = Status_Ok
                {
                    IntPtr pNullRow = IntPtr.Zero;
                    if (this.m_pRowData == pNullRow)
                    {
                        iRetStatus = StatusBtr.NonDefini;
                    }
                    else
                    {
                        CLIENTW* pDataRead = (CLIENTW*)m_pRowData.ToPointer();
                        if (pDataRead != null)
                        {
                            recCliTemp = (Cli_M)(*(pDataRead));
                            cliM = recCliTemp;
                            m_record = recCliTemp;
                        }
                        else
                        {
                            iRetStatus = StatusBtr.NonDefini;
                        }
                    }
                }

                ///#region exit
                IntPtr pNullExit = IntPtr.Zero;
                // Frees the marshalled name and clears both locals, so the catch cannot free it
                // again. A null name gave a zero pointer, so nothing is freed in that case.
                if (pNomClient != pNullExit)
                {
                    Marshal.FreeHGlobal(pNomClient);
                    pDataLocal = IntPtr.Zero;
                    pNomClient = pDataLocal;
                    pNom = IntPtr.Zero;
                }
                ///#endregion
                retVal = iRetStatus;

                return retVal;
            }
            catch (System.Exception eException)
            {
                // Free the unmanaged memory.
                IntPtr pNullCatch = IntPtr.Zero;
                if (pNom != pNullCatch)
                {
                    Marshal.FreeHGlobal(pNom);
                }

                OnlineLog.Error("BTRV", "InteropBtrClient_C::IndexNom - Failed to read a record for " + m_btrFilepath, eException);
                retVal = StatusBtr.NonDefini;
                return retVal;
            }
        }

        public uint GetNextRecordNumber()
        {
            UInt32 iRetUInt32, UInt32Ret;
            StatusBtr statusRet;

            try
            {
                OnlineLog.Info("BTRV", "InteropBtrClient_C::GetNextRecordNumber - Try to get last record.");
                // Asks for the last entry of key 0 into the shared key buffer m_kbuf. The first 4
                // bytes of that key are read as the record number.
                statusRet = IndexBtr(OpBtr.BGETKEYLAST, 0, m_kbuf);

                if (statusRet == StatusBtr.OK)
                {
                    iRetUInt32 = (uint)Marshal.ReadInt32(m_kbuf, 0); ///u_i_num_client
                }
                else
                {
                    // Any status other than OK, an empty file for instance, counts as a last
                    // number of 0, so the method returns 1.
                    iRetUInt32 = 0;
                }

                // The shared key buffer is zeroed after use, so the next operation that uses
                // m_kbuf does not find this key left in it.
                InteropOWUtils_C.RAZNonManagedMem(m_kbuf);
                OnlineLog.Info("BTRV", string.Format("InteropBtrClient_C::GetNextRecordNumber - last record --> {0}", iRetUInt32));

                // For example, a last number of 41 returns 42.
                UInt32Ret = iRetUInt32 + 1;
                return UInt32Ret;
            }
            catch (System.Exception eException)
            {
                OnlineLog.Error("BTRV", "InteropBtrClient_C::GetNextRecordNumber - Failed to get last record number for " + m_btrFilepath, eException);
                // A return of 0 signals failure. The normal path returns the last number plus one.
                UInt32Ret = 0;
                return UInt32Ret;
            }
        }

        /// <summary>
        /// Merges @in into the record last read, as UpdtaExistingCliIndx does for the index file:
        /// same number only; empty text and zero dates never erase stored values. Returns true
        /// when something changed; nothing is written to the file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateExistingCliM(Cli_M @in)
        {
            // Nothing is merged unless both records and their etCiv exist and the two numero
            // values match. Otherwise the method returns false, the same result as when nothing
            // changed.
            if (@in == null || @in.etCiv == null || cliM == null || cliM.etCiv == null || @in.etCiv.numero != cliM.etCiv.numero)
                return false;

            bool flag1 = false;
            // A string field is copied only when the incoming value is non-empty and differs by an
            // ordinal, case-sensitive Equals. For example, an incoming nom of "" keeps the stored
            // name, while "DUPONT" replaces "Dupont".
            if (!(string.IsNullOrEmpty(@in.numPerso) || @in.numPerso.Equals(cliM.numPerso)))
            {
                cliM.numPerso = @in.numPerso;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.etCiv.nom) || @in.etCiv.nom.Equals(cliM.etCiv.nom)))
            {
                cliM.etCiv.nom = @in.etCiv.nom;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.etCiv.prenom) || @in.etCiv.prenom.Equals(cliM.etCiv.prenom)))
            {
                cliM.etCiv.prenom = @in.etCiv.prenom;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.etCiv.civil) || @in.etCiv.civil.Equals(cliM.etCiv.civil)))
            {
                cliM.etCiv.civil = @in.etCiv.civil;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.telPers) || @in.telPers.Equals(cliM.telPers)))
            {
                cliM.telPers = @in.telPers;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.telProf) || @in.telProf.Equals(cliM.telProf)))
            {
                cliM.telProf = @in.telProf;
                flag1 = true;
            }
            if (!(string.IsNullOrEmpty(@in.numSS) || @in.numSS.Equals(cliM.numSS)))
            {
                cliM.numSS = @in.numSS;
                flag1 = true;
            }
            // Numeric fields follow the same rule, with 0 meaning that no value was given. An
            // incoming dateNais of 0 keeps the stored date.
            if (@in.dateNais != 0 && @in.dateNais != cliM.dateNais)
            {
                cliM.dateNais = @in.dateNais;
                flag1 = true;
            }
            if (@in.dateDevis != 0 && @in.dateDevis != cliM.dateDevis)
            {
                cliM.dateDevis = @in.dateDevis;
                flag1 = true;
            }
            if (@in.dateDernSoin != 0 && @in.dateDernSoin != cliM.dateDernSoin)
            {
                cliM.dateDernSoin = @in.dateDernSoin;
                flag1 = true;
            }
            if (@in.cabinet != 0 && @in.cabinet != cliM.cabinet)
            {
                cliM.cabinet = @in.cabinet;
                flag1 = true;
            }
            // The flags are always sent by the callers (0 = no SMS, 'O'/'N' for the treatment).
            if (@in.IsSMS != cliM.IsSMS)
            {
                cliM.IsSMS = @in.IsSMS;
                flag1 = true;
            }
            // For enTrait and planTrait, 0 also means the value was not sent. Unlike IsSMS, they
            // cannot be reset to zero through this method.
            if (@in.enTrait != 0 && @in.enTrait != cliM.enTrait)
            {
                cliM.enTrait = @in.enTrait;
                flag1 = true;
            }
            if (@in.planTrait != 0 && @in.planTrait != cliM.planTrait)
            {
                cliM.planTrait = @in.planTrait;
                flag1 = true;
            }
            // Returns true if at least one field changed. cliM still has to be written to the file
            // by a separate call for the change to be kept.
            return flag1;
        }

        /// <summary>
        /// The setter assigns both cliM and m_record, so the base class keeps working on the same
        /// object.
        /// </summary>
        public Cli_M m_cliM
        {
            get
            {
                return cliM;
            }
            set
            {
                cliM = value;
                m_record = value;
            }
        }


        /// <summary>
        /// Only a value whose runtime type is exactly Cli_M is taken. Any other type, including a
        /// subclass, is ignored and the current record is kept.
        /// </summary>
        public override object Record
        {
            set
            {
                if (value.GetType() == typeof(Cli_M))
                {
                    Cli_M pcliM = (Cli_M)value;
                    cliM = pcliM;
                    m_record = pcliM;
                }
            }
        }
        ///#endregion
    }
}
