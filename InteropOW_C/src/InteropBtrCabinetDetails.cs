/*
 * Reads and writes cabinet-detail records through the Btrieve calls of InteropBtrBase_C, using a
 * 4080-byte native row buffer. The constructor sets that size, opens the file through Init and
 * puts an empty CabinetDetails_M in both m_cabinetM and m_record. IndexCabinetId turns an id into
 * a 4-byte key. Before a write it fills the native row from m_cabinetM, then it runs the operation
 * on key 0, and after a successful read it replaces m_cabinetM with a model converted from the
 * row. GetNextCabinetDetailsId works out the next id from the last key, and
 * UpdateExistingCabinetDetails merges changed fields into the held model in memory only.
 */
using System;
using System.Runtime.InteropServices;
using Online.Framework;

namespace InteropOW_C
{
    public class InteropBtrCabinetDetails : InteropBtrBase_C
    {
        protected CabinetDetails_M m_cabinetM = null;

        public InteropBtrCabinetDetails(string fileFullPath)
            : base()
        {
            try
            {
                // The row length is set before Init so that the base class works with the same
                // 4080-byte size that Init receives; if either step throws, the catch calls
                // Dispose(true) and rethrows the exception to the caller.
                m_iRowDataLen = 4080;
                Init(fileFullPath, 4080);

                m_cabinetM = new CabinetDetails_M();
                m_record = m_cabinetM;
            }
            catch
            {
                Dispose(true);
                throw;
            }

        }

        public int GetNextCabinetDetailsId()
        {
            int Id = 0;
            try
            {
                // BGETKEYLAST on key 0 leaves the highest key in m_kbuf, and its first four bytes
                // are read as the id; any other status is treated as an empty file. Example: a
                // last key of 41 returns 42, an empty file returns 1, and only the catch returns
                // 0.
                if (IndexBtr(OpBtr.BGETKEYLAST, 0, m_kbuf) == StatusBtr.OK)
                {
                    Id = Marshal.ReadInt32(m_kbuf, 0);
                }
                else
                {
                    Id = 0;
                }

                // m_kbuf is a base-class buffer, so it goes through RAZNonManagedMem once the id
                // has been read from it.
                InteropOWUtils_C.RAZNonManagedMem(m_kbuf);

                Id = Id + 1;
                return Id;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", " InteropBtrCabinetDetails::GetNextCabinetDetailsId - Failed to get last key for " + m_btrFilepath, e);
                return 0;
            }
        }

