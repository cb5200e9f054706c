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
        NeedRestart
    }
}
