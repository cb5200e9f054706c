/*
 * Result codes returned by the Open calls of the sync and token services. Only the first six
 * members carry EnumMember. Each alias below shares one of their values, so an alias crosses the
 * wire as the member it equals.
 */
namespace CYVORIA.Contract.Data
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum OpenReturn
    {
        [EnumMember()]
        No,
        [EnumMember()]
        Yes,
        [EnumMember()]
        NeedCredit,
        [EnumMember()]
        NeedClose,
        [EnumMember()]
        BadIdentity,
        [EnumMember()]
        NeedRestart,

        // Names the callers use for the members above; without EnumMember they stay off the wire.
        Success = Yes,
        Done = Yes,
        /// <summary>
        /// Opened has the value of No, so a result of No also compares equal to Opened.
        /// </summary>
        Opened = No,
        NotFound = NeedCredit,
        SyncHostExist = NeedClose,
        AlreadyRegistered = NeedClose,
        Alreadyused = NeedClose,
        FailedBadToken = BadIdentity,
        NoLicense = BadIdentity,
        Invalid = BadIdentity,
        NotAvailable = NeedRestart,
        TaskHostExist = NeedRestart
    }
}
