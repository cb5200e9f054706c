/*
 * Loads a fixed block of 8192 bytes from the start of a file and converts it into a CONST_W2_M,
 * which is exposed through Const. Unlike InteropConst, it holds no unmanaged memory. Each
 * ReadConstData call allocates a fresh array, pins it with fixed and reinterprets it as CONST_W2.
 * As a result, Dispose only clears the path.
 */
using InteropOW_C;
using Online.Framework;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace InteropOW_C
{
    /////////////////////////////////////////////////////////////////////////////
    //  InteropConst2
    /////////////////////////////////////////////////////////////////////////////

    public class InteropConst2 : IDisposable
    {

        ///#region TAttributes
        protected CONST_W2_M m_ConstW;
        protected ushort m_iRowDataLen;

        protected string m_strFilepath;
        ///#endregion

        public InteropConst2(string fileFullPath)
        {
            // Every read must return exactly this many bytes (CONST_W2).
            m_iRowDataLen = 8192;

            m_strFilepath = String.Copy(fileFullPath);
            m_ConstW = new CONST_W2_M();
        }

        private void Destroy()
        {
            try
            {
                m_strFilepath = null;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropConst2::~InteropConst2 - Failed to finalize properly for " + m_strFilepath, e);
            }
        }

        public CONST_W2_M Const
        {
            get
            {
                return m_ConstW;
            }
            set
            {
                m_ConstW = value;
            }
        }

        ///#region public members

        /// <summary>
        /// Reads CONST_W2.DAT as InteropConst.ReadConstData reads CONST_W.DAT: a file shorter than
        /// the row length, a missing file or a read error returns false and leaves Const unchanged.
        /// </summary>
        [ return: MarshalAs(UnmanagedType.U1) ]
        public unsafe bool ReadConstData()
        {
            if (!File.Exists(m_strFilepath))
                return false;
            try
            {
                // A new array is used for each call, so a failed read leaves no partial bytes
                // behind for the next call.
                byte[] mFileMem = new byte[m_iRowDataLen];
                int iBytesRead;
                using (FileStream fileStreamLocal = new FileStream(m_strFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The stream is closed by the using block before the length is checked. A
                    // single Read call must return all 8192 bytes, or the method returns false.
                    iBytesRead = fileStreamLocal.Read(mFileMem, 0, m_iRowDataLen);
                }
                if (iBytesRead != m_iRowDataLen)
                    return false;

                // fixed pins the array so the pointer stays valid while the bytes are
                // reinterpreted as CONST_W2 and converted to CONST_W2_M.
                fixed (byte* pData = mFileMem)
                {
                    m_ConstW = (CONST_W2_M)(*(CONST_W2*)pData);
                }
                return true;
            }
            catch (System.Exception eException)
            {
                OnlineLog.Error("BTRV", "InteropConst2::ReadConstData - Failed to read const for " + m_strFilepath, eException);
                return false;
            }
        }

        /// <summary>
        /// With false nothing is done, since this class owns no unmanaged resources.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]  bool isDisposing)
        {
            if (isDisposing)
            {
                this.Destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
