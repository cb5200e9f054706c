using InteropOW_C;
using Online.Framework;
using System;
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
            // The row length is stored, but this class reads no file and allocates nothing; Const
            // starts as a new CONST_W2_M and changes only through its setter.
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

        /// <summary>
        /// Only the isDisposing path does any work, and it just clears the path string.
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
