/*
 * Loads a fixed block of 5632 bytes from the start of a file and converts it into a CONST_W_M,
 * which is exposed through Const. The constructor calls Init, which allocates an unmanaged row
 * buffer and a managed array of that size. ReadConstData reads the file into the array, copies the
 * array into the buffer and reinterprets it as CONST_W. Dispose frees the unmanaged buffer.
 */
using InteropOW_C;
using Online.Framework;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace InteropOW_C
{
    /////////////////////////////////////////////////////////////////////////////
    //  InteropConst
    /////////////////////////////////////////////////////////////////////////////

    public class InteropConst : IDisposable
	{
///#region TAttributes
		protected CONST_W_M m_ConstW;
        /// <summary>
        /// Unmanaged buffer owned by this object and freed by CleanConst. The file bytes are copied
        /// here so that they can be reinterpreted as CONST_W.
        /// </summary>
        protected IntPtr m_pRowData;
        /// <summary>
        /// Staging array that FileStream.Read fills before the bytes are copied into m_pRowData.
        /// </summary>
        protected byte[] m_mFileMem;
		protected ushort m_iRowDataLen;

        protected string m_strFilepath;
///#endregion

        public InteropConst(string fileFullPath)
        {
            m_iRowDataLen = 5632;

            // 5632 fits in a short. Init logs its errors instead of throwing them, so construction
            // can succeed with a zero row buffer.
            Init(fileFullPath, (short)m_iRowDataLen);

            m_ConstW = new CONST_W_M();
        }

        private void Destroy()
        {
            try
            {
                // Frees the unmanaged buffer first, then drops the managed references. Any
                // exception is logged and not rethrown.
                CleanConst();
                if (m_mFileMem != null)
                {
                    m_mFileMem = null;
                }
                m_mFileMem = null;
                m_strFilepath = null;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropConst::~InteropConst - Failed to finalize properly for " + m_strFilepath, e);
            }
        }

        private void CleanConst()
        {
            if (m_pRowData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_pRowData);
                m_pRowData = IntPtr.Zero;
            }
        }

        public CONST_W_M Const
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

        [ return: MarshalAs(UnmanagedType.U1) ]
        public unsafe bool ReadConstData()
        {
            FileStream fileStreamLocal = null;
            int iBytesRead;
            bool bRet = true;

            FileInfo file = new FileInfo(m_strFilepath);
            if (file.Exists == true)
            {
                try
                {
                    fileStreamLocal = new FileStream(m_strFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    // A single Read call is made. If it returns fewer than 5632 bytes, because the
                    // file is shorter or the read is partial, the method returns false and Const
                    // is left unchanged.
                    iBytesRead = fileStreamLocal.Read(m_mFileMem, 0, m_iRowDataLen);
                    ///#region  reading BAD -> return FALSE
                    if (iBytesRead != m_iRowDataLen)
                    {
                        bRet = false;
                        return bRet;
                    }
                    ///#endregion
                    else
                    {
                        // The bytes go into unmanaged memory so they can be cast to CONST_W and
                        // then converted into the managed CONST_W_M.
                        Marshal.Copy(m_mFileMem, 0, m_pRowData, m_iRowDataLen);

                        IntPtr pNull = IntPtr.Zero;
                        if (m_pRowData != pNull)
                        {
                            CONST_W_M lrecData = (CONST_W_M)(*(CONST_W*)m_pRowData.ToPointer());

                            m_ConstW = lrecData;
                            bRet = true;
                            return bRet;
                        }
                        else
                        {
                            bRet = false;
                            return bRet;
                        }
                    }
                }
                catch (System.Exception eException)
                {
                    OnlineLog.Error("BTRV", "InteropConst::ReadConstData - Failed to read const for " + m_strFilepath, eException);
                }
                finally
                {
                    // The stream is closed on every path, including the early returns inside the
                    // try.
                    if (fileStreamLocal != null)
                    {
                        fileStreamLocal.Close();
                    }
                }
            }

            // Reached when the file does not exist or after a logged exception.
            bRet = false;
            return bRet;
        }

        protected void Init(string filepath, short iDataLen)
        {
            try
            {
                IntPtr p = Marshal.AllocHGlobal(iDataLen);
                m_pRowData = p;
                m_iRowDataLen = (ushort)(iDataLen);

                m_mFileMem = new byte[iDataLen];

                m_strFilepath = String.Copy(filepath);
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropConst::Init - Failed to initialize properly for " + filepath, e);
            }
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]  bool isDisposing)
        {
            // With false, only the unmanaged buffer is freed and the managed fields are left as
            // they are.
            if (isDisposing)
            {
                this.Destroy();
            }
            else
            {
                CleanConst();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The object has already been cleaned up, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
