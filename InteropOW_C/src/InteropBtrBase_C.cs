using System;
using System.Runtime.InteropServices;

using Online.Framework;

namespace InteropOW_C
{
    /// <summary>
    /// Wrapper class for Btrieve DLL support using JWBtrdll.dll
    /// </summary>
    
    public abstract class InteropBtrBase_C : IDisposable
    {
        /// <summary>
        /// This stays null until a derived class assigns it, and Record returns it unchanged.
        /// </summary>
        protected object m_record;

        /// <summary>
        /// Pointer to data buffer
        /// </summary>
        protected IntPtr m_pRowData;

        /// <summary>
        /// data buffer length
        /// </summary>
        protected UInt16 m_iRowDataLen;

        /// <summary>
        /// Pointer to data buffer length
        /// </summary>
        protected IntPtr m_pRowDataLen;

        /// <summary>
        /// key buffer
        /// </summary>
        protected IntPtr m_kbuf;

        /// <summary>
        /// position block
        /// </summary>
        protected IntPtr m_posblk;

        /// <summary>
        /// btrieve file path
        /// </summary>
        protected string m_btrFilepath;

        /// <summary>
        /// File open flag
        /// </summary>
        protected bool m_bBtrFileOpen;

        /// <summary>
        /// Constructor method
        /// </summary>
        
		public InteropBtrBase_C()
	    {
            m_record = null;
        }

        #region Btrieve functions from JWBtrdll.dll

        /// <summary>
        /// Init btrieve engine
        /// </summary>
        /// <param name="lpszopStr">type '/P:nnnn' to changer page size. nnnn must be a multiple of 512.</param>
        /// <returns></returns>
        [DllImport("JWBtrdll.dll", EntryPoint = "#5", CharSet = CharSet.Ansi)]
        public static extern StatusBtr WBTRVINIT(String lpszopStr);

        /// <summary>
        /// Terminate btrieve engine
        /// </summary>
        /// <returns></returns>
        [DllImport("JWBtrdll.dll", EntryPoint = "#6", CharSet = CharSet.Ansi)]
        public static extern StatusBtr WBTRVSTOP();

        /// <summary>
        /// Genral dataflow interface routine.
        /// </summary>
        /// <param name="operation">Operation code for function called</param>
        /// <param name="lpposblk">Positioning block</param>
        /// <param name="lpdatabuf">Pointer to data buffer</param>
        /// <param name="lpdatalen">Pointer to data buffer length</param>
        /// <param name="lpkeyBuf">Pointer to index buffer</param>
        /// <param name="keylen">Index buffer length</param>
        /// <param name="keyNumber">Index number</param>
        /// <returns></returns>
        [DllImport("JWBtrdll.dll", EntryPoint = "#1", CharSet = CharSet.Ansi)]
        public static extern StatusBtr BTRCALL(OpBtr operation,
                                        IntPtr lpposblk,
                                        IntPtr lpdatabuf,
                                        IntPtr lpdatalen,
		                                IntPtr lpkeyBuf,
                                        byte keylen,
                                        sbyte keyNumber);
        

        #endregion

        #region private functions

