/*
 * Reads and writes SMS records in a Btrieve file through a 227-byte native row buffer. It converts
 * between the native SMSCLIENT layout and a managed SMSClient_M held in m_sms, and every
 * assignment to m_sms also sets m_record. Three public IndexSMS overloads each copy one kind of
 * key into unmanaged memory and choose an index: 3 for a key structure, 2 for a day, 0 for a
 * record number. For insert, update and create, the managed record is first written into the
 * buffer, which is zeroed first on insert. For other operations that succeed, the buffer is read
 * back into the managed side. UpdateExistingSMS only merges changed fields into m_sms in memory,
 * so a write operation must follow to store them.
 */
using System;
using System.Runtime.InteropServices;
using Online.Framework;


namespace InteropOW_C
{
    /// <summary>
    /// mappage de la structure native SMSCLIENT du fichier SMS.btr pour cet objet managé
    /// </summary>
    public class InteropBtrSms : InteropBtrBase_C
    {
        /// <summary>
        /// The current record on the managed side. It is set by the constructor, smsInfo, Record
        /// and successful reads in the protected IndexSMS, and refilled in place by RowDataMapping.
        /// </summary>
        protected SMSClient_M m_sms = null;

        /// <summary>
        /// Setting a record here supplies the data that a later insert, update or create writes
        /// into the native buffer.
        /// </summary>
        public SMSClient_M smsInfo
        {
            set
            {
                m_sms = value;
                m_record = value;
            }
            get
            {
                return m_sms;
            }
        }
        /// <summary>
        /// Only a value whose exact type is SMSClient_M is taken. Any other type, including a
        /// subclass, is ignored without notice.
        /// </summary>
        public override object Record
        {
            set
            {
                if (value.GetType() == typeof(SMSClient_M))
                {
                    SMSClient_M desc = (SMSClient_M)value;
                    m_sms = desc;
                    m_record = desc;
                }
            }
        }

        // Constructor
        public InteropBtrSms(string fileFullPath)
        {
            // Stays false if Init or the object creation throws, so the finally block disposes the
            // partly built object. The exception still propagates because there is no catch.
            bool bRet = false;
            try
            {
                // Kept equal to the size passed to Init so the managed length matches the
                // allocated row buffer.
                m_iRowDataLen = 227;
                Init(fileFullPath, 227);

                SMSClient_M smsMP = new SMSClient_M();
                m_sms = smsMP;
                m_record = smsMP;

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

        /// <summary>
        /// Appel à l'encapsulation d'une opération sur index du fichier. Mapping sur la strucutre du fichier SMS_C
        /// </summary>
        protected unsafe StatusBtr IndexSMS(OpBtr op, byte CleIndex, IntPtr KeyVal)
        {
            StatusBtr StatusOp;
            try
            {
                StatusOp = StatusBtr.NonDefini;
                // Write operations need both a row buffer and a managed record. If either is
                // missing, NonDefini is returned and Btrieve is never called.
                if (op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    if (m_pRowData != (System.IntPtr)0 && m_sms != null)
                    {
                        SMSCLIENT* pStruct = (SMSCLIENT*)m_pRowData.ToPointer();

                        //initialiser la zone mémoire est obligatoire pour les opérations d'ecriture
                        if (op == OpBtr.BINSERT)
                        {
                            // Zeroing before an insert means any field that Fill leaves untouched
                            // holds zeros instead of bytes from an earlier read. Updates keep the
                            // existing buffer contents.
                            System.IntPtr pRazStruct = new System.IntPtr(pStruct);
                            InteropOWUtils_C.RAZNonManagedMem(pRazStruct);
                        }

                        //mapper les données métier dans la structure native
                        if (m_sms.Fill(pStruct) == false)
                            return StatusBtr.NonDefini;

                    }
                    else
                        return StatusBtr.NonDefini;
                }
                // Read-type operations ignore m_sms beforehand; their result comes only from the
                // buffer afterwards.
                StatusOp = IndexBtr(op, CleIndex, KeyVal);
                //mapper la structure native sur le domaine métier (sauf pour les opérations d'insert ou update)
                if (StatusOp == StatusBtr.B_NO_ERROR && op != OpBtr.BINSERT && op != OpBtr.BUPDATE && op != OpBtr.BCREATE)
                {
                    if (m_pRowData == (System.IntPtr)(System.IntPtr)0)
                        StatusOp = StatusBtr.NonDefini;
                    else
                    {
                        SMSCLIENT* pInfoSms = (SMSCLIENT*)m_pRowData.ToPointer();
                        if (pInfoSms != null)
                        {
                            // The converted record replaces both m_sms and m_record. The
                            // record-number overload works differently: it fills the existing
                            // m_sms in place through RowDataMapping.
                            SMSClient_M sms = (SMSClient_M)pInfoSms;
                            m_sms = sms;
                            m_record = sms;
                        }
                        else
                            StatusOp = StatusBtr.NonDefini;
                    }
                }
                return StatusOp;
            }
            catch (Exception ex)
            {
                //Gestion exceptions
                OnlineLog.Error("InteropBtrSms::IndexSMS - Unable to execute a btrieve operation on a record.", ex);
                return StatusBtr.NonDefini;
            }
        }


        /// <summary>
        /// Fourni une structure de données à la fonction native IndexSMS 
        /// </summary>
        public unsafe StatusBtr IndexSMS(OpBtr op, SMSClientM_CLE key)
        {
            IntPtr pTemp = (IntPtr)0;
            try
            {
                // Index 3 is searched with the key structure copied into unmanaged memory.
                byte tmpCleIndex = 3;
                //Pointer on a structure	
                SMSCLIENT_CLE tmp = (SMSCLIENT_CLE)key;
                pTemp = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(SMSCLIENT_CLE));
                System.Runtime.InteropServices.Marshal.StructureToPtr(key, pTemp, false);
                StatusBtr res = IndexSMS(op, tmpCleIndex, pTemp);

                // The pointer is freed and then zeroed, so the catch block cannot free the same
                // memory a second time.
                if (pTemp != (System.IntPtr)0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pTemp);
                    pTemp = (IntPtr)0;
                }

                return res;
            }
            catch (Exception ex)
            {
                // Frees the key memory when an exception happens before the normal free.
                if (pTemp != (System.IntPtr)(System.IntPtr)0)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pTemp);

                OnlineLog.Error("InteropBtrSms::IndexSMS - Unable to execute a btrieve operation on a record.", ex);

                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// Fourni une structure de données à la fonction native IndexSMS 
        /// </summary>
        public unsafe StatusBtr IndexSMS(OpBtr op, ushort day)
        {
            IntPtr pval = (IntPtr)0;
            try
            {
                //Key
                byte CleIndex = 2;

                //Pointer on a key value
                pval = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(ushort));
                System.Runtime.InteropServices.Marshal.StructureToPtr(day, pval, false);

                // The day value is copied into unmanaged memory because the protected IndexSMS
                // takes the key as a pointer.
                StatusBtr res = IndexSMS(op, CleIndex, pval);
                if (pval != (System.IntPtr)0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pval);
                    pval = (IntPtr)0;
                }

                return res;
            }

