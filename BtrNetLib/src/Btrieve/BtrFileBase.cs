/*
 * Wraps one Btrieve file whose records are marshalled to and from the struct T. The constructor
 * allocates four unmanaged blocks (data buffer, position block, data length, key buffer), and
 * every native call shares them until Close or Dispose frees them. Index copies T into the data
 * buffer, runs an operation through the private BtrCall, and reads the buffer back into T.
 * CreateNewFile and CreateIndex instead fill the buffer with file or key specs. Statuses 80 to 85
 * are retried for up to 15 seconds.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BtrNetLib.Btrieve;
using BtrNetLib.Interop;
using BtrNetLib.Converter;
using BtrNetLib.Logging;

namespace BtrNetLib.Btrieve
{
    public class BtrFileBase<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Status of the last Open or Index call; Open sets 1 itself when the blocks have already
        /// been freed.
        /// </summary>
        public int ErrorBtr { get; set; }

        public string FileName { get; internal set; }
        /// <summary>
        /// -1 until the first Open or Index, then the key number last passed, whatever the call's
        /// status.
        /// </summary>
        public int btrCurKey { get; internal set; }
        public bool IsOpen { get; internal set; }

        public byte[] DataBuffer { get; set; }
        public short BufferLength { get; set; }

        /// <summary>
        /// Default data length for each call; the constructor sets it to 32768.
        /// </summary>
        public int RecordLength { get; internal set; }
        /// <summary>
        /// Length the driver reported after the last successful BtrCall, and 0 after any nonzero
        /// status.
        /// </summary>
        public int ReadRecordLength { get; internal set; }

        /// <summary>
        /// These four blocks live from the constructor until Close, and are passed to every native
        /// call.
        /// </summary>
        private IntPtr ptrBuffer = IntPtr.Zero;
        private IntPtr ptrPosBlock = IntPtr.Zero;
        private IntPtr ptrDataLen = IntPtr.Zero;
        private IntPtr ptrKey = IntPtr.Zero;

        public BtrFileBase(string nameFile)
        {
            FileName = nameFile;
            RecordLength = 32768;
            btrCurKey = -1;

            // The data buffer is 20 bytes longer than a record: 32768 + 20 = 32788 bytes.
            var buffLen = RecordLength + 20;
            ptrBuffer = Marshal.AllocHGlobal(buffLen);
            ptrPosBlock = Marshal.AllocHGlobal(128);
            ptrDataLen = Marshal.AllocHGlobal(4);
            ptrKey = Marshal.AllocHGlobal(256);

            // Zeros are copied in because AllocHGlobal does not clear the memory it returns.
            byte[] data2 = new byte[buffLen];

            for (int x = 0; x < buffLen; x++) data2[x] = 0;

            Marshal.Copy(data2, 0, ptrBuffer, buffLen);
        }

        public BtrErrorEnum CreateNewFile(InteropBtrieve.btrFileSpec specFile)
        {
            // The file name is passed to the driver in the key buffer; the temporary ANSI copy is
            // freed once it has been copied.
            var chaine = Marshal.StringToHGlobalAnsi(FileName);

            var ptrTemp = chaine;
            var ptrChaine = ptrKey;
            var data = 0;

            // The loop runs to i <= Length so the name's terminating NUL is copied as well, and
            // stops at the end of the 256-byte key block.
            for (int i = 0; i <= FileName.Length && ptrChaine.ToInt64() - ptrKey.ToInt64() < 256; i++)
            {               
                Marshal.WriteByte(ptrChaine, Marshal.ReadByte(ptrTemp));
                ptrTemp = IntPtr.Add(ptrTemp, 1);
                ptrChaine = IntPtr.Add(ptrChaine, 1);
            }
            Marshal.FreeHGlobal(chaine);

            // The header takes 16 bytes plus 16 per key, so 3 keys give a length of 64.
            data = 16 + 16 * specFile.arKeys.Count();
            Marshal.WriteInt32(ptrDataLen, data);

            try
            {
                // Header layout: record length (2 bytes), page size (2), index count (2), record
                // count (4), then 6 bytes left unwritten, which brings the header to 16 bytes.
                var ptrBuf = ptrBuffer;
                Marshal.WriteInt16(ptrBuf, specFile.Length);
                ptrBuf += 2;
                Marshal.WriteInt16(ptrBuf, specFile.PageSize);
                ptrBuf += 2;
                Marshal.WriteInt16(ptrBuf, specFile.NumberIndex);
                ptrBuf += 2;
                Marshal.WriteInt32(ptrBuf, specFile.NumberRecords);
                ptrBuf += 4;
                ptrBuf += 6;

                for (int i = 0; i < specFile.arKeys.Count(); i++)
                {
                    // Keys are laid out at a 16-byte stride, matching the 16 bytes per key counted
                    // in the data length.
                    Marshal.StructureToPtr(specFile.arKeys[i], ptrBuf, false);
                    ptrBuf += 16;
                }
            }
            catch (Exception)
            {
                return BtrErrorEnum.ERROR_BUFFER_INIT;
            }
            return (BtrErrorEnum)InteropBtrieve.btrCall((short)BtrOperationEnum.BCREATE, ptrPosBlock, ptrBuffer, ptrDataLen, ptrKey, 255, (char)0xFF);
        }

        public short Open(int cle = 0)
        {
            // A negative key number is treated as key 0.
            if (cle < 0) cle = 0;

            // A zero buffer pointer means Close has already run, so status 1 is returned without
            // calling the driver.
            if (ptrBuffer == IntPtr.Zero)
            {
                ErrorBtr = 1;
                return (short)ErrorBtr;
            }

            // An already open file returns 0 without reopening, and ErrorBtr is left unchanged.
            if (IsOpen) return 0;

            ErrorBtr = BtrCall(BtrOperationEnum.BOPEN, cle, FileName);
            btrCurKey = cle;

            // The open is retried back to back while the status is 80 to 85, for up to 150,000,000
            // ticks of 100 ns, which is 15 seconds.
            if (ErrorBtr >= 80 && ErrorBtr <= 85)
            {
                var time = DateTime.Now;
                while (DateTime.Now.Ticks - time.Ticks < 150000000 && (ErrorBtr >= 80 && ErrorBtr <= 85))
                {
                    ErrorBtr = BtrCall(BtrOperationEnum.BOPEN, cle, FileName);
                }
            }

            // Status 9, as well as 0, marks the file as open.
            if (ErrorBtr == 0 || ErrorBtr == 9) IsOpen = true;
            else IsOpen = false;
            return (short)ErrorBtr;
        }

        public int Close()
        {
            // A default T is passed only because Index needs a ref T.
            T d = new T();

            if (IsOpen)
            {
                Index(BtrOperationEnum.BCLOSE, 0, ref d);
                // IsOpen is cleared whatever status the close returns.
                IsOpen = false;
            }

            // Each block is freed and its pointer zeroed, so a second Close or Dispose frees
            // nothing twice.
            if (ptrBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrBuffer);
                ptrBuffer = IntPtr.Zero;
            }

            if (ptrPosBlock != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrPosBlock);
                ptrPosBlock = IntPtr.Zero;
            }

            if (ptrDataLen != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrDataLen);
                ptrDataLen = IntPtr.Zero;
            }

            if (ptrKey != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrKey);
                ptrKey = IntPtr.Zero;
            }

            return 0;
        }

        public BtrErrorEnum Index(BtrOperationEnum operation, ref T data)
        {
            return this.Index(operation, 0, RecordLength, ref data);
        }

        public BtrErrorEnum Index(BtrOperationEnum operation, int btrIndexNumber, ref T btrBufferObject, params object[] objToPrepareForKeyBuffer)
        {
            return this.Index(operation, btrIndexNumber, RecordLength, ref btrBufferObject, objToPrepareForKeyBuffer);
        }

        public BtrErrorEnum Index(BtrOperationEnum operation, int numeroCle, int lenghtBuffer, ref T data, params object[] paramsKey)
        {
            // Negative key numbers pass through only for BSTAT; BtrCall then sends -1 as key
            // number 0xFF.
            if (numeroCle < 0 && operation != BtrOperationEnum.BSTAT)
                numeroCle = 0;

            try
            {
                // The current content of data is sent to the driver with every operation.
                InteropBtrieve.StructureToPtr(data, ptrBuffer);
            }
            catch (Exception)
            {
                return BtrErrorEnum.ERROR_BUFFER_INIT;
            }

            // With no key values, a single int 0 is passed instead, so the key buffer starts with
            // four zero bytes and the key length becomes 4, not 255.
            if (paramsKey == null || paramsKey.Count() == 0) ErrorBtr = BtrCall(operation, numeroCle, lenghtBuffer, 0);
            else ErrorBtr = BtrCall(operation, numeroCle, lenghtBuffer, paramsKey);

            btrCurKey = numeroCle;

            // Only operations whose code is above 200 are retried on statuses 80 to 85.
            if ((int)operation > 200 && (ErrorBtr >= 80 && ErrorBtr <= 85))
            {
                var time = DateTime.Now;
                while (DateTime.Now.Ticks - time.Ticks < 150000000 && (ErrorBtr >= 80 && ErrorBtr <= 85))
                {
                    if (paramsKey == null || paramsKey.Count() == 0) ErrorBtr = BtrCall(operation, numeroCle, lenghtBuffer, 0);
                    else ErrorBtr = BtrCall(operation, numeroCle, lenghtBuffer, paramsKey);
                }
            }


            // IsOpen is cleared only when the close succeeds.
            if (operation == BtrOperationEnum.BCLOSE && ErrorBtr == 0)
            {
                IsOpen = false;
            }

            try
            {
                // The buffer is read back into data even after a failed call. If marshalling
                // throws, it is tried once more after 100 ms, and a second exception propagates.
                data = (T)InteropBtrieve.PtrToStructure(ptrBuffer, typeof(T));
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(100);
                data = (T)InteropBtrieve.PtrToStructure(ptrBuffer, typeof(T));
            }

            return (BtrErrorEnum)ErrorBtr;
        }

        public BtrErrorEnum CreateIndex(InteropBtrieve.btrKey[] keys)
        {
            // The data length is 16 per key, so 2 keys give 32. The key buffer keeps whatever the
            // previous call left in it.
            var data = 16 * keys.Count();
            Marshal.WriteInt32(ptrDataLen, data);
            var ptrBuf = ptrBuffer;
            for (int i = 0; i < keys.Count(); i++)
            {
                Marshal.StructureToPtr(keys[i], ptrBuf, false);
                ptrBuf += 16;
            }
            return (BtrErrorEnum)InteropBtrieve.btrCall((short)BtrOperationEnum.BCRTSUPIDX, ptrPosBlock, ptrBuffer, ptrDataLen, ptrKey, 255, (char)0);
        }

        public int GetLengthDataRead()
        {
            // Returns the length last written by BtrCall or by the driver, or -1 after Close.
            if (ptrDataLen != IntPtr.Zero)
                return Marshal.ReadInt32(ptrDataLen);
            else
                return -1;
        }

        public void Dispose()
        {
            Close();
        }

        private int BtrCall(BtrOperationEnum operation, int numeroCle, params object[] paramsKey)
        {
            return BtrCall(operation, numeroCle, RecordLength, paramsKey);
        }

        private int BtrCall(BtrOperationEnum operation, int numeroCle, int lenghtBuffer, params object[] paramsKey)
        {
            byte lenKey = 0xFF;
            IntPtr ptrTemp = IntPtr.Zero;
            IntPtr ptrChaine = ptrKey;

            // The requested length is written before each call; the driver may overwrite it with
            // the length it actually returns.
            Marshal.WriteInt32(ptrDataLen, lenghtBuffer);

            // The first 255 key bytes are cleared for every operation except BGETNXT, which reuses
            // the key left by the previous call.
            if (operation != BtrOperationEnum.BGETNXT)
                Marshal.Copy(new byte[lenKey], 0, ptrChaine, lenKey);

            // lenKey now counts the bytes written by numeric key values.
            lenKey = 0x00;
            foreach (object val in paramsKey)
            {
                Type type = val.GetType();

                // A string is copied with its NUL, capped at the 256-byte block. Any later values
                // are ignored, and the string adds nothing to lenKey: ("ABC") gives 4 bytes and
                // key length 255, while (5, "AB") gives key length 4.
                if (type == typeof(string))
                {
                    string cha = (string)val;
                    var chaine = Marshal.StringToHGlobalAnsi(cha);

                    ptrTemp = chaine;

                    for (int i = 0; i <= cha.Length && ptrChaine.ToInt64() - ptrKey.ToInt64() < 256; i++)
                    {
                        Marshal.WriteByte(ptrChaine, Marshal.ReadByte(ptrTemp));
                        ptrTemp = IntPtr.Add(ptrTemp, 1);
                        ptrChaine = IntPtr.Add(ptrChaine, 1);
                    }
                    Marshal.FreeHGlobal(chaine);
                    break;
                }
                else if (type == typeof(int))
                {
                    // Numeric values are packed one after another, so (short 7, int 12) fills 6
                    // bytes and gives key length 6.
                    Marshal.WriteInt32(ptrChaine, (int)val);
                    ptrChaine = IntPtr.Add(ptrChaine, 4);
                    lenKey += 4;
                }
                else if (type == typeof(uint))
                {
                    // Unsigned values are stored by their bit pattern.
                    Marshal.WriteInt32(ptrChaine, (int)(uint)val);
                    ptrChaine = IntPtr.Add(ptrChaine, 4);
                    lenKey += 4;
                }
                else if (type == typeof(short))
                {
                    Marshal.WriteInt16(ptrChaine, (short)val);
                    ptrChaine = IntPtr.Add(ptrChaine, 2);
                    lenKey += 2;
                }
                else if (type == typeof(ushort))
                {
                    Marshal.WriteInt16(ptrChaine, (short)(ushort)val);
                    ptrChaine = IntPtr.Add(ptrChaine, 2);
                    lenKey += 2;
                }
                else if (type == typeof(DateTime))
                {
                    // A DateTime is converted to an int by BtrHelper.GetDateLongueV3 and stored in
                    // 4 bytes.
                    Marshal.WriteInt32(ptrChaine, BtrHelper.GetDateLongueV3((DateTime)val));
                    ptrChaine = IntPtr.Add(ptrChaine, 4);
                    lenKey += 4;
                }
                else
                {
                    // Any other type returns 4 without calling the driver, which leaves
                    // ReadRecordLength unchanged.
                    return 4;
                }
            }

            // With no numeric bytes, the key length sent is 0xFF.
            if (lenKey == 0x00) lenKey = 0xFF;

            var res = -1;
            // Key number -1 is sent as 0xFF; any other number is cast to char.
            if (numeroCle == -1)
                res = InteropBtrieve.btrCall((short)operation, ptrPosBlock, ptrBuffer, ptrDataLen, ptrKey, lenKey, (char)0xFF);
            else
                res = InteropBtrieve.btrCall((short)operation, ptrPosBlock, ptrBuffer, ptrDataLen, ptrKey, lenKey, (char)numeroCle);

            if (res == 0)
                ReadRecordLength = Marshal.ReadInt32(ptrDataLen);
            else
                ReadRecordLength = 0;

            return res;
        }
    }
}
