/*
 * Looks up client index records of 132 bytes by number and copies the record's text into a
 * CliIdx_M model. The constructor sets the row length, opens the file through Init and puts a
 * fresh CliIdx_M in both CliIdxM and m_record. GetCleIdxByNumeroFiche runs an equality read on key
 * 1. Only when that read succeeds does it call RowDataMapping, which moves the native row into
 * CliIdxM, the object that m_CliIdxM exposes.
 */
using System;
using Online.Framework;
using System.Runtime.InteropServices;

// Interop C# utilisé : https://docs.microsoft.com/fr-fr/dotnet/framework/interop/
// Penser à modifier le project > propriétés > Autoriser le code non pur.

namespace InteropOW_C
{
    public class InteropBtrCliIdx_C : InteropBtrBase_C
    {
        protected CliIdx_M CliIdxM = null;

        public InteropBtrCliIdx_C(String fileFullPath)
            : base()
        {
            try
            {
                // Définir la longueur de la structure d'index.
                m_iRowDataLen = 132;

                // Initialiser le composant.
                Init(fileFullPath, 132);

                // Créer une structure Idx.
                CliIdxM = new CliIdx_M();

                // Affecter la structure à la méthode virtuelle.
                m_record = CliIdxM;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public StatusBtr GetCleIdxByNumeroFiche(Int32 numero)
        {
            IntPtr pNum = (IntPtr)0;
            try
            {
                // The number becomes a 4-byte unmanaged key buffer for BGETEQ on key 1; the buffer
                // is freed on both the normal path and the exception path.
                pNum = Marshal.AllocHGlobal(Marshal.SizeOf(numero));
                Marshal.StructureToPtr(numero, pNum, false);

                StatusBtr status = IndexBtr(OpBtr.BGETEQ, 1, pNum);

                if (status == StatusBtr.OK)
                {
                    // A read that succeeds but fails to map is reported as NonDefini, so OK means
                    // that CliIdxM now holds the text of the record.
                    status = (RowDataMapping() == true) ? StatusBtr.OK : StatusBtr.NonDefini;
                }

                if (pNum != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pNum);
                    pNum = (IntPtr)0;
                }

                return status;
            }
            catch (Exception e)
            {
                if (pNum != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pNum);
                    pNum = (IntPtr)0;
                }
                OnlineLog.Error("BTRV", "InteropBtrCliIdx_C::GetCleIdxByNumeroFiche - Failed to read a record of CliIdx - " + m_btrFilepath, e);
                return StatusBtr.NonDefini;
            }
        }

        public CliIdx_M m_CliIdxM
        {
            get { return CliIdxM; }
        }

        public override Object Record
        {
            get
            {
                CliIdx_M obj = null;
                // Returns null when m_record holds anything other than an exact CliIdx_M.
                if (m_record.GetType() == typeof(CliIdx_M)) // On ne traite que les objet de ce type
                {
                    obj = (CliIdx_M)m_record;
                    return obj;
                }
                return obj;
            }
            set
            {
                if (value.GetType() == typeof(CliIdx_M)) // On ne traite que les objet de ce type
                {
                    CliIdx_M obj = (CliIdx_M)value;
                    m_record = obj;
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual unsafe bool RowDataMapping()
        {
            try
            {
                if (m_pRowData == (IntPtr)0)
                {
                    return false;
                }

                IdxClientRec* pIdxCliIdx = (IdxClientRec*)m_pRowData.ToPointer();

                // Only the first 128 of the 132 row bytes are converted, through
                // GetDefaultStringFromChars, into numDossierL. A null row buffer or an exception
                // makes the method return false.
                CliIdxM.numDossierL = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)pIdxCliIdx, 128);

                return true;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropBtrCliIdx_C::RowDataMapping - Failed to map native CliIdx structure to managed one - " + m_btrFilepath, e);
                return false;
            }
        }
    }
}