        /// <summary>
        /// Free memory allocation
        /// </summary>
        private void Free()
        {
            // Each pointer is zeroed after it is freed, so a second call does nothing and later
            // operations fail IsValidePtr instead of touching freed memory.
            try
            {
                if (m_pRowData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_pRowData);
                    m_pRowData = IntPtr.Zero;
                }
                if (m_pRowDataLen != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_pRowDataLen);
                    m_pRowDataLen = IntPtr.Zero;
                }
                if (m_posblk != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_posblk);
                    m_posblk = IntPtr.Zero;
                }
                if (m_kbuf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_kbuf);
                    m_kbuf = IntPtr.Zero;
                }
                m_btrFilepath = null;
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::!InteropBtrBase_C - Unable to finalize btrieve properties for " + m_btrFilepath, ex);
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Open btrieve engine
        /// </summary>
        /// <returns></returns>
		public static StatusBtr Init_btrieve()
		{
			try
			{
                // 2048 is a multiple of 512, as the page-size option requires. This is engine-wide
                // and static, so it must run before any instance opens a file.
                return WBTRVINIT("/P:2048");
			}
			catch (Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::Init_btrieve - Unable to initialise btrieve core.", ex);
                // An exception here, such as the DLL failing to load, is turned into NonDefini
                // instead of being rethrown.
                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// Close btrieve engine
        /// </summary>
        /// <returns></returns>
        public static StatusBtr End_btrieve()
		{
			try
			{
                return WBTRVSTOP();
			}
			catch (Exception ex)
            {
				Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::End_btrieve - Unable to terminate btrieve core.", ex);
				return StatusBtr.NonDefini;
			}
        }

        /// <summary>
        /// Open a btrieve file
        /// </summary>
        /// <param name="openMode">Type of open used because of locking conflict</param>
        /// <returns>Info (-1), success (0) or failure (any value)</returns>
        public StatusBtr Open(OpenModeBtr openMode)
        {
            const bool testPtr = true;
            StatusBtr stat;

            try
            {
                if (IsValidePtr() != testPtr)
                    return StatusBtr.B_INVALID_FUNCTION;

                // An already open file returns success without reopening, even if a different
                // openMode is requested.
                if (m_bBtrFileOpen == testPtr)
                    return StatusBtr.B_NO_ERROR;

                IntPtr ipFileName = Marshal.StringToHGlobalAnsi(m_btrFilepath);
                IntPtr ipKey = ipFileName;
                // The key buffer carries the file path and the data buffer is passed as the
                // owner-name area. If the engine reads up to 255 bytes here, a path must fit in
                // that length.
                stat = BTRCALL(OpBtr.BOPEN, m_posblk, m_pRowData, m_pRowDataLen, ipKey, 255, (sbyte)openMode);
                if (stat == StatusBtr.B_DEADLOCK
                || stat == StatusBtr.B_CONFLICT
                || stat == StatusBtr.B_DEVICE_IO_ERROR /* IB Tracker # 3389 */
                || stat == StatusBtr.B_LOCK_ERROR /* IB Tracker # 3389 */
                || stat == StatusBtr.B_NOT_CONCURRENT_IN_TRANSACTION)
                {
                    long atLeast = 150000000; // 15 sec to wait = 150.000.000 units of 10e-7 sec (100 nano sec)
                    long currTicks = DateTime.Now.Ticks;

                    // This loop has no pause between attempts, so it calls the engine continuously
                    // until the status leaves the lock-conflict set or the time runs out. The
                    // caller then gets the status of the last attempt.
                    while ((DateTime.Now.Ticks - currTicks < atLeast)
                    && (stat == StatusBtr.B_DEADLOCK
                    || stat == StatusBtr.B_CONFLICT
                    || stat == StatusBtr.B_DEVICE_IO_ERROR /* IB Tracker # 3389 */
                    || stat == StatusBtr.B_LOCK_ERROR /* IB Tracker # 3389 */
                    || stat == StatusBtr.B_NOT_CONCURRENT_IN_TRANSACTION))
                    {
                        // Retries pass the same open mode as the first attempt.
                        stat = BTRCALL(OpBtr.BOPEN, m_posblk, m_pRowData, m_pRowDataLen, ipKey, 255, (sbyte)openMode);
                    }
                }
                // ipKey is the same allocation as ipFileName, so it is freed exactly once here,
                // whether the open succeeded or not.
                Marshal.FreeHGlobal(ipKey);

                if (stat == StatusBtr.B_NO_ERROR)
                    m_bBtrFileOpen = true;

                // sometimes btrieve fails to fill files_size field
                // so we need to do it
                InteropOWUtils_C.RAZNonManagedMem(m_kbuf);

                return stat;
		    }
            catch (System.Exception ex)
		    {
		        Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::Open - Failed to open btrieve file : " + m_btrFilepath, ex);
                return StatusBtr.NonDefini;
		    }
        }

        /// <summary>
        /// Open a btrieve file in NORMAL mode
        /// </summary>
        /// <returns></returns>
        public StatusBtr Open()
        {
            return Open(OpenModeBtr.NORMAL);
        }

        /// <summary>
        /// Close a btrieve file
        /// </summary>
        /// <returns></returns>
        public StatusBtr Close()
        {
            const bool testPtr = true;
            StatusBtr stat;
            try
            {
                if (IsValidePtr() != testPtr)
                    return StatusBtr.B_INVALID_FUNCTION;

                stat = StatusBtr.B_NO_ERROR;

                if (m_bBtrFileOpen == testPtr)
                {
                    stat = BTRCALL(OpBtr.BCLOSE, m_posblk, m_pRowData, m_pRowDataLen, m_kbuf, 255, (sbyte)0);
                    // A failed BCLOSE is still reported as B_NO_ERROR, but it returns before the
                    // flag is cleared. The file stays marked open, so a later Close tries again.
                    if (stat != StatusBtr.B_NO_ERROR)
                        return StatusBtr.B_NO_ERROR;
                }

                m_bBtrFileOpen = false;
                return StatusBtr.B_NO_ERROR;
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::Close - Failed to close btrieve file : " + m_btrFilepath, ex);
                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// Gets number of records
        /// </summary>
        /// <returns></returns>
        public Int32 NumberOfRecords()
        {
            try
            {
                IntPtr ipbfs = IntPtr.Zero;
                IntPtr ipbfsLen = IntPtr.Zero;

                unsafe
                {
                    // Alloc specific info: bfs
                    ipbfs = Marshal.AllocHGlobal(176); // 176 = 88*2 short=short (2 octets)
                    InteropOWUtils_C.RAZNonManagedMem(ipbfs);
                    bfs* pbfs = (bfs*)ipbfs.ToPointer();

                    short bfs_size = 176;
                    ipbfsLen = Marshal.AllocHGlobal(Marshal.SizeOf(bfs_size));
                    Marshal.StructureToPtr(bfs_size, ipbfsLen, false);

                    IntPtr ipKey = Marshal.StringToHGlobalAnsi(m_btrFilepath);
                    Int32 nbOfRecords = 0;
                    // The file path is passed as the key buffer, as in Open.
                    if (BTRCALL(OpBtr.BSTAT, m_posblk, ipbfs, ipbfsLen, ipKey, 255, 0) == StatusBtr.B_NO_ERROR)
                    {
                        // The record count is a 4-byte integer starting at byte 6 of the returned
                        // block.
                        nbOfRecords = Marshal.ReadInt32(ipbfs, 6); // record count (offset = 6 octets)
                    }
                    if (ipKey != IntPtr.Zero)
                        Marshal.FreeHGlobal(ipKey);
                    if (ipbfs != IntPtr.Zero)
                        Marshal.FreeHGlobal(ipbfs);
                    if (ipbfsLen != IntPtr.Zero)
                        Marshal.FreeHGlobal(ipbfsLen);

                    // sometimes btrieve fails to fill files_size field
                    // so we need to do it
                    InteropOWUtils_C.RAZNonManagedMem(m_kbuf);

                    return nbOfRecords;
                }
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::NumberOfRecords - Failed to get records count for " + m_btrFilepath, ex);
                // Zero is returned both for an empty file and for any failure, so callers cannot
                // tell them apart.
                return 0;
            }
        }

        /// <summary>
        /// Start current session (sort of 'begin transaction')
        /// </summary>
        /// <returns></returns>
        public StatusBtr BeginSession()
        {
			OpBtr op = OpBtr.BCBEGIN;
			byte cle = 0;
 			IntPtr key = IntPtr.Zero;

			// Sessions still require the instance buffers to be allocated, though no key buffer is
			// sent.
			return IndexBtr(op, cle, key);
		}

        /// <summary>
        /// End current session (sort of 'rollback transaction')
        /// </summary>
        /// <returns></returns>
        public StatusBtr AbortSession()
        {
			OpBtr op = OpBtr.BABORT;
			byte cle = 0;
 			IntPtr key = IntPtr.Zero;

			return IndexBtr(op, cle, key);
		}

        /// <summary>
        /// End current session (sort of 'commit transaction')
        /// </summary>
        /// <returns></returns>
        public StatusBtr EndSession()
        {
			OpBtr op = OpBtr.BEND;
			byte cle = 0;
 			IntPtr key = IntPtr.Zero;

			return IndexBtr(op, cle, key);
        }

		#endregion

		#region public accessor
		/// <summary>
		/// Current record
		/// </summary>
		public virtual object Record
		{
			get { return m_record; }
			set { m_record = value; }
		}
		#endregion

		#region protected functions

        /// <summary>
        /// Get current postion in data buffer
        /// </summary>
        /// <returns></returns>
        protected unsafe void* GetBtrRowData()
        {
            try
            {
                if (m_pRowData == IntPtr.Zero)
                    return null;

                // The returned pointer is valid only until the next ReInitLength or Dispose,
                // because both free this buffer.
                return m_pRowData.ToPointer();
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::GetBtrRowData - Failed to get current record for " + m_btrFilepath, ex);
                return null;
            }
        }

        /// <summary>
        /// Initialize data member variable for class use
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="iDataLen"></param>
        protected void Init(string filepath, UInt16 iDataLen)
        {
            try
            {
                // The buffer is 20 bytes larger than the length the engine is given (for example
                // 100 gives 120 bytes allocated and 100 in the length cell). The buffers are not
                // zeroed here.
                m_pRowData = Marshal.AllocHGlobal(iDataLen + 20);
                m_iRowDataLen = iDataLen;
                m_pRowDataLen = Marshal.AllocHGlobal(Marshal.SizeOf(iDataLen));
                Marshal.StructureToPtr(m_iRowDataLen, m_pRowDataLen, false);
                m_btrFilepath = String.Copy(filepath);
                m_bBtrFileOpen = false;

                // The position block is 128 bytes and the key buffer 256, enough for the key
                // length of 255 passed on every call.
                m_posblk = Marshal.AllocHGlobal(128);
                m_kbuf = Marshal.AllocHGlobal(256);
            }
            catch (System.Exception ex)
            {
                // If an allocation fails, the pointers that were not set stay zero, so IsValidePtr
                // fails and every operation returns B_INVALID_FUNCTION.
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::Init - Unable to initialise btrieve properties for " + m_btrFilepath, ex);
            }
        }

        /// <summary>
        /// Test for valid pointers
        /// </summary>
        /// <returns></returns>
        protected unsafe bool IsValidePtr()
        {
            try
            {
                // The key buffer is not checked here, because sessions and Open supply their own
                // key pointer.
                if (m_posblk == IntPtr.Zero)
                    return false;
                if (m_pRowData == IntPtr.Zero)
                    return false;
                if (m_pRowDataLen == IntPtr.Zero)
                    return false;

                return true;
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::IsValidePtr - Check on btrieve pointer failed for " + m_btrFilepath, ex);
                return false;
            }
        }

        /// <summary>
        /// Index operation
        /// </summary>
		/// <param name="op">btrieve operation</param>
		/// <param name="cleIndex">index of field to use</param>
		/// <param name="cleBuf">key buffer</param>
		/// <returns></returns>
		protected StatusBtr IndexBtr(OpBtr op, byte cleIndex, IntPtr cleBuf)
		{
			const bool testPtr = true;
			StatusBtr stat;
			sbyte cle;

            try
            {
                if (IsValidePtr() != testPtr)
                    return StatusBtr.B_INVALID_FUNCTION;

				cle = (sbyte)cleIndex;
                stat = BTRCALL(op, m_posblk, m_pRowData, m_pRowDataLen, cleBuf, 255, cle);
				// On a length error for a read-type operation, the data buffer grows to 32000
				// bytes (32020 allocated) and the call is retried once. Insert, update and create
				// send caller data, which a bigger empty buffer would not fix, so they are not
				// retried.
				if (stat == StatusBtr.B_DATALENGTH_ERROR 
				&& op != OpBtr.BINSERT
				&& op != OpBtr.BUPDATE
				&& op != OpBtr.BCREATE)
				{
					ReInitLength(32000);
                    stat = BTRCALL(op, m_posblk, m_pRowData, m_pRowDataLen, cleBuf, 255, cle);
				}

				return stat;
			}
			catch (System.Exception ex)
			{
				Online.Framework.OnlineLog.Error("BTRV", "InteropBtrBase_C::IndexBtr - Failed to execute a btrieve operation on file : " + m_btrFilepath, ex);
				return StatusBtr.NonDefini;
			}
		}

		/// <summary>
		/// Reallocate memory for new size ONLY for REAL need like B_DATALENGHT_ERROR status
		/// </summary>
		/// <param name="iDataLen"></param>
        protected unsafe void ReInitLength(UInt16 iDataLen)
        {
            // realloc memory for new size ONLY for REAL need like B_DATALENGHT_ERROR status

            try
            {
                if (m_iRowDataLen != iDataLen)
                {
                    // free memory for recordset buffer
                    if (m_pRowData != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_pRowData);
                        m_pRowData = IntPtr.Zero;
                    }
                    // The old contents are discarded, not copied. The new buffer is zeroed, and
                    // every pointer obtained earlier from GetBtrRowData now points at freed
                    // memory.
                    m_pRowData = Marshal.AllocHGlobal(iDataLen + 20);
                    InteropOWUtils_C.RAZNonManagedMem(m_pRowData);
                    m_iRowDataLen = iDataLen;
                }
                // The length cell is rewritten even when the size is unchanged, so every retry
                // starts from the full buffer length rather than whatever value the previous call
                // left there.
                Marshal.StructureToPtr(m_iRowDataLen, m_pRowDataLen, false);
            }
            catch (System.Exception ex)
            {
                Online.Framework.OnlineLog.Error("InteropBtrBase_C::ReInitLength - Unable to realloc record memory size.", ex);
            }
		}

        #endregion

		#region IDisposable Membres

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
            // Both branches only free memory. No BCLOSE is issued, so Close must be called before
            // Dispose while the position block still exists.
            if (disposing)
            {
                Free();
            }
            else
            {
                Free();
            }
		}

		public void Dispose()
		{
            Dispose(true);
            GC.SuppressFinalize(this);
		}
		#endregion
	}
}
