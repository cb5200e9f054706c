/*
 * Reads one observation record from a Btrieve file by its numeric key and copies it into a single
 * managed Observ_M that this class owns. The constructor sets the native row buffer to 16384 bytes
 * and creates the Observ_M once. ReadObservs fetches the row, and retries with a larger buffer
 * when the record does not fit. It then writes two zero bytes after the text, and RowDataMapping
 * refills that same Observ_M in place. Callers read the result through m_ObservM, so each
 * successful read overwrites what an earlier read left there.
 */
using System;
using System.Runtime.InteropServices;
using Online.Framework;



namespace InteropOW_C
{
    /// <summary>
    /// mappage de la structure native observW du fichier observ.btr pour cet objet managé
    /// </summary>
    public class InteropBtrObserv_C : InteropBtrBase_C
    {
        /// <summary>
        /// Created once in the constructor and also stored as m_record. It is never replaced, only
        /// refilled by RowDataMapping.
        /// </summary>
        protected Observ_M ObservM = null;

        public InteropBtrObserv_C(string fileFullPath)
        {
            // Stays false if Init or the object creation throws, so the finally block disposes the
            // partly built object. There is no catch, so the exception still reaches the caller.
            bool bRet = false;
            try
            {
                // Kept equal to the size given to Init, because ReadObservs and RowDataMapping
                // check record lengths against m_iRowDataLen.
                m_iRowDataLen = 16384;
                Init(fileFullPath, 16384);

                Observ_M Observ_M = new Observ_M();
                ObservM = Observ_M;
                m_record = Observ_M;

                bRet = true;
            }

            finally
            {
                if (bRet == false)
                {
                    this.Dispose(true);
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ReadObservs(UInt32 numero)
        {
            try
            {
                StatusBtr Status;

                // IntPtr values are passed to IndexBtr, so the 4-byte numero is copied into
                // unmanaged memory. It is freed before every return that does not come from an
                // exception.
                IntPtr pKeyNumvo = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(uint));
                System.Runtime.InteropServices.Marshal.StructureToPtr(numero, pKeyNumvo, false);

                // Key number 0 with get-equal asks for the record whose key matches numero
                // exactly.
                Status = IndexBtr(OpBtr.BGETEQ, 0, pKeyNumvo);

                // A missing record returns false without logging, unlike the other failure
                // branches.
                if (Status == StatusBtr.B_KEY_VALUE_NOT_FOUND)
                {
                    if (pKeyNumvo != IntPtr.Zero)
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pKeyNumvo);
                    return false;
                }

                else if (Status == StatusBtr.B_DATALENGTH_ERROR)
                {
                    // On peut récupérer quand même la data

                    // Pointer sur data native
                    observW* pData = (observW*)m_pRowData.ToPointer();
                    // The record length is read through the row pointer shifted by 4 bytes. A
                    // record needs taille + 8 bytes of buffer, and its text starts at byte 6.
                    observW* pTaille = (observW*)((Byte*)pData + 4);
                    UInt16 Taille = pTaille->taille;

                    // Détruire allocation data
                    if (m_pRowData != IntPtr.Zero)
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pRowData);

                    // Réallouer data avec taille nécessaire
                    Int32 Len = Taille + 8;
                    // Example: taille 20000 gives a 20008-byte buffer, which replaces the
                    // 16384-byte one before the retry.
                    m_pRowData = System.Runtime.InteropServices.Marshal.AllocHGlobal(Len);

                    if (m_pRowData != IntPtr.Zero)
                    {
                        UInt16 TmpLen = (UInt16)Len;
                        // Both the managed length and the length slot at m_pRowDataLen are
                        // updated, so the retried get-equal is told the new capacity.
                        m_iRowDataLen = TmpLen;

                        System.Runtime.InteropServices.Marshal.StructureToPtr(TmpLen, m_pRowDataLen, false);

                        // Recumérer NUMVO
                        Status = IndexBtr(OpBtr.BGETEQ, 0, pKeyNumvo);
                    }
                }

                else if (Status != StatusBtr.B_NO_ERROR)
                {
                    if (pKeyNumvo != IntPtr.Zero)
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pKeyNumvo);
                    OnlineLog.Error("BTRV", "Failed to read patient observation - " + Status);
                    return false;
                }

                if (pKeyNumvo != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pKeyNumvo);

                if (Status == StatusBtr.B_NO_ERROR)
                {
                    // Remettre les 0 de fin de chaine
                    observW* pData = (observW*)m_pRowData.ToPointer();
                    observW* pTaille = (observW*)((Byte*)pData + 4);

                    // Guards the two terminator writes below. With taille 100 they land at bytes
                    // 106 and 107, the last two of a 108-byte record, so taille + 8 must not
                    // exceed the buffer.
                    if (pTaille->taille + 8 > m_iRowDataLen)
                    {
                        OnlineLog.Error("BTRV", "InteropBtrObserv_C::ReadObservs - Invalid patient observation length - " + pTaille->taille);
                        return false;
                    }

                    *((Byte*)pData + pTaille->taille + 6) = 0;
                    *((Byte*)pData + pTaille->taille + 7) = 0;


                    // ReadObservs returns true only when the Btrieve read succeeded and ObservM
                    // was filled.
                    if (RowDataMapping() == true)
                    {
                        return true;
                    }

                    return false;
                }

                else
                {
                    OnlineLog.Error("BTRV", "InteropBtrObserv_C::ReadObservs - Failed to read patient observation - " + Status);
                    return false;
                }
            }

            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "InteropBtrObserv_C::ReadObservs - Failed to read patient observation - " + m_btrFilepath, ex);
                return false;
            }
        }



        /// <summary>
        /// Returns the shared instance, not a copy, so its contents change on the next successful
        /// ReadObservs.
        /// </summary>
        public Observ_M m_ObservM
        {
            get { return ObservM; }
        }

        public override object Record
        {
            set
            {
                if (value.GetType() == typeof(Observ_M))
                {
                }
            }
        }


        /// <summary>
        /// Mapping de la structure de données native pour en faire un objet managé
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected virtual bool RowDataMapping()
        {
            try
            {
                // With no row buffer there is nothing to map, so false is returned without
                // logging.
                if (m_pRowData == (System.IntPtr)0)
                    return false;

                // Pointer sur data native
                observW* pData = (observW*)m_pRowData.ToPointer();

                // Fiche
                ObservM.Client = (uint)pData->numveto;
                // Texte
                observW* pTaille = (observW*)((Byte*)pData + 4);
                if (pTaille->taille + 8 > m_iRowDataLen)
                    return false;
                // Txt is read from byte 6 for taille + 2 bytes. That span covers the text plus the
                // two zero bytes that ReadObservs writes after it.
                ObservM.Lng = pTaille->taille;
                ObservM.Txt = InteropOWUtils_C.GetDefaultStringFromChars((System.SByte*)((Byte*)pData + 6), pTaille->taille + 2);
                return true;
            }

            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "InteropBtrObserv_C::RowDataMapping() - Failed to map native observation structure to managed one - " + m_btrFilepath, ex);
                return false;
            }

        }
    }
}
