/*
 * Progress message pushed to status callbacks. Finished marks the final message, which is also the
 * one that carries the Report text.
 */
namespace CYVORIA.Contract.Data
{
    using System;
    using System.Runtime.Serialization;
    [DataContract]
    public class StatusArg
    {
        [DataMember]
        public Guid TaskId { get; set; }
        [DataMember]
        public bool Finished { get; set; }
        [DataMember]
        public uint CompletedWork { get; set; } 
        [DataMember]
        public uint TotalWork { get; set; }
        [DataMember]
        public string WorkName { get; set; }
        [DataMember]
        public string Report{ get; set; }
    }
}