            catch (Exception ex)
            {
                if (pval != (System.IntPtr)(System.IntPtr)0)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pval);
                OnlineLog.Error("InteropBtrSms::IndexSMS - Unable to execute a btrieve operation on a record.", ex);
                return StatusBtr.NonDefini;
            }

        }

        /// <summary>
        /// Fourni une structure de données à la fonction native IndexSMS
        /// </summary>
        public unsafe StatusBtr IndexSMS(OpBtr op, uint fiche)
        {
            IntPtr pval = (IntPtr)0;
            try
            {
                //Key
                byte CleIndex = 0;

                //Pointer on a Key Value
                pval = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(uint));
                System.Runtime.InteropServices.Marshal.StructureToPtr(fiche, pval, false);

                //Mapper les données métier avant le traitement btrieve (update, create, insert...)
                StatusBtr res = StatusBtr.NonDefini;
                // Unlike the other overloads, this one goes through DataToRowMapping and
                // RowDataMapping instead of the protected IndexSMS. A BINSERT passes true, so the
                // row is zeroed before it is filled.
                if (op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    if (DataToRowMapping(op == OpBtr.BINSERT) == false)
                    {
                        return StatusBtr.NonDefini;
                    }
                }
                //Opération btrieve
                res = IndexBtr(op, CleIndex, pval);
                //Mapper les données natives après le traitement btrieve (getFirst, getNext, getPrevious, getByPercentage, stat, createIndex...)
                if (res == StatusBtr.B_NO_ERROR && op != OpBtr.BINSERT && op != OpBtr.BUPDATE && op != OpBtr.BCREATE)
                {
                    // A successful Btrieve read whose mapping then fails is reported as NonDefini.
                    res = RowDataMapping() == true ? res : StatusBtr.NonDefini;
                }

                if (pval != (System.IntPtr)0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pval);
                    pval = (IntPtr)0;
                }

                return res;
            }

            catch (Exception ex)
            {
                if (pval != (System.IntPtr)(System.IntPtr)0)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pval);
                OnlineLog.Error("InteropBtrAgenda_C::IndexDay - Unable to execute a btrieve operation on a record.", ex);
                return StatusBtr.NonDefini;
            }

        }


        /// <summary>
        /// Merges nine fields from smsToSave into the current m_sms when both have the same Fiche,
        /// and returns true only if at least one field differed. NumTel, JourPriseRDV, the three
        /// SansFiche fields and reserve are not compared and keep their current values. Nothing is
        /// written to the file here. Example: if only HeureRDV differs, that field is copied and
        /// true is returned. A null argument, no current record or a different Fiche returns false
        /// with no change.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateExistingSMS(SMSClient_M smsToSave)
        {
            if (smsToSave != null)
            {
                SMSClient_M smsBtr = this.m_sms;
                if (smsBtr != null && smsToSave.Fiche == smsBtr.Fiche)
                {
                    bool bModif = false;
                    //cabinet
                    if (smsToSave.CabinetId != smsBtr.CabinetId)
                    {
                        smsBtr.CabinetId = smsToSave.CabinetId;
                        bModif = true;
                    }
                    //jrdv
                    if (smsToSave.JourRDV != smsBtr.JourRDV)
                    {
                        smsBtr.JourRDV = smsToSave.JourRDV;
                        bModif = true;
                    }
                    //hrdv
                    if (smsToSave.HeureRDV != smsBtr.HeureRDV)
                    {
                        smsBtr.HeureRDV = smsToSave.HeureRDV;
                        bModif = true;
                    }
                    if (smsToSave.Fauteuil != smsBtr.Fauteuil)
                    {
                        smsBtr.Fauteuil = smsToSave.Fauteuil;
                        bModif = true;
                    }
                    if (smsToSave.EtatSMS != smsBtr.EtatSMS)
                    {
                        smsBtr.EtatSMS = smsToSave.EtatSMS;
                        bModif = true;
                    }
                    //duree
                    if (smsToSave.DureeRDV != smsBtr.DureeRDV)
                    {
                        smsBtr.DureeRDV = smsToSave.DureeRDV;
                        bModif = true;
                    }
                    if (smsToSave.EtatRDV != smsBtr.EtatRDV)
                    {
                        smsBtr.EtatRDV = smsToSave.EtatRDV;
                        bModif = true;
                    }
                    //date
                    if (smsToSave.DateEnvoi != smsBtr.DateEnvoi)
                    {
                        smsBtr.DateEnvoi = smsToSave.DateEnvoi;
                        bModif = true;
                    }
                    //heure
                    if (smsToSave.HeureEnvoi != smsBtr.HeureEnvoi)
                    {
                        smsBtr.HeureEnvoi = smsToSave.HeureEnvoi;
                        bModif = true;
                    }
                    return bModif;
                }
            }
            return false;
        }

        /// <summary>
        /// Mapping de l'objet managé dans la structure de données native (écriture). The row is
        /// zeroed first when bRaz is true (inserts).
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected bool DataToRowMapping(bool bRaz)
        {
            try
            {
                // Returns false without touching the buffer when either the buffer or the managed
                // record is missing.
                if (m_pRowData == (System.IntPtr)0 || m_sms == null)
                    return false;

                if (bRaz)
                    InteropOWUtils_C.RAZNonManagedMem(m_pRowData);

                // The result of Fill becomes the result of the whole mapping.
                return m_sms.Fill((SMSCLIENT*)m_pRowData.ToPointer());
            }
            catch (Exception ex)
            {
                OnlineLog.Error("InteropBtrSMS_C::DataToRowMapping - Unable to map a managed sms record to the native one.", ex);
                return false;
            }
        }

        /// <summary>
        /// Mapping de la structure de données native pour en faire un objet managé
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected bool RowDataMapping()
        {
            try
            {
                // With no row buffer there is nothing to read, so false is returned.
                if (m_pRowData == (System.IntPtr)0)
                    return false;

                SMSCLIENT* pSmsClient = (SMSCLIENT*)m_pRowData.ToPointer();
                // Fields are written into the existing m_sms object instead of a new one. A null
                // m_sms throws here, and the catch turns that into false.
                m_sms.Fiche = (uint)pSmsClient->fiche;
                m_sms.CabinetId = pSmsClient->cabinetid;
                m_sms.JourRDV = pSmsClient->jourrdv;
                m_sms.HeureRDV = pSmsClient->hrdv;
                m_sms.Fauteuil = pSmsClient->fauteuil;
                m_sms.EtatSMS = pSmsClient->etatenvoi;
                m_sms.DureeRDV = pSmsClient->duree;
                m_sms.EtatRDV = pSmsClient->etatrdv;
                // DateEnvoi, HeureEnvoi and the two SansFiche names take exactly 20 elements each,
                // with no stop at a terminator. NumTel and reserve go through
                // GetDefaultStringFromChars with lengths 20 and 108.
                m_sms.DateEnvoi = new string(pSmsClient->datenvoi, 0, 20);
                m_sms.HeureEnvoi = new string(pSmsClient->heureenvoi, 0, 20);
                m_sms.NumTel = InteropOWUtils_C.GetDefaultStringFromChars(pSmsClient->telnum, 20);
                m_sms.JourPriseRDV = pSmsClient->jrpriserdv;
                m_sms.NomSansFiche = new string(pSmsClient->nomsansfiche, 0, 20);
                m_sms.PrenomSansFiche = new string(pSmsClient->prenomsansfiche, 0, 20);
                m_sms.DelaiSansFiche = pSmsClient->delaisansfiche;
                m_sms.reserve = InteropOWUtils_C.GetDefaultStringFromChars(pSmsClient->reserve, 108);

                return true;
            }
            catch (Exception ex)
            {
                OnlineLog.Error("InteropBtrSMS_C::RowDataMapping - Unable to map a native agenda record structure to managed one.", ex);
                return false;
            }
        }

    }
}
