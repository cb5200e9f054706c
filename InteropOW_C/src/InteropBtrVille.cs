/*
 * Loads every row of a city file into m_Collections as AdresseVille entries. The constructor picks
 * one of two row layouts from the file name, 35 bytes for VILLES or 43 for TOWNS, and allocates
 * kBufVille as the key buffer. GetVilleCollections positions with BGETGREQ on key 0, walks forward
 * with BGETNXT and maps each row through RowDataMapping. RowDataMapping hands the row to
 * MappageVille or MappageTown according to m_bVilleTown. InternalDispose frees kBufVille and is
 * reached from both Dispose paths and from Finalize.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Win32;
using Online.Framework;

namespace InteropOW_C
{
    public abstract class InteropBtrVille_C : InteropBtrBase_C
    {
        /// <summary>
        /// Filled by GetVilleCollections; null until its first call and again after a failed one.
        /// </summary>
        public System.Collections.Generic.List<AdresseVille> m_Collections;
        /// <summary>
        /// True for the VILLES layout and false for TOWNS; chooses between MappageVille and
        /// MappageTown.
        /// </summary>
        protected bool m_bVilleTown;
        /// <summary>
        /// Key buffer sized to the row length, allocated in the constructor and freed by
        /// InternalDispose.
        /// </summary>
        protected IntPtr kBufVille;
        protected string m_sFileVille;
        protected AdresseVille m_Ville;

        public InteropBtrVille_C(string fileFullPath)
        {
            bool flag1 = false;
            try
            {
                // The name test ignores case through ToUpper, and a path containing both words
                // takes the VILLES layout.
                string text1 = fileFullPath.ToUpper();
                if (!(text1.Contains("VILLES") || text1.Contains("TOWNS")))
                {
                    // A wrong name or a missing file logs a warning and returns with flag1 set, so
                    // nothing is disposed, Init is not called and kBufVille stays zero.
                    OnlineLog.Warning("BTRV", ("File name for city incorrect : " + fileFullPath));
                    flag1 = true;
                    return;
                }
                if (!File.Exists(fileFullPath))
                {
                    OnlineLog.Warning("BTRV", ("City File does'nt exist : " + fileFullPath));
                    flag1 = true;
                    return;
                }
                // Row lengths follow the mapped fields: VILLES has a 30-byte town plus a 5-byte
                // postcode (35), and TOWNS has 30 plus 13 (43).
                if (text1.Contains("VILLES"))
                {
                    this.m_iRowDataLen = 35;
                    this.m_bVilleTown = true;
                }
                else if (text1.Contains("TOWNS"))
                {
                    this.m_iRowDataLen = 43;
                    this.m_bVilleTown = false;
                }
                base.Init(fileFullPath, this.m_iRowDataLen);
                IntPtr ptr1 = Marshal.AllocHGlobal((int)this.m_iRowDataLen);
                this.kBufVille = ptr1;
                this.m_sFileVille = string.Copy(fileFullPath);
                this.m_Collections = null;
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

        /// <summary>
        /// Frees only the key buffer, through InternalDispose; the base class is not disposed here.
        /// </summary>
        private void Finalize()
        {
            this.InternalDispose();
        }

        /// <summary>
        /// Both branches free kBufVille first and then pass the same flag to the base Dispose; the
        /// finally blocks make the base call run even if InternalDispose throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    this.InternalDispose();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            try
            {
                this.InternalDispose();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Setting kBufVille back to zero after freeing makes a second call do nothing, so Dispose
        /// and Finalize can both reach it.
        /// </summary>
        private unsafe void InternalDispose()
        {
            try
            {
                if (this.kBufVille != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.kBufVille);
                    this.kBufVille = IntPtr.Zero;
                }
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ("InteropBtrVille_C::!InteropBtrVille_C - Failed to finalize properly for " + this.m_btrFilepath), exception1);
            }
        }

        /// <summary>
        /// Rebuilds m_Collections from the whole file in key 0 order, reusing the list if one
        /// exists. It returns true for an empty file and whenever the loop ends on any status other
        /// than success. It returns false, with m_Collections set to null, only after an exception.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetVilleCollections()
        {
            bool flag1 = true;
            try
            {
                List<AdresseVille> list2 = this.m_Collections;
                if ((list2 != null) && (list2.Count > 0))
                {
                    this.m_Collections.Clear();
                }
                if (this.m_Collections == null)
                {
                    this.m_Collections = new List<AdresseVille>();
                }
                byte num3 = 0;
                // The key buffer is zeroed across the full row length before the first BGETGREQ
                // read on key 0.
                byte[] buffer1 = new byte[this.m_iRowDataLen];
                Array.Clear(buffer1, 0, buffer1.Length);
                Marshal.Copy(buffer1, 0, this.kBufVille, buffer1.Length);
                StatusBtr btr1 = base.IndexBtr(OpBtr.BGETGREQ, 0, this.kBufVille);
                if (btr1 == StatusBtr.B_END_OF_FILE)
                {
                    return true;
                }
                while (btr1 == StatusBtr.B_SUCCESS)
                {
                    // Rows whose town and postcode both map to empty strings are skipped; each
                    // kept row is a new AdresseVille created by the mapping.
                    if (this.RowDataMapping() == flag1)
                    {
                        this.m_Collections.Add(this.m_Ville);
                    }
                    btr1 = base.IndexBtr(OpBtr.BGETNXT, num3, this.kBufVille);
                }
                return true;
            }
            catch (Exception exception1)
            {
                List<AdresseVille> list1 = this.m_Collections;
                if ((list1 != null) && (list1.Count > 0))
                {
                    this.m_Collections.Clear();
                }
                this.m_Collections = null;
                OnlineLog.Error("BTRV", ("InteropBtrVille_C::GetVilleCollections - Failed to read all records for " + this.m_btrFilepath), exception1);
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no row buffer; otherwise the layout flag picks the mapping.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe virtual bool RowDataMapping()
        {
            bool flag1 = true;
            try
            {
                bool flag2 = false;
                if (this.m_pRowData == IntPtr.Zero)
                {
                    return false;
                }
                if (this.m_bVilleTown == flag1)
                {
                    flag2 = this.MappageVille();
                    return flag2;
                }
                flag2 = this.MappageTown();
                return flag2;
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ("InteropBtrVille_C::RowDataMapping Failed to map native to managed for " + this.m_btrFilepath), exception1);
                return false;
            }
        }

        /// <summary>
        /// Each call creates a fresh AdresseVille, so entries already in m_Collections are not
        /// changed. region is not read from the row and stays empty.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool MappageVille()
        {
            try
            {
                this.m_Ville = new AdresseVille();
                this.m_Ville.ville = "";
                this.m_Ville.cp = "";
                this.m_Ville.region = "";
                VILLEREC* recPtr1 = (VILLEREC*)(this.m_pRowData.ToPointer());
                this.m_Ville.ville = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)recPtr1, 30);
                this.m_Ville.cp = InteropOWUtils_C.GetDefaultStringFromChars((((sbyte*)recPtr1) + 30), 5);
                if ((this.m_Ville.ville.Length > 0) || (this.m_Ville.cp.Length > 0))
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ("InteropBtrVille_C::MappageVille - Failed to map native to managed cities for " + this.m_btrFilepath), exception1);
                return false;
            }
        }

        /// <summary>
        /// Works like MappageVille but reads a 13-byte postcode at offset 30, which fills out the
        /// 43-byte TOWNS row.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool MappageTown()
        {
            try
            {
                this.m_Ville = new AdresseVille();
                this.m_Ville.ville = "";
                this.m_Ville.cp = "";
                this.m_Ville.region = "";
                TOWNREC* recPtr1 = (TOWNREC*)(this.m_pRowData.ToPointer());
                this.m_Ville.ville = InteropOWUtils_C.GetDefaultStringFromChars((sbyte*)recPtr1, 30);
                this.m_Ville.cp = InteropOWUtils_C.GetDefaultStringFromChars((((sbyte*)recPtr1) + 30), 13);
                if ((this.m_Ville.ville.Length > 0) || (this.m_Ville.cp.Length > 0))
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception1)
            {
                OnlineLog.Error("BTRV", ("InteropBtrVille_C::MappageTown - Failed to map native to managed cities for " + this.m_btrFilepath), exception1);
                return false;
            }
        }
    }
}
