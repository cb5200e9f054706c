/*
 * Reads and writes agenda observation records whose stored length varies, using a row buffer of
 * 32804 bytes. IndexNumeroObs puts a 4-byte number in a key buffer for key 0. Before a write it
 * sets the record length from the model's longueur and fills the row from m_obsM; before any other
 * operation it restores the full 32804-byte length. A successful read replaces m_obsM and m_record
 * with a model converted from the row. GetNextRecordNumber works out the next number from the last
 * key, and UpdateExistingObservation merges changes into the held model in memory only.
 */
using System;
using System.Runtime.InteropServices;
using Online.Framework;

namespace InteropOW_C
{
    public class InteropBtrObsAgenda_C : InteropBtrBase_C
    {
        protected OBSAGENDARDV_M m_obsM = null;

        /// <summary>
        /// Initialiser un nouvelle objet InteropBtrObsAgenda_C.
        /// </summary>
        public InteropBtrObsAgenda_C(string fileFullPath)
            : base()
        {
            try
            {
                m_iRowDataLen = 32804;
                Init(fileFullPath, 32804);

                m_obsM = new OBSAGENDARDV_M();
                m_record = m_obsM;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Fonction de lecture d'un enregistrement ObsAgenda par son numero.
        /// </summary>
        /// <param name="op">Type d'operation</param>
        /// <param name="numero">Numero de l'observation</param>
        /// <returns>status de l'operation</returns>
        public unsafe StatusBtr IndexNumeroObs(OpBtr op, UInt32 numero)
        {
            IntPtr pNumero = (IntPtr)0;
            try
            {
                pNumero = Marshal.AllocHGlobal(Marshal.SizeOf(numero));
                Marshal.StructureToPtr(numero, pNumero, false);

                StatusBtr status = StatusBtr.NonDefini;
                // Ecriture des donnees puis execution de l'operation
                if (op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    if ((m_obsM != null) && (m_pRowData != (IntPtr)0))
                    {
                        // The length written is longueur plus 36, so a longueur of 100 gives 136.
                        // The sum is cast to UInt16 before it reaches ReInitLength.
                        UInt16 resizeTo = (UInt16)(m_obsM.longueur + 36);
                        ReInitLength(resizeTo);
                        if (op == OpBtr.BINSERT)
                            InteropOWUtils_C.RAZNonManagedMem(m_pRowData);

                        // Conversion de l'objet OBSAGENDARDV_M dans une structure OBSAGENDARDV passee en parametre a Btrieve.
                        byte* bptr_data = (byte*)m_pRowData.ToPointer();
                        // The result of Fill is checked here, as in the other files.
                        if (!m_obsM.Fill((OBSAGENDARDV*)bptr_data))
                        {
                            Marshal.FreeHGlobal(pNumero);
                            pNumero = (IntPtr)0;
                            return StatusBtr.NonDefini;
                        }
                    }
                    else
                    {
                        return StatusBtr.NonDefini;
                    }
                }
                else
                {
                    // Every operation other than a write resets the length to 32804, so the
                    // shorter length set by an earlier write is not kept for a read.
                    ReInitLength(32804);
                }
                status = IndexBtr(op, 0, pNumero);

                // Test du retour d'une operation de lecture et remplissage de l'objet OBSAGENDARDV_M
                if ((status == StatusBtr.OK) && ((op != OpBtr.BINSERT) && (op != OpBtr.BUPDATE) && (op != OpBtr.BCREATE)))
                {
                    if (m_pRowData == (IntPtr)0)
                    {
                        status = StatusBtr.NonDefini;
                    }
                    else
                    {
                        byte* bptr_data = (byte*)m_pRowData.ToPointer();
                        OBSAGENDARDV* dataIn = (OBSAGENDARDV*)bptr_data;
                        if (bptr_data != null)
                        {
                            m_obsM = (OBSAGENDARDV_M)dataIn;
                            m_record = m_obsM;
                        }
                        else
                        {
                            status = StatusBtr.NonDefini;
                        }
                    }
                }

                if (pNumero != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pNumero);
                    pNumero = (IntPtr)0;
                }
                return status;
            }
            catch (Exception e)
            {
                if (pNumero != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pNumero);
                    pNumero = (IntPtr)0;
                }
                OnlineLog.Error("BTRV", "InteropBtrObsAgenda_C::IndexNumeroObs - Failed to read a record - " + m_btrFilepath, e);
                return StatusBtr.NonDefini;
            }
        }

        public uint GetNextRecordNumber()
        {
            UInt32 NextID = 0;
            try
            {
                // BGETKEYLAST on key 0 gives the highest number, and adding one yields the next.
                // Example: a last number of 41 returns 42, an empty file or any other failure
                // status returns 1, and only the catch returns 0.
                if (IndexBtr(OpBtr.BGETKEYLAST, 0, m_kbuf) == StatusBtr.OK)
                {
                    NextID = (UInt32)Marshal.ReadInt32(m_kbuf, 0);
                }
                else
                {
                    NextID = 0;
                }
                InteropOWUtils_C.RAZNonManagedMem(m_kbuf);

                NextID++;
                return NextID;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropBtrObsAgenda_C::GetNextRecordNumber() - Failed to get last record number - " + m_btrFilepath, e);
                return 0;
            }
        }

        /// <summary>
        /// Accesseurs de la structure d'enregistrement OBSAGENDARDV_M managée.
        /// </summary>
        public OBSAGENDARDV_M Observation
        {
            get { return m_obsM; }
            // The setter puts the same object in m_obsM and m_record, so the next write through
            // IndexNumeroObs fills the row from it.
            set { m_obsM = value; m_record = value; }
        }

        public override Object Record
        {
            set
            {
                // The check is for the exact type, so a value of any other type, including a
                // subclass, is ignored.
                if (value.GetType() == typeof(OBSAGENDARDV_M)) // On ne traite que les objet de ce type
                {
                    OBSAGENDARDV_M obj = (OBSAGENDARDV_M)value;
                    m_obsM = obj;
                    m_record = obj;
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateExistingObservation(OBSAGENDARDV_M _obs)
        {
            if (_obs == null) return false;
            OBSAGENDARDV_M obsM = m_obsM;
            if (obsM == null) return false;

            // Changes are merged only when numero matches. longueur and Remark are copied when
            // they differ, and the return value tells whether anything changed. Nothing is written
            // to the file here.
            if (_obs.numero == obsM.numero)
            {
                bool b = false;

                if (_obs.longueur != obsM.longueur)
                {
                    obsM.longueur = _obs.longueur;
                    b = true;
                }
                // The Remark test is null-aware: two nulls count as equal, and a null incoming
                // Remark replaces a non-null one.
                if ((m_obsM.Remark != null && !m_obsM.Remark.Equals(_obs.Remark)) || (m_obsM.Remark == null && _obs.Remark != null))
                {
                    m_obsM.Remark = _obs.Remark;
                    b = true;
                }
                return b;
            }
            return false;
        }
    }
}