        public unsafe StatusBtr IndexCabinetId(OpBtr op, Int32 id)
        {
            IntPtr pId = (IntPtr)0;
            try
            {
                // The id is copied into a 4-byte unmanaged block that serves as the key buffer for
                // IndexBtr; the block is freed on the normal return and in the catch.
                pId = Marshal.AllocHGlobal(Marshal.SizeOf(id));
                Marshal.StructureToPtr(id, pId, false);

                StatusBtr status = StatusBtr.NonDefini;
                // Ecriture des donnees puis execution de l'operation
                if (op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    if ((m_cabinetM != null) && (m_pRowData != (IntPtr)0))
                    {
                        // Only BINSERT passes the row through RAZNonManagedMem before Fill; for
                        // BUPDATE and BCREATE, Fill writes over the row as the last read left it.
                        if( op == OpBtr.BINSERT)
                            InteropOWUtils_C.RAZNonManagedMem(m_pRowData);

                        // Conversion de l'objet CabinetDetails_M dans une structure CabinetDetails passee en parametre a Btrieve.
                        byte* bptr_data = (byte*)m_pRowData.ToPointer();
                        // If Fill fails, or if the model or the row buffer is missing, NonDefini
                        // is returned and IndexBtr is not called.
                        if (m_cabinetM.Fill((CabinetDetails*)bptr_data) == false)
                        {
                            return StatusBtr.NonDefini;
                        }
                    }
                    else
                    {
                        return StatusBtr.NonDefini;
                    }
                }
                status = IndexBtr(op, 0, pId);

                // Test du retour d'une operation de lecture et remplissage de l'objet CabinetDetails_M
                if ((status == StatusBtr.OK) && ((op != OpBtr.BINSERT) && (op != OpBtr.BUPDATE) && (op != OpBtr.BCREATE)))
                {
                    if (m_pRowData == (IntPtr)0)
                    {
                        status = StatusBtr.NonDefini;
                    }
                    else
                    {
                        byte* bptr_data = (byte*)m_pRowData.ToPointer();
                        CabinetDetails* dataIn = (CabinetDetails*)bptr_data;
                        if (bptr_data != null)
                        {
                            m_cabinetM = (CabinetDetails_M)dataIn;
                            m_record = m_cabinetM;
                        }
                        else
                        {
                            status = StatusBtr.NonDefini;
                        }
                    }
                }

                if (pId != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pId);
                    pId = (IntPtr)0;
                }
                return status;
            }
            catch (Exception e)
            {
                if (pId != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pId);
                    pId = (IntPtr)0;
                }
                OnlineLog.Error("BTRV", "InteropBtrCabinetDetails::IndexCabinetId - Failed to read a record from " + m_btrFilepath, e);
                return StatusBtr.NonDefini;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateExistingCabinetDetails(CabinetDetails_M _cabinetM)
        {
            if (_cabinetM == null) return false;
            CabinetDetails_M cabinetM = m_cabinetM;
            if (cabinetM == null) return false;

            // Fields are merged only when both models carry the same CabinetDetailsId. Each
            // differing field is copied into the held model and nothing is written to the file
            // here; the return value is true only if at least one field changed.
            if (_cabinetM.CabinetDetailsId == cabinetM.CabinetDetailsId)
            {
                bool b = false;
                // Each test is null-aware: a non-null held value is compared with Equals, so a
                // null incoming value also counts as a change, while two nulls count as equal and
                // leave the field alone.
                if ((cabinetM.CodeClient != null && !m_cabinetM.CodeClient.Equals(_cabinetM.CodeClient)) || (m_cabinetM.CodeClient == null && _cabinetM.CodeClient != null))
                {
                    m_cabinetM.CodeClient = _cabinetM.CodeClient;
                    b = true;
                }
                if ((cabinetM.Datas != null && !m_cabinetM.Datas.Equals(_cabinetM.Datas)) || (m_cabinetM.Datas == null && _cabinetM.Datas != null))
                {
                    m_cabinetM.Datas = _cabinetM.Datas;
                    b = true;
                }
                if ((cabinetM.EmailCabinet != null && !m_cabinetM.EmailCabinet.Equals(_cabinetM.EmailCabinet)) || (m_cabinetM.EmailCabinet == null && _cabinetM.EmailCabinet != null))
                {
                    m_cabinetM.EmailCabinet = _cabinetM.EmailCabinet;
                    b = true;
                }
                if ((cabinetM.DatasR != null && !m_cabinetM.DatasR.Equals(_cabinetM.DatasR)) || (m_cabinetM.DatasR == null && _cabinetM.DatasR != null))
                {
                    m_cabinetM.DatasR = _cabinetM.DatasR;
                    b = true;
                }
                if ((cabinetM.reserve != null && !m_cabinetM.reserve.Equals(_cabinetM.reserve)) || (m_cabinetM.reserve == null && _cabinetM.reserve != null))
                {
                    m_cabinetM.reserve = _cabinetM.reserve;
                    b = true;
                }
                return b;
            }
            return false;
        }

        public CabinetDetails_M CabDetails
        {
            get { return m_cabinetM; }
            set { m_cabinetM = value; }
        }

        public override Object Record
        {
            set
            {
                // The check is for the exact type, so a value of any other type, including a
                // subclass, is ignored.
                if (value.GetType() == typeof(CabinetDetails_M)) // On ne traite que les objet de ce type
                {
                    CabinetDetails_M obj = (CabinetDetails_M)value;
                    m_cabinetM = obj;
                }
            }
        }
    }
}
