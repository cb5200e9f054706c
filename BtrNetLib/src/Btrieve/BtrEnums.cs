namespace BtrNetLib.Btrieve
{
    /// <summary>
    /// Btrieve operation codes, under the names of BtrNetLib and of BtrNetDAL (aliases share a value).
    /// Lock biases (+100..+400) keep the operation; BtrFileBase retries only those above 200.
    /// </summary>
    public enum BtrOperationEnum : short
    {
        BOPEN = 0,
        BCLOSE = 1,
        BINSERT = 2,
        Insert = 2,
        Update = 3,
        Delete = 4,
        GetEqual = 5,
        B_GET_EQUAL = 5,
        // BtrNetDAL reads a missing record as KeyNotFound, which only Get Equal returns.
        GetEqualNext = 5,
        BGETNXT = 6,
        GetNext = 6,
        B_GET_NEXT = 6,
        // BtrNetDAL repeats it with the key of the record last read: the next record is the greater one.
        GetGreater = 8,
        Next = 8,
        GetGreaterOrEqual = 9,
        GetLessEqual = 11,
        BFIRST = 12,
        GetLast = 13,
        BCREATE = 14,
        BSTAT = 15,
        B_GET_STAT = 15,
        GetFileSpecification = 15,
        BCRTSUPIDX = 31,
        // Get Next with the multiple no-wait lock bias.
        BNEXT_4 = 406,
    }

    /// <summary>Btrieve status codes, under the names of BtrNetLib and of BtrNetDAL, and the wrapper's own code.</summary>
    public enum BtrErrorEnum
    {
        // Returned by BtrFileBase without calling the engine when a buffer cannot be prepared.
        ERROR_BUFFER_INIT = -2,
        ERR_BUFFER_INIT = -2,
        NO_ERROR = 0,
        ERR_NO = 0,
        Ok = 0,
        OK = 0,
        NoError = 0,
        Success = 0,
        ERR_INVALID_OP = 1,
        ERR_IO = 2,
        ERR_NOT_OPEN = 3,
        ERR_KEY_NOT_FOUND = 4,
        KeyDoNotExist = 4,
        KeyNotFound = 4,
        SpecifiedKeyNotFound = 4,
        ERR_DUPLICATE_KEY_VALUE = 5,
        ERR_INVALID_KEY_NUM = 6,
        ERR_DIFF_KEY_NUM = 7,
        ERR_INVALID_POS = 8,
        ERR_EOF = 9,
        EndOfFile = 9,
        ERR_MOD_KEY_VALUE = 10,
        ERR_INVALID_FILENAME = 11,
        ERR_FILE_NOT_FOUND = 12,
        ERR_DATA_BUF_LEN = 22,
    }
}
